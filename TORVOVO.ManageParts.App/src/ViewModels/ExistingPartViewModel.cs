/*
 * Backs the screen for creating a part from an existing one. It builds a name-ordered list of
 * custom parts plus non-rigid standard parts and their related parts, and fills the family and
 * printer-type choice lists from the standard parts database. The constructor registers the
 * instance with Import, fills both lists with J1000-named printer types excluded, and builds the
 * filters last. AddSpecialPrinterSupportForPrinterAdjustments later widens both lists by adding
 * the rigid family and refilling printers without that exclusion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Core.Application;
using TORVOVO.ManageParts.App.Resources;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.ManageParts.App.ViewModels
{
    /// <summary>
    /// Provides functionality for handling the existing Part creation
    /// </summary>
    /// <remarks>
    /// <para>A databinding-supporting class</para>
    /// </remarks>
    public class ExistingPartViewModel : CustomPartsViewModel
    {
        /// <summary>
        /// Both choice lists are reused and refilled in place rather than replaced, so the getters
        /// below keep returning the same bound collection.
        /// </summary>
        private ObservableCollection<LabelFamilyInfo> _families;
        private ObservableCollection<PrinterTypeInfo> _printerTypes;
        private RelayCommand<PartViewModel> _createCommand;
        private PartViewModel _selectedPart;

        public ExistingPartViewModel() : base(LocalizedResources.CreatePart_FromExisting, "btnCreateFromExistingPart")
        {
            ResetCommand = new RelayCommand(whenCalled => { ResetFilter(); });
            Import.ExistingPartView = this;
            FillFamilies();
            // true leaves out every printer type whose name contains J1000.
            FillPrinters(true);
            ApplyFilters();
        }

        private void ResetFilter()
        {
            if (ItemsSource.Filter == null)
                return;
            ItemsSource.Filter.Reset();
        }

        protected void ApplyFilters()
        {
            // Clearing first means each call rebuilds the same six filters instead of adding to
            // the current set.
            Filter.Clear();
            Filter.IncludePartNameFilter();
            Filter.IncludeHeightFilter();
            Filter.IncludeWidthFilter();
            Filter.IncludePartTypeFilter();
            Filter.IncludePrinterFilter();
            Filter.IncludeDefaultYNumberFilter();
 
        }

        public ICommand ResetCommand { get; set; }

        public IEnumerable<LabelFamilyInfo> Families
        {
            get
            {
                return _families;
            }
        }

        public IEnumerable<PrinterTypeInfo> PrinterTypes
        {
            get
            {
                return _printerTypes;
            }
        }

        /// <summary>
        /// Gets or sets relay command for the creation
        /// </summary>
        public RelayCommand<PartViewModel> CreateCommand
        {
            get
            {
                return _createCommand;
            }
            set
            {
                if (Equals(value, _createCommand))
                {
                    return;
                }

                _createCommand = value;
                RaisePropertyChanged(nameof(CreateCommand));
            }
        }

        /// <summary>
        /// SelectedPart property
        /// </summary>
        public PartViewModel SelectedPart
        {
            get
            {
                return _selectedPart;
            }
            set
            {
                if (Equals(value, _selectedPart))
                {
                    return;
                }

                _selectedPart = value;
                RaisePropertyChanged(nameof(SelectedPart));
                // HasSelectedPart is computed from SelectedPart and has no setter, so its change
                // must be raised here.
                RaisePropertyChanged(nameof(HasSelectedPart));
            }
        }

        /// <summary>
        /// Indicates whether or not this instance currently has a selected part
        /// </summary>
        public bool HasSelectedPart => SelectedPart != null;

        /// <summary>
        /// Appends the rigid family, found by RigidPartFamilyId, after the families FillFamilies
        /// added, then refills printers with false so J1000-named types become selectable too.
        /// </summary>
        public void AddSpecialPrinterSupportForPrinterAdjustments()
        {
            if (_families != null)
            {
                // The only family that also supports special support
                var rigidLabelFamily = StandardPartsDatabase.Families.Where(f => f.Id == LabelFamilyInfo.RigidPartFamilyId)
                    .FirstOrDefault();

                // FirstOrDefault yields null when no family has that id, and then the family list
                // is left as it is.
                if (rigidLabelFamily != null)
                    _families.Add(rigidLabelFamily);
            }

            FillPrinters(false);
        }

        /// <summary>
        /// Custom parts come first, flagged IsCustomPart, then each non-rigid standard part
        /// followed by its related parts; rigid standard parts and their related parts are left
        /// out.
        /// </summary>
        protected override IEnumerable<PartViewModel> LoadCoreParts()
        {
            var allKindOfParts = new List<PartViewModel>();
            // Add all custom Parts first
            allKindOfParts.AddRange(CustomPartsDatabase.Parts.Select(item => new PartViewModel(item){IsCustomPart = true}));
            

            // filter for future proof that StandardPartsDatabase would be loaded differently
            foreach (LabelPartInfo item in StandardPartsDatabase.Parts.ToArray())
            {
                // processedNames is new for each standard part, so duplicates are only dropped
                // within one part's group; a related part listed under two standard parts is added
                // twice.
                var processedNames = new List<string>();
                RelatedPart first = item.RelatedParts.FirstOrDefault();
                if (first != null)
                {
                    // Writes the first related part's YNumber onto the database item itself before
                    // wrapping it; an item with no related parts keeps its current DefaultYNumber.
                    item.DefaultYNumber = first.YNumber;
                }
                var part = new PartViewModel(item);
                if (!part.Model.IsRigid)
                {
                    allKindOfParts.Add(part);
                    processedNames.Add(part.PartName);
                    // put the newly added part in here in case it already has RelatedParts
                    if (part.RelatedParts != null && part.RelatedParts.Any())
                    {
                        foreach (PartViewModel relatedPart in part.RelatedParts)
                        {
                            // Example: for part A with related parts A, B, B, only one B is added,
                            // since A is already recorded and the second B is skipped.
                            if (!processedNames.Contains(relatedPart.PartName))
                            {
                                processedNames.Add(relatedPart.PartName);
                                allKindOfParts.Add(relatedPart);
                            }
                        }
                    }
                }
            }
            // LINQ OrderBy is stable, so parts with equal names keep custom-before-standard order.
            return allKindOfParts.OrderBy(item => item.Model.Name);
        }

        /// <summary>
        /// Result: an empty PrinterTypeInfo at index 0, then the database printer types sorted by
        /// name, kept only when their name exactly matches a supported name and, when
        /// excludeSpecialPrinters is true, does not contain J1000.
        /// </summary>
        private void FillPrinters(bool excludeSpecialPrinters)
        {
            if (_printerTypes == null)
            {
                _printerTypes = new ObservableCollection<PrinterTypeInfo>();
            }
            _printerTypes.Clear();

            _printerTypes.Insert(0, new PrinterTypeInfo());

            IOrderedEnumerable<PrinterTypeInfo> pInfo = StandardPartsDatabase.PrinterTypes.OrderBy(p => p.Name);

            // List of supported Printers
            List<String> supportedPrintersNames = FilteringPrinters.GetSupportedPrinterNames();

            foreach (PrinterTypeInfo pInfoItem in pInfo)
            {
                if (supportedPrintersNames.Contains(pInfoItem.Name))
                {
                    if (excludeSpecialPrinters) // do not show any special printers (printer services labels) for printer selection for editing label layout
                    {
                        if (!excludeSpecialPrinters || (excludeSpecialPrinters && !pInfoItem.Name.Contains("J1000")))
                        {
                            _printerTypes.Add(pInfoItem);
                        }
                    }
                    else
                    {
                        _printerTypes.Add(pInfoItem);
                    }
                }
            }

           
        }

        /// <summary>
        /// Result: an empty LabelFamilyInfo at index 0, then every database family in database
        /// order except the rigid one.
        /// </summary>
        private void FillFamilies()
        {
            if (_families == null)
            {
                _families = new ObservableCollection<LabelFamilyInfo>();
            }
            _families.Clear();
            _families.Insert(0, new LabelFamilyInfo());
            foreach (var item in StandardPartsDatabase.Families)
            {
                // Do not add the rigid part family because we do not create a Part from this Family
                if (item.Id == LabelFamilyInfo.RigidPartFamilyId) continue;

                _families.Add(item);
            }
        }
    }
}
