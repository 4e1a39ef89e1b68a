using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Syranex.GS1.Models;
using TORVOVO.CommonData;
using TORVOVO.CommonData.Interfaces;
using TORVOVO.Common.Components.Commands;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Contains the GS1 element strings label data shared with the editor window
    /// </summary>
    public class Gs1LabelData
    {
        /// <summary>
        /// The GS1 element strings required for barcode data input
        /// </summary>
        public Dictionary<string, string> ElementStrings { get; set; }

        /// <summary>
        /// The contextual data strings entered for/by a corresponding barcode element string
        /// </summary>
        public Dictionary<string, Gs1SourceReference> ElementStringSourceReferences { get; set; }

        /// <summary>
        /// Determines if the label data errors are currently present or not
        /// </summary>
        public bool HasErrors { get; set; }

        /// <summary>
        /// Both dictionaries start empty rather than null, so callers can add entries without
        /// checking first.
        /// </summary>
        public Gs1LabelData()
        {
            ElementStrings = new Dictionary<string, string>();
            ElementStringSourceReferences = new Dictionary<string, Gs1SourceReference>();
            HasErrors = false;
        }
    }

    /// <summary>
    /// The "Application Identifiers..." dialog box
    /// This dialog box provides the following functionality to user:
    /// 1. This dialog box provides support for the user to Search the existing Application Identifiers (GS1 Barcode Element Strings) from the RegEx strings file.
    /// 2. This dialog box provides the ability for User to hover over each of the Application Identifier in the search results and it would display
    /// a pop up with the complete information associated for the corresponding Application Identifier.
    /// This dialog box is accessible by double clicking on the Barcode object on the canvas.
    /// </summary>
    public class ApplicationIdentifiersViewModel : ViewModelBase
    {
        private string _userSearchTermEntered;
        private ObservableCollection<ElementString> _applicationIdentifiersFromFile;
        private ObservableCollection<ElementString> _applicationIdentifiersSearchResults;

        public string UserSearchTermEntered
        {
            get { return _userSearchTermEntered; }
            set
            {
                if (value != _userSearchTermEntered)
                {
                    _userSearchTermEntered = value;
                    RaisePropertyChanged("UserSearchTermEntered");
                }
            }
        }

        /// <summary>
        /// Stores the Application Identifiers collections from the RegEx String file
        /// </summary>
        public ObservableCollection<ElementString> ElementStringsFromFile
        {
            get { return _applicationIdentifiersFromFile; }
            set
            {
                if (value != _applicationIdentifiersFromFile)
                {
                    _applicationIdentifiersFromFile = value;
                    RaisePropertyChanged("ElementStringsFromFile");
                }
            }
        }

        /// <summary>
        /// Stores the Application Identifier search results
        /// </summary>
        public ObservableCollection<ElementString> ElementStringsSearchResults
        {
            get { return _applicationIdentifiersSearchResults; }
            set
            {
                if (value != _applicationIdentifiersSearchResults)
                {
                    _applicationIdentifiersSearchResults = value;
                    RaisePropertyChanged("ElementStringsSearchResults");
                }
            }
        }

        /// <summary>
        /// Handles the user clicking Search Buttons
        /// </summary>
        public RelayCommand ApplicationIdentifiersSearchButtonClickCommand { get; private set; }

        /// <summary>
        /// Handles the user typing in the Search text box
        /// </summary>
        public RelayCommand ApplicationIdentifiersSearchTextEnteredCommand { get; private set; }

        public RelayCommand ApplicationIdentifiersListBoxClickCommand { get; set; }

        private void OnApplicationIdentifiersSearchButtonClickCommand(object parameter)
        {
            ProcessApplicationIdentifierSearch(parameter, true);
        }

        private void OnApplicationIdentifiersSearchTextEnteredCommand(object parameter)
        {
            ProcessApplicationIdentifierSearch(parameter, false);
        }

        /// <summary>
        /// The search results are a separate copy of the file list. The search clears the results
        /// collection in place, and with a shared instance that would also empty
        /// ElementStringsFromFile.
        /// </summary>
        public ApplicationIdentifiersViewModel()
        {
            ApplicationIdentifiersSearchButtonClickCommand = new RelayCommand(p => OnApplicationIdentifiersSearchButtonClickCommand(p));
            ApplicationIdentifiersSearchTextEnteredCommand = new RelayCommand(p => OnApplicationIdentifiersSearchTextEnteredCommand(p));

            // Get Application Identifiers collections from the RegEx strings file
            ElementStringsFromFile = SyranexGS1Service.GetAllElementStrings();

            // Initialize search results with all the data
            ElementStringsSearchResults = new ObservableCollection<ElementString>(ElementStringsFromFile);
        }

        /// <summary>
        /// The button path clears the term before searching, so a button click always searches with
        /// an empty term. A null term is searched as empty, and the term is lower-cased before the
        /// service call.
        /// </summary>
        void ProcessApplicationIdentifierSearch(object parameter, bool clearSearchTerm = false)
        {
            // Clear the Search term textbox
            if (clearSearchTerm)
            {
                // This raises a change only when the term was not already empty.
                UserSearchTermEntered = string.Empty;
            }

            // Search for the User entered search terms in the Application Identifiers collections
            List<ElementString> elementStringsSearchResults = SyranexGS1Service.SearchAppIdentifiers((UserSearchTermEntered ?? string.Empty).ToLower());

            // Clear the listbox Search results
            ElementStringsSearchResults.Clear();

            // Re initialize listbox Search results from the Application Identifiers collections
            ElementStringsSearchResults = new ObservableCollection<ElementString>(elementStringsSearchResults);
        }
    }

    /// <summary>
    /// A collection of Element String Models
    /// </summary>
    public class ElementStringsViewModel : ViewModelBase
    {
        /// <summary>
        /// The collection starts empty so that Add and Clear work before any collection is
        /// assigned.
        /// </summary>
        private ObservableCollection<ElementStringViewModel> _elementStringItems = new ObservableCollection<ElementStringViewModel>();
        private ElementStringViewModel _selectedElementStringItem;
        private bool _isAboveBelowTextBlockVisible;
        private Visibility _topTextBlocksVisibility;

        /// <summary>
        /// Add, Remove and Clear invoke these events directly, so each one needs a handler attached
        /// before those methods run.
        /// </summary>
        public event EventHandler ElementStringAddEvent;
        public event EventHandler ElementStringRemoveEvent;
        public event EventHandler ElementStringsClearEvent;

        /// <summary>
        /// Stores the Element String items
        /// </summary>
        public ObservableCollection<ElementStringViewModel> ElementStringItems
        {
            get { return _elementStringItems; }
            set
            {
                if (_elementStringItems != value)
                {
                    _elementStringItems = value;
                    RaisePropertyChanged("ElementStringItems");
                }
            }
        }

        /// <summary>
        /// Stores the selected Element String item
        /// </summary>
        public ElementStringViewModel SelectedElementStringItem
        {
            get { return _selectedElementStringItem; }
            set
            {
                if (_selectedElementStringItem != value)
                {
                    _selectedElementStringItem = value;
                    RaisePropertyChanged(nameof(SelectedElementStringItem));
                }
            }
        }

        /// <summary>
        /// Stores the flag to show/hide above and below text
        /// </summary>
        public bool IsAboveBelowTextBlockVisible
        {
            get { return _isAboveBelowTextBlockVisible; }
            set
            {
                if (_isAboveBelowTextBlockVisible != value)
                {
                    _isAboveBelowTextBlockVisible = value;
                    RaisePropertyChanged(nameof(IsAboveBelowTextBlockVisible));
                }
            }
        }

        /// <summary>
        /// set visibility of top richtextboxes
        /// </summary>
        public Visibility TopTextBlocksVisibility
        {
            get=> _topTextBlocksVisibility;

            set
            {
                if (_topTextBlocksVisibility != value)
                {
                    _topTextBlocksVisibility = value;
                    RaisePropertyChanged(nameof(TopTextBlocksVisibility));
                }
            }

        }

        /// <summary>
        /// Handles the user clicking on the remove button on the element string description column
        /// </summary>
        public RelayCommand ElementStringsRemoveCommand { get; set; }

        /// <summary>
        /// Handles the user clicking on the Remove All button to remove all element string item
        /// </summary>
        public RelayCommand ElementStringsClearCommand { get; set; }

        /// <summary>
        /// Handles when a user enters a valid value for an element string in the 'value' column
        /// </summary>
        public RelayCommand UserValueValidCommand { get; set; }

        /// <summary>
        /// Handles the remove button event
        /// </summary>
        /// <param name="parameter"></param>
        private void OnElementStringRemoveCommand(object parameter)
        {
            Remove((ElementStringViewModel)parameter);
        }

        /// <summary>
        /// Handles the Remove All element string item event
        /// </summary>
        /// <param name="parameter"></param>
        private void OnElementStringClearCommand(object parameter)
        {
            Clear();
        }

        /// <summary>
        /// UserValueValidCommand is not created here. The owner assigns it, and Add copies it into
        /// each item.
        /// </summary>
        public ElementStringsViewModel()
        {
            ElementStringsRemoveCommand = new RelayCommand(p => OnElementStringRemoveCommand(p));
            ElementStringsClearCommand = new RelayCommand(p => OnElementStringClearCommand(p));
        }
        /// <summary>
        /// Method to add element string item to the list
        /// </summary>
        /// <param name="elementStringVM"></param>
        public void Add(ElementStringViewModel elementStringVM)
        {
            // Add a remove command
            elementStringVM.ElementStringRemoveCommand = new RelayCommand(p => OnElementStringRemoveCommand(elementStringVM));
            // Add user value valid command
            elementStringVM.UserValueValidCommand = UserValueValidCommand;
            // Show above and below text based on Show above and below checkbox
            elementStringVM.IsAboveBelowTextBlockVisible = IsAboveBelowTextBlockVisible;
            // The item is wired up before it is inserted, so a bound row already has its remove
            // command, validation command and visibility. The remove command captures this item,
            // not the command parameter. UserValueValidCommand is copied by reference now, so
            // assigning a new command to this collection later leaves items already added with the
            // old one.
            ElementStringItems.Add(elementStringVM);
            // Notify listeners passing the index of the added element string
            var e = new ElementStringEventArgs
            {
                Index = elementStringVM.Index
            };
            // Raised only after the item is in the list. Index carries the item's identifier
            // string, not its position in the list.
            ElementStringAddEvent(this, e);
        }

        /// <summary>
        /// Method to remove element string item from the list
        /// </summary>
        /// <param name="elementStringVM"></param>
        public void Remove(ElementStringViewModel elementStringVM)
        {
            // A null item or an empty list does nothing and raises no event. Otherwise the event
            // is raised whether or not the item was found in the list.
            if (elementStringVM != null && ElementStringItems.Count != 0)
            {
                // The selection is cleared before removal so that SelectedElementStringItem never
                // refers to a row that is no longer in the list.
                if (SelectedElementStringItem == elementStringVM)
                {
                    SelectedElementStringItem = null;
                }

                ElementStringItems.Remove(elementStringVM);
                var e = new ElementStringEventArgs
                {
                    Index = elementStringVM.Index
                };

                ElementStringRemoveEvent(this, e);
            }
        }
        
        public void Clear()
        {
            // An empty list raises no clear event.
            if (ElementStringItems.Count != 0)
            {
                SelectedElementStringItem = null;
                ElementStringItems.Clear();
                // An empty Index tells listeners that every item was removed, not a single one.
                var e = new ElementStringEventArgs
                {
                    Index = ""
                };
                ElementStringsClearEvent(this, e);
            }
        }
        /// <summary>
        /// Turning the text on skips the current row, and with a null context no row changes at
        /// all. Turning it off applies to every row, including the current one. Rows are matched by
        /// Index, so any row sharing the context's Index is skipped too. This collection's own
        /// IsAboveBelowTextBlockVisible is not changed here, and Add uses that value for new items.
        /// </summary>
        public void SetAboveBelowTextBlockVisibility(ElementStringViewModel currentElementStringContext, bool isAboveBelowTextBlockVisible)
        {
            foreach (var eVM in ElementStringItems)
            {
                if (isAboveBelowTextBlockVisible)
                {
                    if (currentElementStringContext != null && eVM.Index != currentElementStringContext.Index)
                    {
                        // Make above below textblock visible for all element string items except for the current context of the data grid row
                        eVM.IsAboveBelowTextBlockVisible = true;
                    }
                }
                else
                {
                    // Make above below textblock invisible
                    eVM.IsAboveBelowTextBlockVisible = false;
                }
            }
        }

    }

    public class ElementStringEventArgs : EventArgs
    {
        /// <summary>
        /// This is a public field that defaults to empty. Clear sends it empty on purpose.
        /// </summary>
        public string Index = "";
    }

    /// <summary>
    /// A model for the element string
    /// </summary>
    public class ElementStringViewModel : ViewModelBase
    {
        private string _index;
        private string _title;
        private string _description;
        private string _characterRange;
        private string _userValue;
        private string _regex;
        private string _showMandatoryAssociationsWarningTooltip;
        private bool _elementStringsApplyButtonEnable;
        private bool _isAboveBelowTextBlockVisible;
        private bool _showMandatoryAssociationsWarning;
        private bool _showCheckDigitButton;
        private ElementString _elementString;

        /// <summary>
        /// ElementStringValueValidEventArgs carries the validity flag and this item's Index. The
        /// event is only raised when a handler is attached.
        /// </summary>
        public event EventHandler ElementStringValueValidEvent;

        /// <summary>
        /// Stores the element string index
        /// </summary>
        public string Index
        {
            get { return _index; }
            set
            {
                if (value != _index)
                {
                    _index = value;
                    RaisePropertyChanged("Index");
                }
            }
        }

        /// <summary>
        /// Stores the element string title
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Stores the element string description
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    RaisePropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Stores the element string value range
        /// </summary>
        public string CharacterRange
        {
            get { return _characterRange; }
            set
            {
                if (value != _characterRange)
                {
                    _characterRange = value;
                    RaisePropertyChanged("CharacterRange");
                }
            }
        }

        /// <summary>
        /// Stores the user entered/selected element string value
        /// </summary>
        public string UserValue
        {
            get { return _userValue; }
            set
            {
                if (_userValue != value)
                {
                    _userValue = value;
                    RaisePropertyChanged("UserValue");
                    // IsEnabledCheckDigitButton is computed from UserValue, so it has to be
                    // re-announced whenever the value changes.
                    RaisePropertyChanged(nameof(IsEnabledCheckDigitButton));
                }
            }
        }

        /// <summary>
        /// Stores the element string regex text
        /// </summary>
        public string RegEx
        {
            get { return _regex; }
            set
            {
                if (_regex != value)
                {
                    _regex = value;
                    RaisePropertyChanged("RegEx");
                }
            }
        }

        /// <summary>
        /// Determines whether the element string value is valid
        /// </summary>
        public bool IsElementStringValueValid
        {
            get { return _elementStringsApplyButtonEnable; }
            set
            {
                // This fires only on an actual change, so setting the same result twice raises the
                // event once. Listeners get the event before the property-changed notification.
                if (value != _elementStringsApplyButtonEnable)
                {
                    _elementStringsApplyButtonEnable = value;
                    RaiseElementStringValueValidEvent(value);
                    RaisePropertyChanged("IsElementStringValueValid");
                }
            }
        }

        /// <summary>
        /// Show above and below text in the GS1 barcode
        /// </summary>
        public bool IsAboveBelowTextBlockVisible
        {
            get { return _isAboveBelowTextBlockVisible; }
            set
            {
                if (_isAboveBelowTextBlockVisible != value)
                {
                    _isAboveBelowTextBlockVisible = value;
                    RaisePropertyChanged(nameof(IsAboveBelowTextBlockVisible));
                }
            }
        }

        /// <summary>
        /// Stores the element string Requires value
        /// </summary>
        public string Requires
        {
            // Requires and Excludes raise no change notification, so bindings do not refresh when
            // they are set. They are read only when GetElementStringData builds a missing
            // ElementString.
            get;
            set;
        }

        /// <summary>
        /// Stores the element string Excludes value
        /// </summary>
        public string Excludes
        {
            get;
            set;
        }

        /// <summary>
        /// Stores the element string ShowMandatoryAssociationsWarning value
        /// </summary>
        public bool ShowMandatoryAssociationsWarning
        {
            get { return _showMandatoryAssociationsWarning; }
            set
            {
                if (_showMandatoryAssociationsWarning != value)
                {
                    _showMandatoryAssociationsWarning = value;
                    RaisePropertyChanged(nameof(ShowMandatoryAssociationsWarning));
                }
            }
        }

        /// <summary>
        /// Stores the element string ShowMandatoryAssociationsWarningTooltip 
        /// </summary>
        public string ShowMandatoryAssociationsWarningTooltip
        {
            get { return _showMandatoryAssociationsWarningTooltip; }
            set
            {
                if (_showMandatoryAssociationsWarningTooltip != value)
                {
                    _showMandatoryAssociationsWarningTooltip = value;
                    RaisePropertyChanged(nameof(ShowMandatoryAssociationsWarningTooltip));
                }
            }
        }

        /// <summary>
        /// Enable/Disable Check Digit Button
        /// </summary>
        public bool ShowCheckDigitButton
        {
            get { return _showCheckDigitButton; }
            set
            {
                if (_showCheckDigitButton != value)
                {
                    _showCheckDigitButton = value;
                    RaisePropertyChanged(nameof(ShowCheckDigitButton));
                    // The enabled state also depends on this flag, so it is re-announced here.
                    RaisePropertyChanged(nameof(IsEnabledCheckDigitButton));
                }
            }
        }

        /// <summary>
        /// Enable Check Digit Button when the conditions satisfies
        /// </summary>
        public bool IsEnabledCheckDigitButton
        {
            get
            {
                // The button needs ShowCheckDigitButton and a value of at least three characters:
                // "12" is disabled and "123" is enabled. The empty check also keeps Length from
                // being read on null.
                return (ShowCheckDigitButton && !string.IsNullOrEmpty(UserValue) && UserValue.Length > 2);
            }
        }

        /// <summary>
        /// Stores a model element string
        /// </summary>
        public ElementString ElementString
        {
            get { return _elementString; }
            set
            {

                if (_elementString != value)
                {
                    _elementString = value;
                    RaisePropertyChanged(nameof(ElementString));
                }
            }
        }

        /// <summary>
        /// Handles when a user enters a valid value for an element string in the 'value' column
        /// </summary>
        public RelayCommand UserValueValidCommand { get; set; }

        /// <summary>
        /// Handles to remove the element string item
        /// </summary>
        public RelayCommand ElementStringRemoveCommand { get; set; }

        /// <summary>
        /// Handles the CheckDigit button click
        /// </summary>
        public RelayCommand NormalizeCheckDigitCommand { get; set; }

        /// <summary>
        /// Default constructor for the Element String View Model
        /// </summary>
        public ElementStringViewModel()
        {
        }

        /// <summary>
        /// Raises the event informing of a new ElementStringValueValidEvent event
        /// </summary>
        /// <param name="isValueValid">True or false determining the value the element string, true if the value is valid</param>
        public void RaiseElementStringValueValidEvent(bool isValueValid)
        {
            // Create the event
            var newElementStringValueValidEvent = new ElementStringValueValidEventArgs();

            // Store the result
            newElementStringValueValidEvent.Valid = isValueValid;

            // Store the element string index
            newElementStringValueValidEvent.Index = Index;

            // Fire the event
            ElementStringValueValidEvent?.Invoke(this, newElementStringValueValidEvent);
        }

        /// <summary>
        /// ElementString is built from the current properties only while it is null. Once it is
        /// set, later edits to Title, RegEx, Requires and the rest are not reflected in it.
        /// UserValue is read fresh on every call.
        /// </summary>
        public Gs1ElementStringData GetElementStringData()
        {
            if (ElementString == null)
                ElementString = new ElementString()
                {
                    applicationIdentifier = Index,
                    title = Title,
                    description = Description,
                    regex = RegEx,
                    checkDigit = ShowCheckDigitButton,
                    requiredIdentifiers =Requires,
                    excludedIdentifiers=Excludes
                    
                };

            return new Gs1ElementStringData(ElementString, UserValue);
        }
    }


    /// <summary>
    /// A container for passing the result of a valid barcode element string value
    /// </summary>
    public class ElementStringValueValidEventArgs : EventArgs
    {
        public bool Valid { get; set; }
        /// <summary>
        /// This holds the item's Index at the moment the event was raised.
        /// </summary>
        public string Index { get; set; }
    }
}
