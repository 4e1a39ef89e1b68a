/*
 * Backs a dialog that builds the content of a GS1 barcode. The user picks application identifiers
 * in ApplicationIdentifiersVM, and each pick becomes an item in ElementStringsVM. Add, remove,
 * clear and value-valid signals from those items rebuild SelectedElementStringsData and
 * SelectedElementStringsText and recompute whether Apply is enabled. DataSourcesVM shares the same
 * ElementStringsVM and a preview copy of the caller's editor, and it owns the selected label index
 * that CurrentLabelIndex follows. LabelErrors notifications feed the overall error alert, its
 * tooltip and the Apply state. Analytics events are sent when the dialog is applied or closed.
 */
using Syranex.GS1.Models;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.CommonData;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.ShellAppCommunication;
using TORVOVO.ShellAppCommunication.AddInView.V4;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    public class GS1BarcodeBuilderViewModel : ViewModelBase, IAnalyticsTracker
    {
        /// <summary>
        /// Built in the constructor from the preview editor and LabelErrors, then given the same
        /// ElementStringsVM instance. Its SelectedLabelIndex is the authority for the current
        /// label.
        /// </summary>
        public Gs1DataSourcesViewModel DataSourcesVM { get; set; }
        #region member fields

        string _applicationIdentifierIndex;
        string _selectedElementStringsText;
        /// <summary>
        /// Written only by SyncCurrentLabelIndex. The CurrentLabelIndex setter may forward to
        /// DataSourcesVM instead of writing it directly.
        /// </summary>
        int _currentLabelIndex;
        string _overallValidationErrorsAlertTooltip;
        string _showMandatoryAssociationsOverallWarningTooltip;
        bool _applyButtonEnable;
        bool _haveSelectedAppIds;
        bool _showMandatoryAssociationsOverallWarning;
        /// <summary>
        /// The same list instance is cleared and refilled by RefreshSelectedElementStringsState, so
        /// a holder of this reference sees the rebuilt contents. Only element strings with a
        /// non-blank user value are included.
        /// </summary>
        List<Gs1ElementStringData> _selectedElementStringsData;
        /// <summary>
        /// Assigned as the last step of the constructor. ApplyButtonClicked and TrackAnalytics call
        /// it without a null check.
        /// </summary>
        IAnalyticsService _analyticsService;
        Gs1BarcodeBuilderSection _selectedSection;
        /// <summary>
        /// The setter replaces the list without raising a change notification.
        /// </summary>
        public List<Gs1ElementStringData> SelectedElementStringsData
        {
            get => _selectedElementStringsData;
            set
            {
                _selectedElementStringsData=value;
            }
        }
        /// <summary>
        /// Builds a new list of identifier indexes, in item order, on every read. It returns null
        /// when ElementStringsVM or its item collection is null.
        /// </summary>
        public List<string> SelectedAppIdentifiers
        {
            get
            {
                return ElementStringsVM?.ElementStringItems?.Select(es => es.Index).ToList();
            }
        }

        public ElementStringsViewModel ElementStringsVM { get; set; }
        public List<BarcodeType> Gs1BarcodeTypes { get; }
        public ApplicationIdentifiersViewModel ApplicationIdentifiersVM { get; set; }
        /// <summary>
        /// Inside this class it is set only by UpdateApplyButtonEnable, so its value follows the
        /// item validity and LabelErrors.HasErrors.
        /// </summary>
        public bool ApplyButtonEnable
        {
            get { return _applyButtonEnable; }
            set
            {
                if (_applyButtonEnable != value)
                {
                    _applyButtonEnable = value;

                    RaisePropertyChanged(nameof(ApplyButtonEnable));
                }
            }
        }
        /// <summary>
        /// Recomputed from the item count after an add or remove, and forced false on clear.
        /// </summary>
        public bool HaveSelectedAppIds
        {
            get
            {
                return _haveSelectedAppIds;
            }
            set
            {
                if (_haveSelectedAppIds != value)
                {
                    _haveSelectedAppIds = value;

                    // When the selection becomes empty, the dialog is moved back to the structure
                    // step and the top text blocks are shown again. This matches
                    // OnNavigateToDefineStructureCommand, so the data sources step is not left
                    // open with no identifiers.
                    if (!_haveSelectedAppIds)
                    {
                        SelectedSection = Gs1BarcodeBuilderSection.DefineStructure;
                        ElementStringsVM.TopTextBlocksVisibility = Visibility.Visible;
                    }
                    RaisePropertyChanged(nameof(HaveSelectedAppIds));
                }
            }
        }

        /// <summary>
        /// The editor supplied by the caller. It is the source copied by
        /// RefreshPreviewEditorControl, and ResolveLiveRefreshFlag reads its design.
        /// </summary>
        PrintEngine.LabelEditor.EditorControl _editorControl;
        public PrintEngine.LabelEditor.EditorControl EditorControl
        {
            get { return _editorControl; }
            private set
            {
                if (_editorControl == value)
                    return;

                _editorControl = value;
                RaisePropertyChanged(nameof(EditorControl));
            }
        }

        /// <summary>
        /// Created once, on first refresh, and then reused. It is passed to DataSourcesVM, so it
        /// must exist before that view model is constructed.
        /// </summary>
        PrintEngine.LabelEditor.EditorControl _previewEditorControl;
        public PrintEngine.LabelEditor.EditorControl PreviewEditorControl
        {
            get { return _previewEditorControl; }
            private set
            {
                if (_previewEditorControl == value)
                    return;

                _previewEditorControl = value;
                RaisePropertyChanged(nameof(PreviewEditorControl));
            }
        }

        public string ApplicationIdentifierIndex
        {
            get { return _applicationIdentifierIndex; }
            set
            {
                if (value != _applicationIdentifierIndex)
                {
                    _applicationIdentifierIndex = value;
                    RaisePropertyChanged(nameof(ApplicationIdentifierIndex));
                }
            }
        }

        /// <summary>
        /// Concatenates identifier and value for each non-blank item with no separators. For
        /// example, identifier "10" with value "ABC" followed by identifier "21" with value "7"
        /// gives "10ABC217".
        /// </summary>
        public string SelectedElementStringsText
        {
            get { return _selectedElementStringsText; }
            set
            {
                if (_selectedElementStringsText != value)
                {
                    _selectedElementStringsText = value;
                    RaisePropertyChanged(nameof(SelectedElementStringsText));
                }
            }
        }

        /// <summary>
        /// Set true as soon as any item violates its requires or excludes rules; reset on every
        /// evaluation.
        /// </summary>
        public bool ShowMandatoryAssociationsOverallWarning
        {
            get { return _showMandatoryAssociationsOverallWarning; }
            set
            {
                if (_showMandatoryAssociationsOverallWarning != value)
                {
                    _showMandatoryAssociationsOverallWarning = value;
                    RaisePropertyChanged(nameof(ShowMandatoryAssociationsOverallWarning));
                }
            }
        }

        public string ShowMandatoryAssociationsOverallWarningTooltip
        {
            get { return _showMandatoryAssociationsOverallWarningTooltip; }
            set
            {
                if (_showMandatoryAssociationsOverallWarningTooltip != value)
                {
                    _showMandatoryAssociationsOverallWarningTooltip = value;
                    RaisePropertyChanged(nameof(ShowMandatoryAssociationsOverallWarningTooltip));
                }
            }
        }

        #endregion // member fields

        /// <summary>
        /// The order of steps matters. The preview and LabelErrors must exist before DataSourcesVM
        /// receives them, and CurrentLabelIndex is assigned after DataSourcesVM exists so the
        /// setter can route through it.
        /// </summary>
        public GS1BarcodeBuilderViewModel(VELMENIXUserControl defaultExtension, TORVOVO.MEF.Contracts.IExtensionControl excelImport, TORVOVO.MEF.Contracts.IExtensionControl sequenceExtension, UserControl combineFieldsControl, PrintEngine.LabelEditor.EditorControl editorControl)
        {
            // Assigned to the field, not the property, so no change notification is raised during
            // construction.
            _editorControl = editorControl;
            RefreshPreviewEditorControl();
            LabelErrors = new Gs1LabelErrorsViewModel();
            // Only changes to the error label set or the error flag refresh the tooltip, the Apply
            // state and the two alert properties. Other LabelErrors properties are ignored here.
            LabelErrors.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(Gs1LabelErrorsViewModel.ErrorLabelIndexes) ||
                    args.PropertyName == nameof(Gs1LabelErrorsViewModel.HasErrors))
                {
                    OverallValidationErrorsAlertTooltip = LabelErrors.GetValidationErrorsTooltip();
                    UpdateApplyButtonEnable();
                    RaisePropertyChanged(nameof(ShowOverallValidationErrorsAlert));
                    RaisePropertyChanged(nameof(CurrentLabelHasValidationErrors));
                }
            };

            // Keeps every BarcodeType enum value for which IsGs1TypeBarcode holds. The selection
            // defaults to the first of these, or to the enum default if none qualify.
            Gs1BarcodeTypes = Enum.GetValues(typeof(BarcodeType)).Cast<BarcodeType>().Where(barcodeType => barcodeType.IsGs1TypeBarcode()).ToList();
            SelectedBarcodeType = Gs1BarcodeTypes.FirstOrDefault();
            DataSourcesVM = new Gs1DataSourcesViewModel(defaultExtension, excelImport, sequenceExtension, combineFieldsControl, PreviewEditorControl, LabelErrors);
            // Carries label changes made in the data sources view back into CurrentLabelIndex
            // without re-entering the setter.
            DataSourcesVM.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(Gs1DataSourcesViewModel.SelectedLabelIndex))
                    SyncCurrentLabelIndex(DataSourcesVM.SelectedLabelIndex);
            };
            // Starts on the first selected label of the preview, or 0 when nothing is selected. If
            // the preview or its surface is null, the lifted comparison is false and the result is
            // 0.
            var currentLabelIndex = PreviewEditorControl?.EditorSurface?.SelectedLabelSurfaceNumbers.Count > 0
                ? PreviewEditorControl.EditorSurface.SelectedLabelSurfaceNumbers[0]
                : 0;
            // Assigning 0 is a no-op because the field already starts at 0. For another value, the
            // setter pushes it into DataSourcesVM, whose change event then syncs the field.
            CurrentLabelIndex = currentLabelIndex;

            ApplicationIdentifiersVM = new ApplicationIdentifiersViewModel();
            // A click on an identifier in the list adds that element string, unless its identifier
            // is already present.
            ApplicationIdentifiersVM.ApplicationIdentifiersListBoxClickCommand = new RelayCommand(OnApplicationIdentifiersListBoxClickCommand);

            // Set up the ElementStringsViewModel
            ElementStringsVM = new ElementStringsViewModel();
            ElementStringsVM.UserValueValidCommand = new RelayCommand(OnUserValueValidCommand);
            // Both view models work on one instance, so items added here are the ones
            // DataSourcesVM binds data to.
            DataSourcesVM.ElementStringsVM = ElementStringsVM;
            ElementStringsVM.ElementStringAddEvent += OnElementStringAddEventhandler;
            ElementStringsVM.ElementStringRemoveEvent += OnElementStringRemoveEventHandler;
            ElementStringsVM.ElementStringsClearEvent += OnElementStringsClearEventHandler;
            // Mirrors the selected item into DataSourcesVM so both views track the same element
            // string.
            ElementStringsVM.PropertyChanged += (sender, args)=>
            {
                if(args.PropertyName == nameof(ElementStringsVM.SelectedElementStringItem))
                {
                    DataSourcesVM.SelectedElementStringItem = ElementStringsVM.SelectedElementStringItem;
                }
            };

            // Exposes the same add handler on this view model for bindings that target it
            // directly.
            ApplicationIdentifiersListBoxClickCommand = new RelayCommand(OnApplicationIdentifiersListBoxClickCommand);
            NavigateToDefineStructureCommand = new RelayCommand(OnNavigateToDefineStructureCommand);
            NavigateToDataSourcesCommand = new RelayCommand(OnNavigateToDataSourcesCommand);


            _selectedElementStringsData = new List<Gs1ElementStringData>();
            // The setter notifies only on change, so this raises the section notifications only
            // when the enum default differs from DefineStructure.
            SelectedSection = Gs1BarcodeBuilderSection.DefineStructure;
            _analyticsService = BWServiceLocator.Current.GetAnalyticsService();
        }

        #region commands

        public RelayCommand ApplicationIdentifiersListBoxClickCommand { get; private set; }
        public RelayCommand UserValueValidCommand { get; private set; }
        public RelayCommand NavigateToDefineStructureCommand { get; private set; }
        public RelayCommand NavigateToDataSourcesCommand { get; private set; }

        private void OnApplicationIdentifiersListBoxClickCommand(object parameter)
        {
            this.AddElementStringToListbox(parameter);
        }
        /// <summary>
        /// Rebuilds the selected data first, then pushes the changed item into the current label in
        /// DataSourcesVM and recomputes the tracked label errors. It finishes by re-evaluating
        /// Apply and the overall alert. A parameter that is not an ElementStringViewModel is passed
        /// on as null.
        /// </summary>
        public void OnUserValueValidCommand(object parameter)
        {

            var changedElementStringViewModel = parameter as ElementStringViewModel;

            // Update our collection of selected element strings
            RefreshSelectedElementStringsState();
            UpdateLabelErrorsFromDefineStructure(changedElementStringViewModel);
            UpdateApplyButtonEnable();
            RaisePropertyChanged(nameof(ShowOverallValidationErrorsAlert));
        }

        /// <summary>
        /// Sets ShouldAddCheckDigit on the data taken from the item and asks the GS1 service for a
        /// normalized value. A blank or whitespace result leaves UserValue unchanged.
        /// </summary>
        public void OnNormalizeCheckDigitCommand(object parameter)
        {
            var elementStringViewModel = parameter as ElementStringViewModel;
            if (elementStringViewModel != null)
            {
                var elementStringData = elementStringViewModel.GetElementStringData();
                elementStringData.ShouldAddCheckDigit = true;
                var normalizedValue = SyranexGS1Service.NormalizeCheckDigitValue(elementStringData);
                if (!string.IsNullOrWhiteSpace(normalizedValue))
                {
                    elementStringViewModel.UserValue = normalizedValue;
                }
            }
        }

        private void OnNavigateToDefineStructureCommand(object parameter)
        {
            SelectedSection = Gs1BarcodeBuilderSection.DefineStructure;
            ElementStringsVM.TopTextBlocksVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Collapses the top text blocks while the data sources step is shown;
        /// OnNavigateToDefineStructureCommand shows them again.
        /// </summary>
        private void OnNavigateToDataSourcesCommand(object parameter)
        {
            SelectedSection = Gs1BarcodeBuilderSection.DataSources;
            ElementStringsVM.TopTextBlocksVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Attached to each item as it is added. It only recomputes Apply enablement and does not
        /// rebuild SelectedElementStringsData.
        /// </summary>
        private void OnElementStringValueValidEventHandler(object sender, EventArgs e)
        {
            UpdateApplyButtonEnable();
        }
        /// <summary>
        /// HaveSelectedAppIds and the association warnings are already updated in
        /// AddElementStringToListbox, so this only rebuilds the selection and syncs the label data.
        /// </summary>
        private void OnElementStringAddEventhandler(object sender, EventArgs e)
        {
            RefreshSelectedElementStringsState();
            DataSourcesVM?.SynchronizeTrackedLabelData();
        }
        private void OnElementStringRemoveEventHandler(object sender, EventArgs e)
        {
            // If this drops to false, the setter also switches back to the structure step.
            HaveSelectedAppIds = ElementStringsVM.ElementStringItems.Count > 0 ? true : false;

            // Re-evaluated because removing one identifier can satisfy or break the requires and
            // excludes rules of the items that remain.
            EvaluateAndShowMandatoryAssociationsWarning();
            RefreshSelectedElementStringsState();
            DataSourcesVM?.SynchronizeTrackedLabelData();
        }
        private void OnElementStringsClearEventHandler(object sender, EventArgs e)
        {
            // Setting this false also returns the dialog to the structure step through the
            // property setter.
            HaveSelectedAppIds = false;
            RefreshSelectedElementStringsState();
            DataSourcesVM?.SynchronizeTrackedLabelData();
        }

        #endregion // commands
        #region public methods
        /// <summary>
        /// Rebuilds the state first so the text reflects the current item values rather than a
        /// stale concatenation.
        /// </summary>
        public string GetSelectedElementStringsText()
        {
            RefreshSelectedElementStringsState();
            return SelectedElementStringsText;
        }

        /// <summary>
        /// Differs from the CurrentLabelIndex setter by having no early exit for an unchanged
        /// value. When the index already matches, SyncCurrentLabelIndex still runs and re-raises
        /// CurrentLabelHasValidationErrors.
        /// </summary>
        public void InitializeCurrentLabelIndex(int labelIndex)
        {
            if (DataSourcesVM != null && DataSourcesVM.SelectedLabelIndex != labelIndex)
            {
                DataSourcesVM.SelectedLabelIndex = labelIndex;
                return;
            }

            SyncCurrentLabelIndex(labelIndex);
        }

        /// <summary>
        /// Replaces the whole selection. Each incoming entry is matched to the identifier
        /// definitions loaded into ApplicationIdentifiersVM, and its stored value is restored.
        /// Entries with no matching definition are dropped, and for a repeated identifier only the
        /// first value is kept because the add step skips existing identifiers. A null or empty
        /// list leaves the selection empty and Apply disabled.
        /// </summary>
        public void SetSelectedElementStrings(List<Gs1ElementStringData> selectedElementStrings)
        {
            ElementStringsVM.Clear();
            this.SelectedElementStringsData.Clear();
            SelectedElementStringsText = string.Empty;
            if (selectedElementStrings == null || selectedElementStrings.Count == 0)
            {
                RefreshSelectedElementStringsState();
                return;
            }
            foreach (var selectedElementString in selectedElementStrings)
            {
                ElementString elementStringToAdd = this.ApplicationIdentifiersVM.ElementStringsFromFile.FirstOrDefault(e => e.applicationIdentifier == selectedElementString.Index);
                if (elementStringToAdd != null)
                {
                    AddElementStringToListbox(elementStringToAdd, selectedElementString.Value);
                }
            }
            RefreshSelectedElementStringsState();
        }

        /// <summary>
        /// Refreshes PreviewEditorControl by drawing on it what is drawn on EditorControl.
        /// This should be called every time EditorControl is updated.
        /// </summary>
        public void RefreshPreviewEditorControl()
        {
            // Reuses the existing preview so bindings and DataSourcesVM keep the same instance
            // across refreshes.
            PreviewEditorControl = PreviewEditorControl ?? new EditorControl();
            // With no source editor, surface or design, the preview is left as it is.
            if (_editorControl == null || _editorControl.EditorSurface == null || _editorControl.EditorSurface.LabelDesign == null)
                return;


            EditorSurface originalEditorSurface = _editorControl.EditorSurface;
            EditorSurface previewEditorSurface = PreviewEditorControl.EditorSurface;

            // The preview displays a clone of the source design made with isDeepCopy false,
            // together with a new LabelPartInfo built from the source part info.
            previewEditorSurface.Display(originalEditorSurface.LabelDesign.Clone(isDeepCopy: false) as Design,
                                         new LabelPartInfo(originalEditorSurface.PartInfo));

            // Copies the view, zoom, grid, snap and sizing settings so the preview lays the label
            // out the same way as the source editor.
            previewEditorSurface.DisplayRowCount = originalEditorSurface.DisplayRowCount;
            previewEditorSurface.MinimumZoomFactor = originalEditorSurface.MinimumZoomFactor;
            previewEditorSurface.MaximumZoomFactor = originalEditorSurface.MaximumZoomFactor;
            previewEditorSurface.ZoomFactor = originalEditorSurface.ZoomFactor;
            previewEditorSurface.ViewType = originalEditorSurface.ViewType;
            previewEditorSurface.LabelSurfaceViewType = originalEditorSurface.LabelSurfaceViewType;
            previewEditorSurface.LabelViewRotation = originalEditorSurface.LabelViewRotation;
            previewEditorSurface.ShowLiner = originalEditorSurface.ShowLiner;
            previewEditorSurface.ShowGrid = originalEditorSurface.ShowGrid;
            previewEditorSurface.SnapToGrid = originalEditorSurface.SnapToGrid;
            previewEditorSurface.SnapSpacing = originalEditorSurface.SnapSpacing;
            previewEditorSurface.SnapToObjects = originalEditorSurface.SnapToObjects;
            previewEditorSurface.AllowResizeLabelOnAutoSize = originalEditorSurface.AllowResizeLabelOnAutoSize;
            previewEditorSurface.AutoSizeLabel = originalEditorSurface.AutoSizeLabel;
            previewEditorSurface.ShowUnprintableMargins = originalEditorSurface.ShowUnprintableMargins;
            previewEditorSurface.MaxLabelLength = originalEditorSurface.MaxLabelLength;
            previewEditorSurface.MinLabelLength = originalEditorSurface.MinLabelLength;
            previewEditorSurface.UseRowCopies = originalEditorSurface.UseRowCopies;
            previewEditorSurface.IsLineMode = originalEditorSurface.IsLineMode;
            // Default properties are carried over by serializing them from the source surface and
            // deserializing them into the preview.
            previewEditorSurface.DeserializeDefaultProperties(originalEditorSurface.SerializeDefaultProperties());

            //Default to the first selected label, if there is none selected, then the first
            var selectedLabelIndex = originalEditorSurface.SelectedLabelSurfaceNumbers.Count > 0
                ? originalEditorSurface.SelectedLabelSurfaceNumbers[0]
                : 0;
            previewEditorSurface.GoToLabel(selectedLabelIndex);
        }

        /// <summary>
        /// All events are grouped under one super event that ends when the using block is disposed.
        /// </summary>
        public void ApplyButtonClicked()
        {
            using (var superEvent = _analyticsService.StartSuperEvent("GS1 Element Strings Dialog"))
            {
                _analyticsService.TrackEvent("GS1 Barcode Apply Button", "Apply button clicked and window closed");

                // Joins the identifiers of items with a non-blank value, for example "01,10".
                var applicationIds = string.Join(",", SelectedElementStringsData.Select(x => x.Index));
                _analyticsService.TrackEvent("GS1 Element Strings Selected", $"User selected element strings: {applicationIds}");
                // The barcode type is sent only when the current selection is a GS1 type.
                if (_selectedBarcodeType.IsGs1TypeBarcode())
                {
                    _analyticsService.TrackEvent("GS1 Element Strings Barcode Type", $"{_selectedBarcodeType}");
                }
                if (DataSourcesVM != null && DataSourcesVM.UsedExtensions.Count > 0)
                {
                    var extensionTypes = string.Join(",", DataSourcesVM.UsedExtensions.Select(e => e.ToString()));
                    _analyticsService.TrackEvent("GS1 Element Strings Extension Type", $"Extensions used: {extensionTypes}");
                }

                // Gathers every source reference with a scheme across all tracked labels. The
                // refresh event is sent only when at least one such reference exists.
                if (DataSourcesVM?.LabelElementStringsXref != null)
                {
                    var trackedGs1Sources = DataSourcesVM.LabelElementStringsXref.Values
                        .Where(labelData => labelData?.ElementStringSourceReferences != null)
                        .SelectMany(labelData => labelData.ElementStringSourceReferences.Values)
                        .Where(reference => reference?.SourceScheme != null).ToList();
                    if (trackedGs1Sources.Count > 0)
                    {
                        // Each flag is true if any tracked source has that option on. The option
                        // is read from the scheme now in the editor's design when one can be
                        // found.
                        bool refreshWhenOpenedChecked = trackedGs1Sources.Any(reference =>
                            ResolveLiveRefreshFlag(reference, scheme => scheme.RefreshDataWhenOpened));
                        bool refreshWhenPrintedChecked = trackedGs1Sources.Any(reference =>
                            ResolveLiveRefreshFlag(reference, scheme => scheme.RefreshDataBeforePrinted));

                        string eventDetails = $"Refresh option checked: Open={refreshWhenOpenedChecked}, Print={refreshWhenPrintedChecked}";

                        _analyticsService.TrackEvent("GS1 Excel Import Refresh Option Checked", eventDetails);
                    }
                }
            }
        }

        public void TrackAnalytics()
        {
            _analyticsService.TrackEvent("GS1 Close Button", "Close button clicked (X) and window closed");
        }
        #endregion

        /// <summary>
        /// Prefers the matching scheme in the main editor's current design, because the stored
        /// reference may hold an older copy. It falls back to the reference's own scheme when no
        /// live match is found.
        /// </summary>
        private bool ResolveLiveRefreshFlag(Gs1SourceReference reference, Func<UdfDataScheme, bool> selector)
        {
            var liveScheme = ResolveLiveScheme(EditorControl?.EditorSurface?.LabelDesign, reference) ?? reference.SourceScheme;
            return selector(liveScheme);
        }

        /// <summary>
        /// Returns null when there is no design or no source scheme. An Excel adapter with a
        /// non-blank file location is matched by file location, taking the first scheme found, so a
        /// match does not depend on the scheme id. Any other scheme is looked up by SchemeId.
        /// </summary>
        private static UdfDataScheme ResolveLiveScheme(Design design, Gs1SourceReference reference)
        {
            if (design == null || reference?.SourceScheme == null)
            {
                return null;
            }

            var originalAdapter = reference.SourceScheme.DataAdapter;
            if (originalAdapter is ExcelDataReaderAdapter excelAdapter
                && !string.IsNullOrWhiteSpace(excelAdapter.FileLocation))
            {
                return design
                    .GetDataSchemes(s => s.DataAdapter is ExcelDataReaderAdapter adapter
                                         && FileLocationComparer.IsSameFileLocation(adapter.FileLocation, excelAdapter.FileLocation))
                    .FirstOrDefault();
            }

            return design.GetDataScheme(reference.SourceScheme.SchemeId);
        }
        /// <summary>
        /// Rebuilds the selection from scratch on each call, so removed items or cleared values
        /// disappear from both the list and the text. It always ends by recomputing Apply
        /// enablement.
        /// </summary>
        private void RefreshSelectedElementStringsState()
        {
            this.SelectedElementStringsText = string.Empty;
            this.SelectedElementStringsData.Clear();

            var elementStringViewModels = ElementStringsVM?.ElementStringItems?.ToList();
            if (elementStringViewModels == null || elementStringViewModels.Count == 0)
            {
                // No element strings have been selected,
                // so Apply button should be disabled.
                UpdateApplyButtonEnable();
                return;
            }

            foreach (var elementStringViewModel in elementStringViewModels)
            {
                var userValue = elementStringViewModel.UserValue;
                var isVariableLength = false;
                var elementStringData = elementStringViewModel.ElementString;
                // Items without a stored definition get one built from their own fields. A
                // separator is required when the character range is a span.
                if (elementStringData == null)
                {
                    isVariableLength = IsElementStringVariableLength(elementStringViewModel.CharacterRange);
                    elementStringData = new ElementString
                    {
                        applicationIdentifier = elementStringViewModel.Index,
                        title = elementStringViewModel.Title,
                        description = elementStringViewModel.Description,
                        separatorRequired = isVariableLength,
                        regex = elementStringViewModel.RegEx,
                        requiredIdentifiers = elementStringViewModel.Requires,
                        excludedIdentifiers = elementStringViewModel.Excludes
                    };
                }

                // Items with a blank value are left out of both the data list and the text,
                // although they still count toward Apply enablement.
                if (!string.IsNullOrWhiteSpace(userValue))
                {
                    SelectedElementStringsData.Add(new Gs1ElementStringData(elementStringData, userValue));
                    SelectedElementStringsText = SelectedElementStringsText + elementStringData.applicationIdentifier + userValue;
                }
            }

            UpdateApplyButtonEnable();
        }

        /// <summary>
        /// Apply is enabled only when there is at least one item, every item reports a valid value,
        /// and LabelErrors has no errors. For example, two valid items with no label errors give
        /// true, while an empty list gives false.
        /// </summary>
        private void UpdateApplyButtonEnable()
        {
            var elementStringsViewModels = this.ElementStringsVM?.ElementStringItems;
            if (elementStringsViewModels != null && elementStringsViewModels.Count > 0 && elementStringsViewModels.All(item => item.IsElementStringValueValid))
            {
                ApplyButtonEnable = !LabelErrors.HasErrors;
            }
            else
            {
                ApplyButtonEnable = false;
            }
        }

        /// <summary>
        /// Pushes the edited item into the label now selected in DataSourcesVM, then recomputes the
        /// tracked label errors. Those errors reach this class through the LabelErrors handler.
        /// </summary>
        private void UpdateLabelErrorsFromDefineStructure(ElementStringViewModel elementStringViewModel)
        {
            DataSourcesVM?.UpdateCurrentLabelFromElementString(elementStringViewModel);
            DataSourcesVM?.RefreshTrackedLabelErrors();
        }

        /// <summary>
        /// A parameter that is not an ElementString is ignored. If the identifier is already in the
        /// list, nothing changes, and the given user value is not applied to the existing item.
        /// </summary>
        private void AddElementStringToListbox(object parameter, string userValue = "")
        {
            var elementStringToAdd = parameter as ElementString;
            if (elementStringToAdd != null)
            {
                var elementStringViewModel = ElementStringsVM?.ElementStringItems?.FirstOrDefault(es => es.Index == elementStringToAdd.applicationIdentifier);
                if (elementStringViewModel == null)
                {
                    ElementStringViewModel esvm = new ElementStringViewModel();
                    esvm.ElementString = elementStringToAdd;
                    esvm.Index = elementStringToAdd.applicationIdentifier;
                    esvm.Title = elementStringToAdd.title;
                    esvm.Description = elementStringToAdd.description;
                    // This range string is what IsElementStringVariableLength later tests for " -
                    // ".
                    esvm.CharacterRange = SyranexGS1Service.GetCharacterRange(elementStringToAdd);
                    esvm.UserValue = userValue;
                    esvm.ShowCheckDigitButton = elementStringToAdd.checkDigit;
                    esvm.NormalizeCheckDigitCommand = new RelayCommand(OnNormalizeCheckDigitCommand);
                    esvm.RegEx = elementStringToAdd.regex;
                    // Lets every value change on the item re-evaluate Apply enablement.
                    esvm.ElementStringValueValidEvent += OnElementStringValueValidEventHandler;

                    // This is for the 'requires' and 'excludes' attributes.
                    esvm.Requires = elementStringToAdd.requiredIdentifiers;
                    esvm.Excludes = elementStringToAdd.excludedIdentifiers;

                    // Adding the item raises ElementStringAddEvent in ElementStringsVM, whose
                    // handler here rebuilds the selected data and syncs the label data.
                    ElementStringsVM.Add(esvm);

                    HaveSelectedAppIds = ElementStringsVM.ElementStringItems.Count > 0 ? true : false;
                    EvaluateAndShowMandatoryAssociationsWarning();
                }
            }
        }

        /// <summary>
        /// Starts from no overall warning and checks each item against the full list of added
        /// identifiers. The requires rule is checked first, and the excludes rule only when
        /// requires shows no warning. The overall tooltip is set from the first item found with a
        /// warning.
        /// </summary>
        private void EvaluateAndShowMandatoryAssociationsWarning()
        {
            ShowMandatoryAssociationsOverallWarning = false;
            var addedIndices = ElementStringsVM?.ElementStringItems?.Select(es => es.Index).ToList();
            foreach (var elementString in ElementStringsVM.ElementStringItems)
            {
                elementString.ShowMandatoryAssociationsWarning = SyranexGS1Service.ShowRequiresOrExcludesWarning(elementString.Index, addedIndices, elementString.Requires, true);
                if (!elementString.ShowMandatoryAssociationsWarning)
                {
                    elementString.ShowMandatoryAssociationsWarning = SyranexGS1Service.ShowRequiresOrExcludesWarning(elementString.Index, addedIndices, elementString.Excludes, false);
                }
                // A blank requires or excludes list is shown with the resource text for none, so
                // the tooltip always names both parts.
                var mandatoryAssociationsRequiresTextString = string.IsNullOrWhiteSpace(elementString.Requires) ? TORVOVO.Common.Components.Properties.Resources.GS1BarcodeMandatoryAssociationsNoneText : elementString.Requires;
                var mandatoryAssociationsExcludesTextString = string.IsNullOrWhiteSpace(elementString.Excludes) ? TORVOVO.Common.Components.Properties.Resources.GS1BarcodeMandatoryAssociationsNoneText : elementString.Excludes;
                var showMandatoryAssociationsWarningTooltip =
                    TORVOVO.Common.Components.Properties.Resources.GS1BarcodeMandatoryAssociationsRequiresText + mandatoryAssociationsRequiresTextString + ", " +
                    TORVOVO.Common.Components.Properties.Resources.GS1BarcodeMandatoryAssociationsExcludesText + mandatoryAssociationsExcludesTextString;
                if (elementString.ShowMandatoryAssociationsWarning)
                {
                    // The item tooltip is assigned only when its warning is shown.
                    elementString.ShowMandatoryAssociationsWarningTooltip = showMandatoryAssociationsWarningTooltip;
                }
                if (elementString.ShowMandatoryAssociationsWarning && !ShowMandatoryAssociationsOverallWarning)
                {
                    ShowMandatoryAssociationsOverallWarning = true;
                    ShowMandatoryAssociationsOverallWarningTooltip = TORVOVO.Common.Components.Properties.Resources.GS1BarcodeMandatoryAssociationsOverallTooltipText;
                }
            }
        }


        /// <summary>
        /// A range written with " - " counts as variable length. For example, "1 - 20" returns true
        /// and "14" returns false.
        /// </summary>
        private bool IsElementStringVariableLength(string characterRange)
        {
            // anything with a range has to be variable length
            if (characterRange.Contains(" - "))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Even when the index is unchanged, CurrentLabelHasValidationErrors is re-raised so the
        /// label error indicator picks up new errors for the same label.
        /// </summary>
        private void SyncCurrentLabelIndex(int labelIndex)
        {
            if (_currentLabelIndex == labelIndex)
            {
                RaisePropertyChanged(nameof(CurrentLabelHasValidationErrors));
                return;
            }

            _currentLabelIndex = labelIndex;
            RaisePropertyChanged(nameof(CurrentLabelIndex));
            RaisePropertyChanged(nameof(CurrentLabelHasValidationErrors));
        }

        public Gs1LabelErrorsViewModel LabelErrors { get; }
        public bool ShowOverallValidationErrorsAlert => LabelErrors != null && LabelErrors.HasErrors;
        /// <summary>
        /// When DataSourcesVM holds a different index, the setter only forwards the value and
        /// returns. The field is updated later by the SelectedLabelIndex change handler, which
        /// keeps DataSourcesVM as the single source of the current label.
        /// </summary>
        public int CurrentLabelIndex
        {
            get => _currentLabelIndex;
            set
            {
                if (_currentLabelIndex == value)
                    return;

                if (DataSourcesVM != null && DataSourcesVM.SelectedLabelIndex != value)
                {
                    DataSourcesVM.SelectedLabelIndex = value;
                    return;
                }

                SyncCurrentLabelIndex(value);
            }
        }

        /// <summary>
        /// True only when the current label index is in the error label set. For example, error
        /// indexes {0, 2} with current label 2 give true.
        /// </summary>
        public bool CurrentLabelHasValidationErrors => LabelErrors != null &&
                                                      LabelErrors.ErrorLabelIndexes != null &&
                                                      LabelErrors.ErrorLabelIndexes.Contains(CurrentLabelIndex);

        public string OverallValidationErrorsAlertTooltip
        {
            get { return _overallValidationErrorsAlertTooltip; }
            set
            {
                if (_overallValidationErrorsAlertTooltip != value)
                {
                    _overallValidationErrorsAlertTooltip = value;
                    RaisePropertyChanged(nameof(OverallValidationErrorsAlertTooltip));
                }
            }
        }

        /// <summary>
        /// Also notifies the two derived flags so views bound to either one switch together.
        /// </summary>
        public Gs1BarcodeBuilderSection SelectedSection
        {
            get => _selectedSection;
            set
            {
                if (_selectedSection != value)
                {
                    _selectedSection = value;
                    RaisePropertyChanged(nameof(SelectedSection));
                    RaisePropertyChanged(nameof(IsDefineStructureSelected));
                    RaisePropertyChanged(nameof(IsDataSourcesSelected));
                }
            }
        }
        public bool IsDefineStructureSelected => SelectedSection == Gs1BarcodeBuilderSection.DefineStructure;
        public bool IsDataSourcesSelected => SelectedSection == Gs1BarcodeBuilderSection.DataSources;

        private BarcodeType _selectedBarcodeType;
        /// <summary>
        /// Read by ApplyButtonClicked, which reports it only when it is a GS1 type.
        /// </summary>
        public BarcodeType SelectedBarcodeType
        {
            get => _selectedBarcodeType;
            set
            {
                if (_selectedBarcodeType == value) { return; }
                _selectedBarcodeType = value;
                RaisePropertyChanged(nameof(SelectedBarcodeType));
            }
        }
    }
}
