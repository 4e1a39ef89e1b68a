/*
 * Drives the screen that creates or edits a custom label part: it collects input from a
 * general-information view model and a settings view model, copies it into a LabelPartInfo through
 * SetFields, and saves it as a new entry or by swapping out the stored entry with the same Id
 * before committing. Three source options (existing part, installed supply, blank) share one
 * SelectedSection, which each option's command sets. Printer compatibility lives in
 * SelectedPrinters, in the tag collection shown to the user, and in the PrinterTypes lists of the
 * model and of CustomPartsDatabase, so each printer change rewrites them together. Modification
 * state is derived from the two child view models rather than stored here. Options and
 * SelectedSection stay unset until Initialize runs.
 */
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.ManageParts.App.Resources;
using TORVOVO.ManageParts.App.SharedControls.Printer_Compatibility;
using TORVOVO.Presentation;
using Prism.Commands;
using PE.Common.Framework;
using PrintEngine.Common.Framework;
using PrintEngine.LabelPartsDB;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;

namespace TORVOVO.ManageParts.App.ViewModels
{
    public class CreatePartViewModel : SelectableCommandViewModel
    {
        private PartGeneralViewModel _generalInformation;
        /// <summary>
        /// The source option currently chosen; it is only changed through the commands attached to
        /// the three options in the constructor.
        /// </summary>
        private SelectableCommandViewModel _selectedSection;
        /// <summary>
        /// Built lazily on the first read of PrinterTags and afterwards rewritten in place, so it
        /// stays null until that getter has run.
        /// </summary>
        private ObservableCollection<TagPrinterCompatibilityViewModel> _printerTags;
        private PartSettingsViewModel _partSettings;
        /// <summary>
        /// Set once by the constructor; the delete callback installed on it and every save path go
        /// through this instance.
        /// </summary>
        private readonly CustomPartsViewModel _customParts;        
        private ICommand _saveCommand;

        #region NodeName const values for Analytics
        /// <summary>
        /// Format strings for analytics values; in the first three {0} is the part name, and in the
        /// last two {0} is the type or printer name and {1} the part name, so "Part type {0} for
        /// part {1}" with "Shipping" and "Box" gives "Part type Shipping for part Box".
        /// </summary>
        private const string CreatePartSourceBlankValue = "Blank part source of part {0}";
        private const string CreatePartSourceExistingPartValue = "Existing part source of part {0}";
        private const string CreatePartSourceInstalledSupplyValue = "Installed supply part source of part {0}";
        private const string PartTypeEventValue = "Part type {0} for part {1}";
        private const string PartTypePrinterForValue = "Part printer {0} for part {1}";
        #endregion
        /// <summary>
        /// Edit constructor: the chained constructor runs first and builds blank children, and the
        /// lines below then replace them with ones loaded from the edited part.
        /// </summary>
        public CreatePartViewModel(CustomPartsViewModel existingParts, PartViewModel editContext)
            : this(existingParts)
        {
            DataViewModel = editContext;
            GeneralInformation = new PartGeneralViewModel(editContext.Model);
            // The chained constructor subscribed OnRfidSelected on the blank PartGeneralViewModel;
            // this subscribes it on the new instance that replaces it.
            GeneralInformation.RfidSelected += OnRfidSelected;
            PartSettings = new PartSettingsViewModel(editContext.Model, isFromExistingPart: true);
            PartSettings.PartRfid.ConnectTo(GeneralInformation);

            // The stored printer types are mapped back to printers, and the model's PrinterTypes
            // is then rebuilt from that list, so a type with no matching supported printer does
            // not survive in the model.
            if (editContext.Model.PrinterTypes.Any())
            {
                SelectedPrinters = SelectPrintersFromExistingPart(editContext.Model.PrinterTypes);
                AddSelectedPrintersToModel();
            }
        }

        public CreatePartViewModel(CustomPartsViewModel customParts)
            : base(LocalizedResources.AppLeftMenuItem_Create, "btnCreatePart")
        {
            DataViewModel = new PartViewModel { IsCustomPart = true };

            _customParts = customParts;
            // The lambda reads ExistingPart when a delete happens, not now, so it is fine that
            // ExistingPart is assigned a few lines below; it removes the first list item whose
            // Model.Id matches the deleted part.
            _customParts.OnDeleteAction = (deleted) =>
                        ExistingPart.ItemsSource.Remove(ExistingPart.ItemsSource.FirstOrDefault(item => item.Model.Id == deleted.Model.Id));

            ExistingPart = new ExistingPartViewModel();
            ExistingPart.Command = new DelegateCommand(() => OnSelectedSectionChanged(ExistingPart));
            
            InstalledPartSupply = new InstalledPartSupplyViewModel();
            InstalledPartSupply.Command = new DelegateCommand(() => OnSelectedSectionChanged(InstalledPartSupply));
            
            BlankPart = new BlankPartViewModel();
            BlankPart.Command = new DelegateCommand(() => OnSelectedSectionChanged(BlankPart));

            GeneralInformation = new PartGeneralViewModel();
            // PartSettings works on the same model instance that DataViewModel holds, which is the
            // one SetFields later writes into.
            PartSettings = new PartSettingsViewModel(DataViewModel.Model, false);

            PartSettings.PartRfid.ConnectTo(GeneralInformation);
            GeneralInformation.RfidSelected += OnRfidSelected;
            InitializeCommands();

            // Starts with no printers; the edit constructor may replace this list after this
            // constructor returns.
            SelectedPrinters = new List<PrinterComboBoxModel>();
        }

        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand;
            }

            set
            {
                // Assigning the same command again raises no notification.
                if (Equals(value, _saveCommand))
                {
                    return;
                }

                _saveCommand = value;
                RaisePropertyChanged("SaveCommand");
            }
        }

        /// <summary>
        /// The getter recomputes from the two child view models on each read, so the value passed
        /// to the setter is not stored; setting it only raises the change notification and copies
        /// the current fields into the model.
        /// </summary>
        public override bool IsModified
        {
            get
            {
                return AnyModified();
            }

            set
            {
                MarkAsModified(value);
            }
        }
        public BlankPartViewModel BlankPart { get; set; }

        public InstalledPartSupplyViewModel InstalledPartSupply { get; set; }

        public ExistingPartViewModel ExistingPart { get; set; }   
        
        public PartGeneralViewModel GeneralInformation
        {
            get
            {
                return _generalInformation;
            }

            set
            {
                _generalInformation = value;
                // Each time a new child is assigned, its IsModified changes are watched and turned
                // into IsModified = true here, which also runs SetFields.
                if (_generalInformation != null)
                {
                    _generalInformation.WhenPropertyChanges(() => GeneralInformation.IsModified)
                                       .Then(() =>
                                       {
                                           IsModified = true;
                                       });
                }
            }
        }

        public ICommand SelectCompatibilityPrintersCommand { get; private set; }

        public List<PrinterComboBoxModel> SelectedPrinters { get; private set; }

        public SelectableCommandViewModel SelectedSection
        {
            get
            {
                return _selectedSection;
            }

            set
            {
                // Selecting the already selected option raises no notification.
                if (Equals(value, _selectedSection))
                {
                    return;
                }
                
                _selectedSection = value; 
                RaisePropertyChanged("SelectedSection");
            }
        }

        /// <summary>
        /// Built once: after the first read, later changes to SelectedPrinters do not rebuild it,
        /// and UpdatePrinterPresentation or ExcludePrinterTag must keep it in step. Each tag gets a
        /// callback that runs ExcludePrinterTag for itself.
        /// </summary>
        public IEnumerable<TagPrinterCompatibilityViewModel> PrinterTags
        {
            get
            {
                if (_printerTags == null)
                {
                    if (SelectedPrinters == null)
                    {
                        _printerTags = new ObservableCollection<TagPrinterCompatibilityViewModel>();
                    }
                    else
                    {
                        _printerTags = new ObservableCollection<TagPrinterCompatibilityViewModel>(
                         SelectedPrinters.Select(h => new TagPrinterCompatibilityViewModel(h, ((t) =>
                         ExcludePrinterTag(t)))).ToList());

                        _printerTags.CollectionChanged += (s, e) =>
                            {
                            };
                    }
                }
                return _printerTags;
            }
        }    
        public PartSettingsViewModel PartSettings
        {
            get
            {
                return _partSettings;
            }

            set
            {
                _partSettings = value;

                if (_partSettings != null)
                {
                    // Same rule as GeneralInformation: a change of the child's IsModified sets
                    // IsModified here, which raises the notification and copies the fields into
                    // the model.
                    _partSettings.WhenPropertyChanges(() => PartSettings.IsModified)
                                 .Then(() =>
                                 {
                                     IsModified = true;
                                 });
                }
            }
        }

        protected CustomPartsViewModel CustomPartsView
        {
            get { return _customParts; }
        }
        public PartViewModel DataViewModel { get; private set; }

        public IEnumerable<SelectableCommandViewModel> Options { get; private set; }
        /// <summary>
        /// Errors are returned in order: base errors, then general information, then settings; an
        /// empty array means all three passed.
        /// </summary>
        public override string[] Validate()
        {
            List<string> errors = base.Validate().ToList();

            string[] values = GeneralInformation.Validate();
            if (values.Any())
            {
                errors.AddRange(values);
            }

            values = PartSettings.Validate();
            if (values.Any())
            {
                errors.AddRange(values);
            }

            return errors.ToArray();
        }

        public override void ClearValidation()
        {
            base.ClearValidation();
            // Only the base and general-information validation are cleared here; PartSettings
            // validation is not reset by this method.
            GeneralInformation.ClearValidation();
        }

        /// <summary>
        /// Returns the same PartViewModel instance after writing the current input into its model;
        /// no new object is created.
        /// </summary>
        public PartViewModel AsNewModel()
        {            
            SetFields(DataViewModel.Model);
            return DataViewModel;
        }

        /// <summary>
        /// Writes the input into the model, then puts a clone of it in place of the entry with the
        /// same Id in both the CustomPartsView database and DataViewModel's database, commits, and
        /// refreshes the view model and the existing-part list.
        /// </summary>
        public void UpdateModel()
        {
            SetFields(DataViewModel.Model);

            // Need to remove and add it to the list in order to persist the data
            var unsavedPart = CustomPartsDatabase.Parts.FirstOrDefault(p => p.Id == DataViewModel.Model.Id);
            var partChanged = DataViewModel.Model.Clone();

            // When no entry with this Id is found, neither list is touched, but Commit and both
            // refreshes still run.
            if (unsavedPart != null)
            {
                CustomPartsView.CustomPartsDatabase.Parts.Remove(unsavedPart);
                // The clone, not DataViewModel.Model itself, is what goes into both lists.
                CustomPartsView.CustomPartsDatabase.Parts.Add(partChanged);

                LabelPartInfo unsavedDataModel = DataViewModel.CustomPartsDatabase.Parts.FirstOrDefault(p => p.Id == partChanged.Id);
                DataViewModel.CustomPartsDatabase.Parts.Remove(unsavedDataModel);
                DataViewModel.CustomPartsDatabase.Parts.Add(partChanged);
            }

            CustomPartsView.Commit();

            DataViewModel.Refresh();
            ExistingPart.Refresh(DataViewModel.Model);
        }

        /// <summary>
        /// Puts the entry found by Id in CustomPartsDatabase back into the CustomPartsView list,
        /// and makes DataViewModel use the entry found in its own database, then commits and
        /// refreshes the existing-part list.
        /// </summary>
        public void RestoreUnsavedDataModelModel()
        {
            // When cancel button or settings option is selected, we need to restore the model back to the last saved version in order
            // to avoid persisting the unsaved data and the tagged changes.
            var unsavedPart = CustomPartsDatabase.Parts.FirstOrDefault(p => p.Id == DataViewModel.Model.Id);
            var partChanged = DataViewModel.Model.Clone();

            if (unsavedPart != null)
            {
                CustomPartsView.CustomPartsDatabase.Parts.Remove(CustomPartsView.CustomPartsDatabase.Parts.FirstOrDefault(p => p.Id == partChanged.Id));
                CustomPartsView.CustomPartsDatabase.Parts.Add(unsavedPart);

                LabelPartInfo unsavedDataModel = DataViewModel.CustomPartsDatabase.Parts.FirstOrDefault(p => p.Id == partChanged.Id);
                DataViewModel.CustomPartsDatabase.Parts.Remove(CustomPartsView.CustomPartsDatabase.Parts.FirstOrDefault(p => p.Id == partChanged.Id));
                DataViewModel.CustomPartsDatabase.Parts.Add(unsavedDataModel);

                // From here DataViewModel works on the entry taken from its own database instead
                // of the edited model.
                DataViewModel.ReplaceModel(unsavedDataModel);
            }

            CustomPartsView.Commit();

            ExistingPart.Refresh(DataViewModel.Model);
        }

        /// <summary>
        /// Copies every input field into the given model, but only when both width and length have
        /// values; if either is null the model is left completely unchanged.
        /// </summary>
        private void SetFields(LabelPartInfo model)
        {
            if (!PartSettings.PartMeasurements.Width.HasValue)
            {
                return;
            }

            if (!PartSettings.PartMeasurements.Length.HasValue)
            {
                return;
            }

            model.Name = GeneralInformation.PartName;
            model.FamilyInfo = GeneralInformation.SelectedPartType;
            model.SensorType = GeneralInformation.SelectedSensorType;
            model.WebWidth = AsInteger(PartSettings.PartMeasurements.LinerWidth);
            model.Width = AsInteger(PartSettings.PartMeasurements.Width);
            model.Height = AsInteger(PartSettings.PartMeasurements.Length);

            model.MarginLeft = AsInteger(PartSettings.PartMeasurements.LeftMargin);
            model.MarginTop = AsInteger(PartSettings.PartMeasurements.TopMargin);

            model.GapHorizontal = AsInteger(PartSettings.PartMeasurements.HorizontalGap);
            model.GapVertical = AsInteger(PartSettings.PartMeasurements.VerticalGap);

            // Null rotation, columns and rows become 0.
            model.Rotation = PartSettings.PartMeasurements.RotationDegrees ?? 0;
            model.OutputOrientation = PartSettings.PartMeasurements.SelectedOrientation;
            model.ColumnsPerSheet = PartSettings.PartMeasurements.Columns ?? 0;
            model.RowsPerSheet = PartSettings.PartMeasurements.Rows ?? 0;

            model.Description = GeneralInformation.Description;

            model.IsDoubleSided = PartSettings.PartMeasurements.IsDoubleSided;

            model.IsRfidPart = GeneralInformation.IsRfidPart;

            // RfidInfo is created on first need and then reused; for a part that is not RFID any
            // existing RfidInfo is left as it is.
            if (model.IsRfidPart)
            {
                if (model.RfidInfo == null)
                {
                    model.RfidInfo = new LabelRfidInfo();
                }

                model.RfidInfo.EPCBankLength = PartSettings.PartRfid.EPCSize;
                model.RfidInfo.UserBankLength = PartSettings.PartRfid.UserMemorySize;
                model.RfidInfo.HasWriteOnceMemory = PartSettings.PartRfid.IsWriteOnceReadMany;
            }

        }

        /// <summary>
        /// Resetting both child flags makes IsModified read false, since it is derived from them.
        /// </summary>
        public void MarkAsSaved()
        {
            GeneralInformation.IsModified = false;
            PartSettings.IsModified = false;
        }

        /// <summary>
        /// The part is added to the in-memory parts collection and to the existing-part list before
        /// one Commit, and analytics are sent only after the commit.
        /// </summary>
        public void AddNewModel(PartViewModel editContext)
        {
            CustomPartsView.Add(editContext); //save the model to the collection but not yet commited to final storage
            ExistingPart.Add(editContext);
            CustomPartsView.Commit();

            TrackAnalyticEvents(editContext);
        }        
        /// <summary>
        /// hasBeenSaved chooses how the part becomes a favorite: false only sets IsFavorited on the
        /// view model, true registers it through PartListManager. An Id already in CustomPartsView
        /// leads to UpdateModel; otherwise the part is added as new.
        /// </summary>
        public void Save(bool hasBeenSaved = false)
        {
            if (DataViewModel == null)
            {
                DataViewModel = AsNewModel();
            }
            else
            {
                SetFields(DataViewModel.Model);
            }

            if (!hasBeenSaved)
            {
                DataViewModel.IsFavorited = true;
            }
            else
            {
                DataViewModel.PartListManager.AddFavoritePart(DataViewModel.Model);
            }

            if (CustomPartsView.Contains(DataViewModel.Id))
            {
                UpdateModel();
            }
            else
            {
                AddNewModel(DataViewModel);
            }
        }

        /// <summary>
        /// Maps stored printer types to supported printers, keeping the order of printerTypes and
        /// dropping duplicates by PrinterId; for example, a part listing the BBP72 also yields the
        /// BBP72+ printer if that printer is supported.
        /// </summary>
        private List<PrinterComboBoxModel> SelectPrintersFromExistingPart(ObservableCollection<PrinterTypeInfo> printerTypes)
        {
            var printers = PrinterServicesWrapper.PrinterList.ToList();
            var result = new List<PrinterComboBoxModel>();
            // Only printers with IsSyranex set, sorted by driver name, are passed through the
            // supported-printer filter; lookups below go by PrinterId in that filtered list.
            var supportedPrinters = FilteringPrinters.GetSupportedPrinters(printers.Where(printer => printer.IsSyranex)
                .OrderBy(x => x.DriverName).ToList(), "supportedprinters.xml");

            foreach (var printerType in printerTypes)
            {
                foreach (var printerId in GetRefreshPrinterIds(printerType.Id, true))
                {
                    var printer = supportedPrinters.FirstOrDefault(p => p.PrinterId == printerId);
                    if (printer != null && !result.Any(p => p.PrinterId == printer.PrinterId))
                    {
                        result.Add(printer);
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// With includeOriginal true and the BBP72 id, the result is [BBP72, BBP72+]; any other id
        /// gives just [id], or an empty list when includeOriginal is false.
        /// </summary>
        private IEnumerable<Guid> GetRefreshPrinterIds(Guid printerId, bool includeOriginal)
        {
            var ids = new List<Guid>();
            if (includeOriginal)
            {
                ids.Add(printerId);
            }

            // The BBP72 and the BBP72+ are so similar that refreshing the item
            // for one printer should also refresh the other
            if (printerId == Constants.BBP72PrinterID)
            {
                ids.Add(Constants.BBP72PlusPrinterID);
            }

            return ids;
        }

        /// <summary>
        /// The isModified argument is not used; the getter derives the state, so this only notifies
        /// and copies the fields.
        /// </summary>
        private void MarkAsModified(bool isModified)
        {
            RaisePropertyChanged("IsModified");
            SetFields(DataViewModel.Model);
        }

        private bool AnyModified()
        {
            return GeneralInformation.IsModified || PartSettings.IsModified;
        }

        private void InitializeCommands()
        {
            SelectCompatibilityPrintersCommand = new DelegateCommand(SelectPrintersCompatibility);
        }

        private void OnSelectedSectionChanged(SelectableCommandViewModel selected)
        {
            SelectedSection = selected;
        }

        /// <summary>
        /// The wizard is set up in the order shown: views created and initialized, the dialog built
        /// around it, then its sequence started. Nothing changes unless the dialog returns true;
        /// false or null leaves the selection as it was.
        /// </summary>
        private void SelectPrintersCompatibility()
        {
            PrintersCompatibilityWizard printerCompatwindow = new PrintersCompatibilityWizard(SelectedPrinters, PrinterServicesWrapper);
            printerCompatwindow.CreateViews();
            printerCompatwindow.InitializeViews();
            var dialog = ModalDialogHelper.CreateDialog(printerCompatwindow);
            printerCompatwindow.InitializeSequence();

            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                // The tags are rebuilt from FinalizedPrinters before SelectedPrinters is replaced,
                // and both end up holding the same printers.
                UpdatePrinterPresentation(printerCompatwindow.FinalizedPrinters);

                SelectedPrinters = printerCompatwindow.FinalizedPrinters;
                AddSelectedPrintersToModel();
                // Setting the settings flag makes the whole screen read as modified through the
                // watcher set up in the PartSettings setter.
                PartSettings.IsModified = true;
                this.RaiseModification(() => SelectedPrinters);
            }
        }

        /// <summary>
        /// Both PrinterTypes lists are cleared and refilled from SelectedPrinters, each with its
        /// own PrinterTypeInfo instances; an empty selection leaves both lists empty.
        /// </summary>
        private void AddSelectedPrintersToModel()
        {
            DataViewModel.Model.PrinterTypes.Clear();
            this.CustomPartsDatabase.PrinterTypes.Clear();

            foreach (PrinterComboBoxModel printer in SelectedPrinters)
            {
                DataViewModel.Model.PrinterTypes.Add(ConvertPrinterToPrinterTypeInfo(printer));
                this.CustomPartsDatabase.PrinterTypes.Add(ConvertPrinterToPrinterTypeInfo(printer));
            }
        }
         
        private PrinterTypeInfo ConvertPrinterToPrinterTypeInfo(PrinterComboBoxModel printer)
        {
            return new PrinterTypeInfo(printer.PrinterId, printer.DriverName);
        }

        /// <summary>
        /// Removes the tag, then every selected printer with the same driver name, not only the one
        /// with the tag's printer id, and rewrites both PrinterTypes lists to match.
        /// </summary>
        private void ExcludePrinterTag(TagPrinterCompatibilityViewModel t)
        {
            _printerTags.Remove(t);
            SelectedPrinters = SelectedPrinters.Where(printer => printer.DriverName != t.DriverName).ToList();
            AddSelectedPrintersToModel();
            RaisePropertyChanged("PrinterCustomText");
            // Marks the settings as modified so that IsModified reads true.
            PartSettings.IsModified = true;
            this.RaiseModification(() => SelectedPrinters);
        }

        /// <summary>
        /// Replaces the tag contents in place rather than assigning a new collection, so anything
        /// bound to PrinterTags keeps the same instance.
        /// </summary>
        private void UpdatePrinterPresentation(IEnumerable<PrinterComboBoxModel> printers)
        {
            _printerTags.Clear();
            foreach (var printer in printers)
            {
                _printerTags.Add(new TagPrinterCompatibilityViewModel(printer, ((t) =>
                    ExcludePrinterTag(t))));
            }

            RaisePropertyChanged("PrinterCustomText");
        }

        /// <summary>
        /// Choosing RFID replaces the whole printer selection with the I7500 alone; if that printer
        /// is not among the supported printers, the selection and the model's printer types become
        /// empty.
        /// </summary>
        private void OnRfidSelected()
        {
            _printerTags.Clear();

            var printerIds = new List<Guid>
            {
                Constants.I7500PrinterID
            };

            SelectedPrinters = GetRfidPrinters(printerIds);
            AddSelectedPrintersToModel();
            PartSettings.IsModified = true;
            this.RaiseModification(() => SelectedPrinters);

            // The tags are rebuilt last, from the selection just stored.
            UpdatePrinterPresentation(SelectedPrinters);
        }

        /// <summary>
        /// This yields the requested ids found among the supported printers, in the order
        /// requested; an id that no listed printer has is left out, as for an existing part.
        /// </summary>
        private List<PrinterComboBoxModel> GetRfidPrinters(List<Guid> printerIds)
        {
            // The same IsSyranex filter, driver-name sort and supported-printer file are used as
            // in SelectPrintersFromExistingPart.
            var printers = PrinterServicesWrapper.PrinterList.Where(printer => printer.IsSyranex).OrderBy(x => x.DriverName).ToList();
            var result = new List<PrinterComboBoxModel>();
            var supportedPrinters = FilteringPrinters.GetSupportedPrinters(printers, "supportedprinters.xml");

            foreach (var printerId in printerIds)
            {
               var printer = supportedPrinters.FirstOrDefault(p => p.PrinterId == printerId);
               if (printer != null)
               {
                   result.Add(printer);
               }
            }

            return result;
        }

        /// <summary>
        /// Sends one source event when SourceOfPart is one of the three known sources, then one
        /// part-type event, then one event per printer type; a part from a blank source with two
        /// printer types gives four events. Without an analytics service it logs an error and sends
        /// nothing.
        /// </summary>
        private void TrackAnalyticEvents(PartViewModel newPart)
        {
            var analyticService = BWServiceLocator.Current.GetAnalyticsService();
            if (analyticService == null)
            {
                BWServiceLocator.Current.GetLogger<CreatePartViewModel>().Error($"TrackAnalyticEvents - analyticService is null");
                return;
            }

            switch (newPart.SourceOfPart)
            {
                case PartSource.BlankPart:
                    analyticService.TrackEvent("Create part source event", string.Format(CreatePartSourceBlankValue, newPart.PartName), null);
                    break;
                case PartSource.ExistingPart:
                    analyticService.TrackEvent("Create part source event", string.Format(CreatePartSourceExistingPartValue, newPart.PartName), null);
                    break;
                case PartSource.InstalledPartSupply:
                    analyticService.TrackEvent("Create part source event", string.Format(CreatePartSourceInstalledSupplyValue, newPart.PartName), null);
                    break;
            }
            analyticService.TrackEvent("Create part type event", string.Format(PartTypeEventValue, newPart.Model.FamilyInfo.Name, newPart.PartName), null);
            foreach (PrinterTypeInfo printerInfo in newPart.Model.PrinterTypes)
            {
                analyticService.TrackEvent("Create part printer for event", string.Format(PartTypePrinterForValue, printerInfo.Name, newPart.PartName), null);
            }
        }

        /// <summary>
        /// Options are listed as existing part, installed supply, blank, so the first one,
        /// ExistingPart, starts selected.
        /// </summary>
        public void Initialize()
        {
            Options = new ObservableCollection<SelectableCommandViewModel>
            {
                ExistingPart,
                InstalledPartSupply,
                BlankPart
            };
            RaisePropertyChanged(nameof(Options));

            SelectedSection = Options.First();
            SelectedSection.IsSelected = true;
            // The printer selection is reset to empty here, while the model's PrinterTypes and the
            // tag collection are left as they are.
            SelectedPrinters = new List<PrinterComboBoxModel>();
        }
    }
}
