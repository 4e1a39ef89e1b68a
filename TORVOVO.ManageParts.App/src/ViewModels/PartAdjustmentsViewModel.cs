/*
 * Backs the part adjustments screen, where each row pairs a label part with a printer, a priority
 * and horizontal and vertical print offsets. Rows load lazily from the custom parts database the
 * first time ItemsSource is read. They are kept sorted by part name and then priority, and each
 * part's priorities are renumbered 1..n. Edits set per-row change flags and the screen's modified
 * state, and priority or printer edits re-run validation at once. Save validates, rebuilds the
 * database adjustment list from the rows, writes it, and sends analytics for changed rows. A test
 * print renders an outlined text block per default zone, shifted by the row's offsets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TORVOVO.Common.Components;
using TORVOVO.ManageParts.App.Resources;
using TORVOVO.ManageParts.App.Services;
using TORVOVO.ManageParts.App.SharedControls;
using TORVOVO.Presentation;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UI.Common;
using TORVOVO.Core;
using TORVOVO.Core.Application;

namespace TORVOVO.ManageParts.App.ViewModels
{
    /// <summary>
    /// Screen view model that owns the adjustment rows, the parts picker dialog, validation, saving
    /// and test printing.
    /// </summary>
    public class PartAdjustmentsViewModel : SelectableCommandViewModel
    {
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Analytics value templates; the placeholders are filled in DoPrint, Add and Commit with
        /// printer, part and offset values.
        /// </summary>
        private const string PrintTestEventValue = "Test printer {0}, part {1} [H:{2}-V:{3}]";
        private const string AddPartEventValue = "Add part {0}, previously in list {1} parts";
        private const string PrinterPartCombinationValue = "Combination printer {0},  part {1}";
        private const string HorizontalPartValue = "Horizontal value {0} [printer:{1}, part:{2}]";
        private const string VerticalPartValue = "Vertical value {0} [printer:{1}, part:{2}]";

        public PrinterListSource Printers { get; private set; }

        /// <summary>
        /// Lazy, so the database is read only when ItemsSource is first used; GetValidationErrors
        /// checks IsValueCreated so that validating does not force this load.
        /// </summary>
        private Lazy<PartsCollection<PartAdjustmentViewModel>> _itemsSource;

        public PartsCollection<PartAdjustmentViewModel> ItemsSource
        {
            get { return _itemsSource.Value; }
        }
        
        private ICommand _createCommand;

        public ICommand CreateCommand
        {
            get => _createCommand;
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
        /// Set only while the parts dialog is open, so that OnPickItem can close the dialog after a
        /// pick; null at any other time.
        /// </summary>
        private ICommand CloseCommand { get; set; }

        private PartAdjustmentViewModel _selectedItem;

        public PartAdjustmentViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }

                _selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        public PartsCollection<PartViewModel> PartsSource { get; set; }

        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Save stays enabled while there are rows, even with no edits, so the current list can
        /// always be written back.
        /// </summary>
        public bool CanSave => IsModified || ItemsSource.HasItems;

        /// <summary>
        /// Kept as a field because the direct print action built in DoPrint reads it when the
        /// notification helper runs it.
        /// </summary>
        private IPrintProcessor _printProcessor;

        /// <summary>
        /// Filled by GetValidationErrors as a side effect and shown by Commit; the first entry is
        /// the general save error heading.
        /// </summary>
        private readonly List<string> _errors = new List<string>();
        private DirectPrintingNotificationHelper _directPrintNotificationHelper;

        public PartAdjustmentsViewModel(PartsCollection<PartViewModel> partsSource)
            : base(LocalizedResources.AppLeftMenuItem_PartAdjustments, "btnPartAdjustments")
        {
            _analyticsService = ServiceLocatorExtension.GetAnalyticsService(BWServiceLocator.Current);
            PartsSource = partsSource;
            // GetPrintersList is passed as the filter that narrows the raw printer list down to
            // the printers offered in each row.
            Printers = new PrinterListSource(PrinterServicesWrapper, GetPrintersList, null);
            _directPrintNotificationHelper = new DirectPrintingNotificationHelper();
            // Runs after PartsSource is assigned, because Initialize subscribes to its
            // CollectionChanged event.
            Initialize();
        }

        /// <summary>
        /// Every row, loaded or added from the parts dialog, gets its delete and test print commands.
        /// </summary>
        private void SetCommands(PartAdjustmentViewModel item)
        {
            SetDeleteCommand(item);
            item.TestPrintPartCommand = new RelayCommand<PartAdjustmentViewModel>(DoPrint, model => model.CanPrint());
        }

        /// <summary>
        /// Validate runs first and fills _errors, which is why the message shows _errors rather
        /// than the returned property names. On success the database adjustment list is cleared and
        /// rebuilt in row order. Each row's CommitChanges runs before its Model is added, so the
        /// saved object holds the edited values. Analytics go out only after Save, and each change
        /// flag is reset once it has been reported.
        /// </summary>
        public void Commit()
        {
            var errors = Validate();
            if (errors.Length > 0)
            {
                MessageService.ShowError(this, string.Join(Environment.NewLine, _errors));
                return;
            }

            CustomPartsDatabase.StandardPartsAdjustments.Clear();
            var itemsSource = ItemsSource;
            foreach (var viewModel in itemsSource)
            {
                viewModel.CommitChanges();
                CustomPartsDatabase.StandardPartsAdjustments.Add(viewModel.Model);
            }

            CustomPartsDatabase.Save();

            // IsModified is cleared below for each reported row, so the same edits are not
            // reported again on the next save.
            var modifiedItems = itemsSource.Where(p => p.IsModified);
            foreach (var changedItem in modifiedItems)
            {
                if (changedItem.IsPrinterChange)
                {
                    _analyticsService.TrackEvent("Part adjustment printer and part combination event", string.Format(PrinterPartCombinationValue, changedItem.SelectedPrinter.PrinterName, changedItem.Part.Model.Name), null);
                    changedItem.IsPrinterChange = false;
                }

                if (changedItem.IsHorizontalChange)
                {
                    // Rows without a printer report an empty driver name instead of failing.
                    _analyticsService.TrackEvent("Part adjustment value event", string.Format(HorizontalPartValue, changedItem.Horizontal, (changedItem.SelectedPrinter != null ? changedItem.SelectedPrinter.DriverName : string.Empty), changedItem.Part.Model.Name), null);
                    changedItem.IsHorizontalChange = false;
                }

                if (changedItem.IsVerticalChange)
                {
                    _analyticsService.TrackEvent("Part adjustment value event", string.Format(VerticalPartValue, changedItem.Vertical, (changedItem.SelectedPrinter != null ? changedItem.SelectedPrinter.DriverName : string.Empty), changedItem.Part.Model.Name), null);
                    changedItem.IsVerticalChange = false;
                }

                changedItem.IsModified = false;
            }
        }

        /// <summary>
        /// Adds this screen's row-level checks to the base class errors; a non-empty result blocks
        /// Commit.
        /// </summary>
        public override string[] Validate()
        {
            var result = base.Validate().ToList();
            result.AddRange(GetValidationErrors());
            return result.ToArray();
        }

        /// <summary>
        /// Reuses a workspace tab that already shows this view and selects it; only when none
        /// exists is a new one added.
        /// </summary>
        public WorkspaceItem ShowInWorkspace(IWorkspaceContent view)
        {
            var workspaceItem = WorkspaceService.Items.FirstOrDefault(item => item.Content == view);
            if (workspaceItem == null)
            {
                return AddToWorkspace(view);
            }

            WorkspaceService.SelectedItem = workspaceItem;
            return workspaceItem;
        }

        /// <summary>
        /// Matches rows by reference to the model object, so only rows wrapping that exact instance
        /// are refreshed.
        /// </summary>
        public void Refresh(PrinterPartAdjustment model)
        {
            foreach (var item in ItemsSource)
            {
                if (item.Model == model)
                {
                    item.Refresh();
                }
            }
        }

        /// <summary>
        /// Rebuilds the rows from the database in the same collection, which drops unsaved edits,
        /// then clears the modified state that loading may have raised.
        /// </summary>
        public void ReloadAdjustments()
        {
            ItemsSource.Clear();
            LoadItems(ItemsSource);
            ClearChanges();
        }

        /// <summary>
        /// Each guard returns silently with nothing printed: no printer name, a printer status
        /// other than None, or a printer the services cannot find by name.
        /// </summary>
        public void DoPrint(PartAdjustmentViewModel model)
        {
            var printerName = model.SelectedPrinter.PrinterName;
            if (string.IsNullOrEmpty(printerName))
            {
                return;
            }

            if (PrinterServicesWrapper.GetPrinterStatus(printerName) != PrinterStatus.None)
            {
                return;
            }

            var selectedPrinter = PrinterServicesWrapper.GetPrinterByName(printerName);
            if (selectedPrinter == null)
            {
                return;
            }

            // Works on a clone, so the height, orientation and design changes made for the test
            // print never reach the part itself.
            var currentLabelInfo = model.Part.Model.Clone();
            //if part dimensions are empty let's add test print object in square 
            currentLabelInfo.Height = currentLabelInfo.Height == 0 
                ? (currentLabelInfo.Width - currentLabelInfo.UnPrintableLeft - currentLabelInfo.UnPrintableTop) * 2
                : currentLabelInfo.Height;

            PrinterServicesWrapper.GetSupplyInfoFromPrinter(printerName, false, false);
            var design = UdfObjectCreationHelper.CreateNewDesign(currentLabelInfo, string.Empty);
            var printRegion = design.Regions.First();
            currentLabelInfo.OutputOrientation = LabelOutputOrientation.Portrait;

            // With no default zone the test block covers the whole label from the origin;
            // otherwise one block is drawn in each default zone at its own offset.
            if (currentLabelInfo.Zones.Count() == 0 || !currentLabelInfo.Zones.Any(x => x.ZoneType == ZoneType.Default))
            {
                AddDefaultTestPrintObjects(
                    printRegion, 
                    new Point(0, 0), 
                    currentLabelInfo.Width.PartDimensionInInches(), 
                    currentLabelInfo.Height.PartDimensionInInches());
            }
            else
            {
                //if part has a label zone let's print in that zone
                var zones = currentLabelInfo.Zones.Where(x => x.ZoneType == ZoneType.Default);
                foreach (var zone in zones)
                {
                    AddDefaultTestPrintObjects(
                        printRegion, 
                        new Point(zone.OffsetX.PartDimensionInInches(), zone.OffsetY.PartDimensionInInches()), 
                        zone.Width.PartDimensionInInches(), 
                        zone.Height.PartDimensionInInches());
                }
            }

            var colorType = GetColorType(model);
            var currentPrintOptions = new PrintOptions
            {
                LabelsToPrint = LabelsToPrint.AllLabels,
                SelectedPrinter = selectedPrinter,
                DrawMode = DrawMode.PreviewLabel,
                ColorType = colorType,
                CopiesToPrint = CopiesToPrint.AllForms,
                LabelCopies = 1,
                LabelPartInfo = currentLabelInfo
            };

            // Offsets are parsed in the row's unit of measure and converted to inches; text that
            // does not parse becomes 0, which prints with no shift.
            var horizontal = TryParse(model.Horizontal, model.UnitOfMeasure);
            var vertical = TryParse(model.Vertical, model.UnitOfMeasure);
            currentPrintOptions.PrintAdjustmentHorizontal = horizontal;
            currentPrintOptions.PrintAdjustmentVertical = vertical;
            var printerInfo = CustomLocatorExtension.GetPartsDatabase(BWServiceLocator.Current).GetPrinterTypeInfoByName(model.SelectedPrinter.DriverName);
            _printProcessor = PrintProcessorFactory.CreateProcessor(printRegion, selectedPrinter);

            // Direct print processors start through the notification helper, which runs the print
            // action; other processors print straight away.
            if (_printProcessor.PrintProcessorType == PrintProcessorType.DirectPrint)
            {
                Action printAction = () => { _printProcessor.PrintAsync(currentPrintOptions, printRegion); };
                _directPrintNotificationHelper.Start(printAction);
            }
            else
            {
                _printProcessor.PrintAsync(currentPrintOptions, printRegion);
            }

            _analyticsService.TrackEvent("Part adjustments print test event", string.Format(PrintTestEventValue, model.SelectedPrinter.DriverName, model.Part.Model.Name, model.Horizontal, model.Vertical), null);
        }

        /// <summary>
        /// Checks the rows one part name at a time and marks bad cells. It returns the affected
        /// property names and fills _errors with the messages. Example: part A has rows (printer P,
        /// priority 1), (P, 1) and (no printer, 2). The second P row and the printer-less row get a
        /// SelectedPrinter error, and the second priority-1 row gets a Priority error. _errors
        /// becomes the save heading followed by the not-selected, selected-more-than-once and
        /// priority-not-unique messages. The method returns SelectedPrinter and Priority.
        /// </summary>
        protected string[] GetValidationErrors()
        {
            if (!_itemsSource.IsValueCreated)
            {
                return new string[0];
            }

            var itemsSourceWithErrors = new List<string>();
            _errors.Clear();
            var emptyPrinterPartAdjustment = new List<PartAdjustmentViewModel>();
            var itemsWithTheSamePriority = new List<PartAdjustmentViewModel>();
            bool hasEmptyPrinterPartAdjustment = false;
            bool hasDuplicatedPrinterPartAdjustment = false;
            var itemsSource = ItemsSource;
            foreach (var item in itemsSource)
            {
                // Old errors are cleared first, so a cell that is now valid loses its error
                // marker.
                item.ClearPropertyErrors();
            }
            var uniquePartNames = itemsSource.Select(a => a.Part.PartName).Distinct();
            foreach (var adjustment in uniquePartNames)
            {   
                var adjustmentsForPart = itemsSource.Where(i => i.Part.PartName == adjustment);
                //check empty printer part adjustment
                var adjustmentsWithEmptyPrinter = adjustmentsForPart.Where(a => a.SelectedPrinter == null);
                if (adjustmentsWithEmptyPrinter.Any())
                {
                    hasEmptyPrinterPartAdjustment = true;
                    emptyPrinterPartAdjustment.AddRange(adjustmentsWithEmptyPrinter);
                }

                //check duplicated printer part adjustment
                var adjustmentsWithDuplicatedPrinter = adjustmentsForPart.ToList().Where(a => a.SelectedPrinter != null)
                  .GroupBy(a => a.SelectedPrinter.PrinterName)
                  .SelectMany(g => g.Skip(1))
                  .ToList();
                
                if (adjustmentsWithDuplicatedPrinter.Any())
                {
                    hasDuplicatedPrinterPartAdjustment = true;
                    // Duplicate-printer rows join the empty-printer list on purpose, because both
                    // kinds mark the SelectedPrinter cell; the two bool flags decide which
                    // messages are added.
                    emptyPrinterPartAdjustment.AddRange(adjustmentsWithDuplicatedPrinter);
                }

                // Skip(1) per priority group again leaves the first row with each priority
                // unflagged.
                var itemsWithSamePriority = itemsSource.Where(i => i.Part.PartName == adjustment)
                   .GroupBy(a => a.Priority)
                   .SelectMany(g => g.Skip(1))
                   .ToList();
                itemsWithTheSamePriority.AddRange(itemsWithSamePriority);
            }

            if (emptyPrinterPartAdjustment.Count() > 0)
            {
                foreach (var item in emptyPrinterPartAdjustment)
                {
                    item.SetPropertyError(nameof(PartAdjustmentViewModel.SelectedPrinter));
                }

                if (hasEmptyPrinterPartAdjustment)
                {
                    _errors.Add(LocalizedResources.PartAdjustment_ValidationError_Printer_NotSelected);
                }

                if (hasDuplicatedPrinterPartAdjustment)
                {
                    _errors.Add(LocalizedResources.PartAdjustment_ValidationError_Printer_SelectedMoreThanOnce);
                }

                itemsSourceWithErrors.Add(nameof(PartAdjustmentViewModel.SelectedPrinter));
            }

            if (itemsWithTheSamePriority.Count() > 0)
            {
                foreach (var item in itemsWithTheSamePriority)
                {
                    item.SetPropertyError(nameof(PartAdjustmentViewModel.Priority));
                }
                _errors.Add(LocalizedResources.PartAdjustment_ValidationError_Priority_NotUnique);
                itemsSourceWithErrors.Add(nameof(PartAdjustmentViewModel.Priority));
            }

            if (_errors.Any())
            {
                // The heading is inserted only when there is at least one message, so a valid
                // screen produces an empty _errors list.
                _errors.Insert(0, LocalizedResources.PartAdjustment_SaveError);
            }

            return itemsSourceWithErrors.ToArray();
        }

        private void Initialize()
        {
            // ClearChanges runs after the load so that any modified state raised while rows were
            // built and given printers does not remain.
            _itemsSource = new Lazy<PartsCollection<PartAdjustmentViewModel>>(() =>
            {
                var collection = new PartsCollection<PartAdjustmentViewModel>();
                LoadItems(collection);
                ClearChanges();
                return collection;
            });

            // Removing the handler before adding it keeps the subscription single if Initialize
            // runs again on the same PartsSource.
            PartsSource.CollectionChanged -= OnPartsChanged;
            PartsSource.CollectionChanged += OnPartsChanged;

            CreateCommand = new RelayCommand(obj => OnAddItem());
            SaveCommand = new RelayCommand(obj => OnSaved());
        }

        /// <summary>
        /// Only removals from the parts list matter: rows whose part Id matches a removed part are
        /// dropped. Additions and replacements are ignored.
        /// </summary>
        private void OnPartsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Remove)
            {
                return;
            }

            var removedItems = e.OldItems.OfType<PartViewModel>().ToArray();
            // ToArray takes a snapshot first, so ItemsSource can be changed in the loop below.
            var removableItems = ItemsSource
                .Where(item => removedItems.Any(removed => item.Part.Id == removed.Id))
                .ToArray();
            foreach (var item in removableItems)
            {
                // A row that has no printer has no printer handler to detach.
                if (item.SelectedPrinter != null)
                {
                    item.SelectedPrinter.PropertyChanged -= SelectedPrinter_PropertyChanged;
                }
                ItemsSource.Remove(item);
            }
        }

        /// <summary>
        /// Looks up each stored adjustment's part in the custom database first and then in the
        /// standard one. If both miss, an empty LabelPartInfo is used so the row still loads. The
        /// stored PartName always wins over the part's own name, which keeps rows grouped under the
        /// name they were saved with.
        /// </summary>
        private void LoadItems(PartsCollection<PartAdjustmentViewModel> result)
        {
            foreach (var pa in CustomPartsDatabase.StandardPartsAdjustments)
            {
                var labelPartInfo = CustomPartsDatabase.GetLabelPartById(pa.PartId);
                if (labelPartInfo == null)
                {
                    labelPartInfo = StandardPartsDatabase.GetLabelPartById(pa.PartId);
                    labelPartInfo = labelPartInfo ?? new LabelPartInfo();
                }

                if (!string.Equals(labelPartInfo.Name, pa.PartName))
                {
                    labelPartInfo.Name = pa.PartName;
                }

                // GetNewItem gives the row its commands and change listeners, so edits made after
                // loading are tracked.
                var item = GetNewItem(pa, new PartViewModel(labelPartInfo, false));
                result.Add(item);
            }

            FillPrinterModels(result);

            KeepItemsSourceInOrder(result);
        }

        /// <summary>
        /// Links each row to a printer from the current printer list by exact name. Rows with no
        /// saved printer name are skipped, and a name missing from the list passes null to
        /// SetPrinterModel.
        /// </summary>
        private void FillPrinterModels(PartsCollection<PartAdjustmentViewModel> result)
        {
            if (!result.Any())
            {
                return;
            }

            var allPrinters = Printers == null ? new PrinterComboBoxModel[0] : Printers.PrintersList.ToArray();
           
            foreach (var item in result)
            {
                if (item.Model == null || string.IsNullOrEmpty(item.Model.PrinterName))
                {
                    continue;
                }
                
                item.SetPrinterModel(allPrinters.FirstOrDefault(printer => printer.PrinterName == item.Model.PrinterName));
            }

            UpdatePartsPriorityList(result);
        }

        /// <summary>
        /// Renumbers each part's rows 1..n in their current priority order and shows the part name
        /// only on the first row. Example: rows for part A with priorities 2, 5, 5 become 1, 2, 3,
        /// and all three share the choice list 1, 2, 3. OrderBy is stable, so the two rows with 5
        /// keep their collection order.
        /// </summary>
        private void UpdatePartsPriorityList(PartsCollection<PartAdjustmentViewModel> result)
        {
            var uniquePartNames = result.Select(a => a.Part.PartName).Distinct();
            foreach (var partName in uniquePartNames)
            {
                var partAdjustments = result.Where(a => a.Part.PartName == partName).OrderBy(b => b.Priority);
                
                var maxCount = partAdjustments.Count();
                ObservableCollection<int> priorityList = new ObservableCollection<int>();
                for (int i = 1; i <= maxCount; i++)
                {
                    priorityList.Add(i);
                }

                int priority = 1;
                foreach (var partAdjustment in partAdjustments)
                {
                    partAdjustment.PriorityList = priorityList;
                    partAdjustment.Priority = priority;
                    if (priority > 1)
                    {
                        partAdjustment.SupplyDisplayName = null;
                    }
                    else
                    {
                        partAdjustment.SupplyDisplayName = partAdjustment.Part.PartName;
                    }
                    priority++;
                }
            }
        }

        /// <summary>
        /// Rows that are not valid or have no model are dropped without notice.
        /// </summary>
        private void Add(PartAdjustmentViewModel item)
        {
            if (!item.IsValid || item.Model == null)
            {
                return;
            }

            SetCommands(item);

            // Only the first row of a part shows the part name; a row added to a part that already
            // has rows leaves it empty.
            if (ItemsSource.FirstOrDefault(a => a.Part.PartName == item.Part.PartName) != null)
            {
                item.SupplyDisplayName = null;
            }
            else
            {
                item.SupplyDisplayName = item.Part.PartName;
            }

            ItemsSource.Add(item);
            item.PropertyChanged += SelectedPrinter_PropertyChanged;
            // The count is taken after the add, so the pre-decrement logs the size before it: 4
            // rows before the add gives 5, and 4 is logged.
            var numberOfPriorityList = ItemsSource.Count();
            _analyticsService.TrackEvent("Part adjustments add item event", string.Format(AddPartEventValue, item.Part.PartName, --numberOfPriorityList), null);
            RaiseModification();
        }

        /// <summary>
        /// When a row's printer changes, reports whether another row for the same part Id has a
        /// different printer object.
        /// </summary>
        private void SelectedPrinter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var item = sender as PartAdjustmentViewModel;
            if (item != null && e.PropertyName == nameof(PartAdjustmentViewModel.SelectedPrinter))
            {
                if (ItemsSource.Any(x => x.SelectedPrinter != null && x.Part.Id == item.Part.Id && x.SelectedPrinter != item.SelectedPrinter))
                {
                    _analyticsService.TrackEvent("Part is paired to multiple printers", "true", null);
                }
                else
                {
                    _analyticsService.TrackEvent("Part is paired to multiple printers", "false", null);
                }
            }
        }

        private void OnSaved()
        {
            // Modified is cleared before Commit only when validation passes, so a save that fails
            // validation leaves the screen marked.
            if (Validate().Length == 0)
            {
                ClearChanges();
            }
            Commit();
        }

        private void ClearChanges()
        {
            IsModified = false;
            this.OnPropertyChanged(() => IsModified);
        }

        /// <summary>
        /// Opens the existing-parts picker as a modal dialog over PartsSource. On load it resets
        /// each part's IsAdded flag and pick command, then sets IsAdded again for parts that
        /// already have a row. CloseCommand is set to the dialog's close command only for as long
        /// as ShowDialog blocks.
        /// </summary>
        private void OnAddItem()
        {
            var dialog = this.CreateDialog<PartAdjustmentsDialog>();
            dialog.Title = LocalizedResources.ExistingParts_Title;
            dialog.DialogContent.ViewModel.ItemsSource = PartsSource;
            dialog.DialogContent.Loaded += (sender, args) =>
            {
                if (PartsSource == null)
                {
                    return;
                }

                foreach (var part in PartsSource)
                {
                    part.IsAdded = false;
                    part.AddToAdjustmentCommand = new RelayCommand(parameter => OnPickItem(parameter as PartViewModel));
                }

                // Pairs every row with every part and keeps the parts a row matches, so a part
                // with several rows is marked once per match.
                var partsWithAdjustments = ItemsSource
                    .SelectMany(item => PartsSource, (item, part) => new { item, part })
                    .Where(a => a.item.MatchesPart(a.part))
                    .Select(a => a.part)
                    .ToArray();
                foreach (var part in partsWithAdjustments)
                {
                    part.IsAdded = true;
                }
            };

            CloseCommand = dialog.DialogContent.CloseCommand;
            ((IModalDialog)dialog).ShowDialog();
            CloseCommand = null;
        }

        /// <summary>
        /// A pick creates a new adjustment row for the part, closes the dialog, then gives the new
        /// row the last priority of its part and re-sorts the rows.
        /// </summary>
        private void OnPickItem(PartViewModel parameter)
        {
            if (parameter == null)
            {
                return;
            }

            var pa = new CustomPrinterAdjustment();
            var item = GetNewItem(pa, parameter);
            Add(item);
            RaisePropertyChanged(nameof(CanSave));
            if (CloseCommand != null)
            {
                CloseCommand.Execute(null);
            }
            UpdatePartsPriorityList(item);
            KeepItemsSourceInOrder();
        }

        /// <summary>
        /// Sorts by part name and then priority, and Fill puts the sorted rows back into the same
        /// collection, so bindings to it stay in place. With no argument it sorts ItemsSource.
        /// </summary>
        private void KeepItemsSourceInOrder(PartsCollection<PartAdjustmentViewModel> itemsSource = null)
        {            
            if (itemsSource == null)
            {
                itemsSource = ItemsSource;   
            }

            var items = itemsSource
                .OrderBy(a => a.Part.PartName)
                .ThenBy(b => b.Priority).ToArray();
            itemsSource.Fill(items);
        }

        /// <summary>
        /// Renumbers one part's rows so that the new row comes last. Other rows get 1..n-1 in
        /// priority order and the new row gets n. Example: rows with priorities 1 and 2 plus a new
        /// row give 1, 2 and 3 for the new row, whatever its starting priority was. Unlike the
        /// collection overload, SupplyDisplayName is left as is.
        /// </summary>
        private void UpdatePartsPriorityList(PartAdjustmentViewModel newItem)
        {
            if (ItemsSource == null)
            {
                return;
            }

            var partAdjustments = ItemsSource
                .Where(a => a.Part.PartName == newItem.Part.PartName)
                .OrderBy(b => b.Priority);

            var maxCount = partAdjustments.Count();
            ObservableCollection<int> priorityList = new ObservableCollection<int>();
            for (int i = 1; i <= maxCount; i++)
            {
                priorityList.Add(i);
            }

            int priority = 1;
            foreach (var partAdjustment in partAdjustments)
            {
                partAdjustment.PriorityList = priorityList;
                if (partAdjustment != newItem)
                {
                    partAdjustment.Priority = priority;
                    priority++;
                }
                else
                {
                    partAdjustment.Priority = maxCount;
                }
            }
        }

        /// <summary>
        /// Every row, loaded or picked, is built here with the shared printer source, commands and
        /// change listeners.
        /// </summary>
        private PartAdjustmentViewModel GetNewItem(PrinterPartAdjustment model, PartViewModel partInfo)
        {
            var item = new PartAdjustmentViewModel(model, partInfo)
            {
                Printers = Printers
            };
            SetCommands(item);
            ListenForChanges(item);
            return item;
        }

        /// <summary>
        /// Each tracked property sets its own change flag, which Commit later reports and clears.
        /// </summary>
        private void ListenForChanges(PartAdjustmentViewModel item)
        {
            item.WhenPropertyChanges(() => item.Priority).Then(() => MarkAsPriorityChange(item));
            item.WhenPropertyChanges(() => item.SelectedPrinter).Then(() => MarkAsPrinterChange(item));
            item.WhenPropertyChanges(() => item.Horizontal).Then(() => MarkAsHorizontalChange(item));
            item.WhenPropertyChanges(() => item.Vertical).Then(() => MarkAsVerticalChange(item));
        }

        /// <summary>
        /// Priority and printer edits re-run validation at once so duplicate and missing markers
        /// update while the user edits; offset edits only mark the screen modified.
        /// </summary>
        private void MarkAsPriorityChange(PartAdjustmentViewModel item)
        {
            item.IsPriorityChange = true;
            GetValidationErrors();
            MarkAsModified();
        }

        private void MarkAsPrinterChange(PartAdjustmentViewModel item)
        {
            item.IsPrinterChange = true;
            GetValidationErrors();
            MarkAsModified();
        }

        private void MarkAsHorizontalChange(PartAdjustmentViewModel item)
        {
            item.IsHorizontalChange = true;
            MarkAsModified();
        }

        private void MarkAsVerticalChange(PartAdjustmentViewModel item)
        {
            item.IsVerticalChange = true;
            MarkAsModified();
        }

        private void MarkAsModified()
        {
            RaiseModification();
            RaisePropertyChanged(nameof(CanSave));
        }

        private void SetDeleteCommand(PartAdjustmentViewModel item)
        {
            if (item == null)
            {
                return;
            }

            item.DeleteCommand = new RelayCommand<PartAdjustmentViewModel>(OnItemDeleted);
        }

        /// <summary>
        /// Rows without a model are removed at once, with no prompt and no database change.
        /// Otherwise the user must confirm. The part is then swapped in the custom parts list for
        /// its own model with its printer adjustments cleared. The adjustment list itself is
        /// written only on the next save.
        /// </summary>
        private void OnItemDeleted(PartAdjustmentViewModel item)
        {
            if (item == null)
            {
                return;
            }

            if (item.Model == null)
            {
                item.SelectedPrinter.PropertyChanged -= SelectedPrinter_PropertyChanged;
                ItemsSource.Remove(item);
                UpdatePartsPriorityList(ItemsSource);
                return;
            }

            // A dismissed dialog returns null, which counts as no.
            if (!(MessageService.ShowQuestion(this, string.Format(LocalizedResources.PartAdjustments_ConfirmDelete, item.Part.Model.Name)) ?? false))
            {
                return;
            }

            if(item.SelectedPrinter != null)
            {
                item.SelectedPrinter.PropertyChanged -= SelectedPrinter_PropertyChanged;
            }

            ItemsSource.Remove(item);
            var itemInfo = CustomPartsDatabase.Parts.FirstOrDefault(p => p.Id == item.Part.Model.Id);
            if (itemInfo != null)
            {
                item.Part.Model.PrinterAdjustments.Clear();
                CustomPartsDatabase.Parts.Remove(itemInfo);
                CustomPartsDatabase.Parts.Add(item.Part.Model);
            }

            RaiseModification();
            RaisePropertyChanged(nameof(CanSave));
            UpdatePartsPriorityList(ItemsSource);
            KeepItemsSourceInOrder();
        }

        private ColorType GetColorType(PartAdjustmentViewModel model)
        {
            var colorType = ColorType.Empty;
            // Spot color is checked after full color, so a printer capable of both prints as
            // SpotColor; a printer capable of neither stays Empty.
            var printerInfo = model.StandardPartsDatabase.GetPrinterTypeInfoById(model.SelectedPrinter.PrinterId);
            if (printerInfo.CanPrintFullColor)
            {
                colorType = ColorType.FullColor;
            }
            if (printerInfo.CanPrintSpotColor)
            {
                colorType = ColorType.SpotColor;
            }

            return colorType;
        }

        /// <summary>
        /// Adds an outline rectangle and a centered text block of the same size at the same
        /// position to the print region.
        /// </summary>
        private void AddDefaultTestPrintObjects(Region printRegion, Point position, double length, double height)
        {
            // Size takes length as the width and height as the height, matching the zone.
            var rectangle = new Rect(position, new Size(length, height));
            var rectangleEntity = MakeCoreEntities.CreateRectangle(printRegion, rectangle);
            MakeCoreEntities.AddEntityToRegion(rectangleEntity, printRegion);
            var rect = new Rect(position, new Size(length, height));
            var richTextEntity = MakeCoreEntities.CreateWrapRichText(printRegion, rect);
            // The text size is taken from the block height, so a taller zone prints larger text.
            richTextEntity.Value = CreateDocument(height, LocalizedResources.PartAdjustments_TestPrintPart, false);
            MakeCoreEntities.AddEntityToRegion(richTextEntity, printRegion);
        }
        
        private RichTextDocument CreateDocument(double fontSize, string testPrintText, bool isFontBold)
        {
            var document = new RichTextDocument();
            // The font size passed is the given size multiplied by 20.
            var font = new UdfFont("Arial", fontSize * 20);
            document.Font = font;
            document.Font.Bold = isFontBold;
            document.TextAlignment = TextAlignment.Center;
            document.Text = testPrintText;
            return document;
        }

        /// <summary>
        /// Parses with the current UI culture, so the decimal separator follows the user's UI
        /// language. Only a successful parse is converted with ToInches; failures return 0.
        /// </summary>
        private double TryParse(string value, RulerUnit unitOfMeasure)
        {
            double result;
            if (double.TryParse(value, NumberStyles.Number, CultureInfo.CurrentUICulture, out result))
            {
                result = result.ToInches(unitOfMeasure);
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Keeps printers listed in supportedprinters.xml, drops those with a Windows driver, then
        /// appends a No Printer entry keyed by NOPRINTER_GUID.
        /// </summary>
        private IEnumerable<PrinterComboBoxModel> GetPrintersList(IEnumerable<PrinterComboBoxModel> printers)
        {
            var capablePrinters = FilteringPrinters.GetSupportedPrinters(printers.ToList(), @"supportedprinters.xml");
            FilteringPrinters.RemovePrintersThatHaveWindowsDriver(capablePrinters);
            
            capablePrinters.Add(new PrinterComboBoxModel
            {
                PrinterName = "No Printer",
                DriverName = "No Printer",
                PrinterId = PrinterComboBoxModel.NOPRINTER_GUID,
                ImageData = PrinterServicesWrapper.GetPrinterImage("PrinterServicesWrapper",PrinterComboBoxModel.NOPRINTER_GUID.ToString()),
                IsDirectPrinter = false,
                Status = PrinterStatus.None
            });

            return new ObservableCollection<PrinterComboBoxModel>(capablePrinters);
        }
    }
}
