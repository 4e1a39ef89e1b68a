/*
 * Imports custom label parts from one or more XML files chosen by the user, runs the scan inside a
 * modal progress dialog and merges the results into the custom parts database. The import command
 * resets all state and opens the dialog, and the dialog's Loaded event schedules DoImport.
 * DoImport loads each file, queues parts whose names are new and records a conflict for each part
 * whose name matches an existing one. ContinueImportProgress then either prompts for the next
 * unresolved conflict or commits. The Replace and Skip commands resolve conflicts one at a time,
 * or all at once when IsAppliedToAllChanges is set, and each returns to ContinueImportProgress
 * until none remain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Core;
using TORVOVO.ManageParts.App.Resources;
using TORVOVO.ManageParts.App.Services;
using TORVOVO.ManageParts.App.SharedControls;
using TORVOVO.Presentation;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.ManageParts.App.ViewModels
{
    public class ImportViewModel : ApplicationViewModel, IDataImporter
    {
        /// <summary>
        /// Format for the analytics event value, filled with the number of queued items, so five
        /// queued parts give "Parts imported 5".
        /// </summary>
        private const string ImportPartEventValue = "Parts imported {0}";
        private string _currentConflict;
        private bool _isAppliedToAllChanges;
        private bool _isComplete;
        /// <summary>
        /// Pairs of (model whose Id locates the part to update, model to store). For a new part
        /// both entries are the same object; for a replacement the first is the existing part's
        /// model.
        /// </summary>
        private readonly ObservableCollection<Tuple<LabelPartInfo, LabelPartInfo>> _importedItems;
        /// <summary>
        /// Holds the number of chosen files while scanning and the number of queued non-conflicting
        /// parts once scanning ends.
        /// </summary>
        private double _totalItems;
        private ICommand _cancelCommand;
        private ICommand _replaceCommand;
        private ICommand _skipCommand;
        /// <summary>
        /// Error messages collected during one import; they are shown and cleared once the import
        /// finishes or fails.
        /// </summary>
        private readonly List<string> _errors;

        public ImportViewModel(CustomPartsViewModel customParts)
        {
            Command = new RelayCommand(    (obj) =>
               {
                   OnImportAction();
               });
            CustomPartsView = customParts;
            _errors = new List<string>();
            Conflicts = new ObservableCollection<ImportConflict>();
            QueuedItems = new ObservableCollection<PartViewModel>();
            _importedItems = new ObservableCollection<Tuple<LabelPartInfo, LabelPartInfo>>();
            // Starts empty so DoImport has nothing to loop over before files are chosen.
            ImportFilePaths = new string[0];
            CancelCommand = new RelayCommand(            (then) =>
               {
                   OnCanceling();
               });

            SkipCommand = new RelayCommand(            (then) =>
               {
                   OnSkipNext();
               });

            ReplaceCommand = new RelayCommand(            (then) =>
               {
                   OnReplaceNext();
               });
        }

        protected CustomPartsViewModel CustomPartsView { get; set; }
        public ExistingPartViewModel ExistingPartView { get; set; }

        private void OnImportAction()
        {
            var fileExtensionFilter = $"{LocalizedResources.DataImport_ImportFromExcel_XmlFilesFilterText}|*.xml";
            var fileNames = MessageService.OpenFileDialog(fileExtensionFilter, true);
            // An empty selection leaves the previous import state untouched.
            if (!fileNames.Any())
            {
                return;
            }
            // Every piece of per-import state is reset here, because the same view model serves
            // every import run.
            IsComplete = false;
            // For example, three chosen files give TotalItems 3 until scanning ends.
            TotalItems = fileNames.Length;
            QueuedItems.Clear();
            _importedItems.Clear();
            IsAppliedToAllChanges = false;
            IsCanceling = false;
            Conflicts.Clear();
            RaisePropertyChanged("Progress");
            ImportFilePaths = fileNames;
            ProgressDialog = GetDialog<ImportProgressDialog>() ;
            ProgressDialog.DialogContent.Importer = this;
            ProgressDialog.DialogContent.Title = LocalizedResources.ImportProgress_Title;
            ProgressDialog.Title = LocalizedResources.ImportProgress_Title;
            // Removing the handler before adding it keeps at most one subscription, even if the
            // dialog content was used by an earlier import.
            ProgressDialog.DialogContent.Loaded -= OnDialogLoaded;
            ProgressDialog.DialogContent.Loaded += OnDialogLoaded;
            // ShowDialog is modal, so the import runs from the Loaded handler instead of after
            // this call.
            ProgressDialog.ShowDialog();
        }

        /// <summary>
        /// Set by the Cancel command and checked before each file and each part in DoImport.
        /// </summary>
        protected bool IsCanceling { get; set; }

        public string CurrentConflict
        {
            get { return _currentConflict; }
            set
            {
                if (value == _currentConflict)
                {
                    return;
                }
                _currentConflict = value;
                RaisePropertyChanged("CurrentConflict");
            }
        }

        public bool IsAppliedToAllChanges
        {
            get { return _isAppliedToAllChanges; }
            set
            {
                if (value == _isAppliedToAllChanges)
                {
                    return;
                }
                _isAppliedToAllChanges = value;
                RaisePropertyChanged("IsAppliedToAllChanges");
            }
        }

        public ObservableCollection<ImportConflict> Conflicts { get; private set; }

        public bool IsComplete
        {
            get { return _isComplete; }
            private set
            {
                if (value.Equals(_isComplete))
                {
                    return;
                }
                _isComplete = value;
                RaisePropertyChanged("IsComplete");
            }
        }

        protected ObservableCollection<PartViewModel> QueuedItems { get; private set; }

        public IEnumerable<Tuple<LabelPartInfo, LabelPartInfo>> ImportedItems
        {
            get { return _importedItems; }
        }

        public double TotalItems
        {
            get { return _totalItems; }
            private set
            {
                if (value.Equals(_totalItems))
                {
                    return;
                }
                _totalItems = value;
                RaisePropertyChanged("TotalItems");
            }
        }

        public bool HasConflicts
        {
            // True while any conflict is still waiting for a Replace or Skip decision.
            get { return Conflicts.Any(item => !item.IsResolved); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            private set
            {
                _cancelCommand = value;
                RaisePropertyChanged("CancelCommand");
            }
        }

        public ICommand ReplaceCommand
        {
            get { return _replaceCommand; }
            private set
            {
                if (Equals(value, _replaceCommand))
                {
                    return;
                }
                _replaceCommand = value;
                RaisePropertyChanged("ReplaceCommand");
            }
        }

        public ICommand SkipCommand
        {
            get { return _skipCommand; }
            private set
            {
                if (Equals(value, _skipCommand))
                {
                    return;
                }
                _skipCommand = value;
                RaisePropertyChanged("SkipCommand");
            }
        }

        public string[] Errors
        {
            // Returns a copy, so callers cannot change the internal list.
            get { return _errors.ToArray(); }
        }

        public double Progress
        {
            // Counts parts actually merged into the database, not parts scanned.
            get { return _importedItems.Count; }
        }

        protected IEnumerable<string> ImportFilePaths { get; private set; }

        public bool? DialogResult
        {
            // Reports false when no dialog has been created.
            get { return ProgressDialog != null ? ProgressDialog.DialogResult : false; }
        }

        public IModalDialog<ImportProgressDialog> ProgressDialog { get; set; }

        private async void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            var dispatcher = Dispatcher;
            // Background priority lets the dialog finish rendering before the import work runs on
            // the UI thread.
            await dispatcher.InvokeAsync(TryDoImport, DispatcherPriority.Background).Task;
        }

        private void TryDoImport()
        {
            try
            {
                DoImport();
            }
            catch (Exception)
            {
                // The message shown is the first recorded error, so an earlier file read error
                // takes precedence over this generic one.
                _errors.Add("Import failed");
                var error = Errors.FirstOrDefault();
                _errors.Clear();
                // Resets state before the dialog is closed and the message is shown.
                OnCanceled();
                if (ProgressDialog != null)
                {
                    ProgressDialog.Close();
                }
                MessageService.ShowMessage(this, error);
            }
        }

        private void DoImport()
        {
            foreach (var fileName in ImportFilePaths)
            {
                if (IsCanceling)
                {
                    OnCanceled();
                    return;
                }

                // Each file is opened as its own database, and its parts are read from that
                // instance.
                var db = new CustomPartsDatabase(fileName);
                try
                {
                    db.Load();
                }
                catch (Exception)
                {
                    // A file that cannot be read adds an error but does not stop the loop over the
                    // remaining files.
                    _errors.Add(string.Format("Could not read file '{0}'", fileName));
                }

                var items = db.Parts.ToArray();
                if (!items.Any())
                {
                    continue;
                }

                foreach (var importItem in items)
                {
                    if (IsCanceling)
                    {
                        OnCanceled();
                        return;
                    }
                    // Parts with related parts have their own name and each related part's name
                    // passed through UpdatePartNameByChangingFirstCharacter. The part's own name
                    // is passed through once for every related part.
                    if (importItem.RelatedParts.Count >= 1)
                    {
                        var newRelatedParts = new List<RelatedPart>();
                        foreach (var relatedPart in importItem.RelatedParts)
                        {
                            importItem.Name = RelatedPart.UpdatePartNameByChangingFirstCharacter(importItem.Name);
                            relatedPart.PartName = RelatedPart.UpdatePartNameByChangingFirstCharacter(relatedPart.PartName);
                            newRelatedParts.Add(relatedPart);
                        }

                        importItem.RelatedParts.Clear();
                        importItem.RelatedParts.AddRange(newRelatedParts);
                    }
                    else if (importItem.RelatedParts.Count == 0)
                    {
                        importItem.RelatedParts.AddRange(importItem.RelatedParts);
                    }

                    // Conflicts are detected against the custom parts view's items, before
                    // anything is written to the database.
                    var conflict = CheckIfConflictsWith(CustomPartsView.ItemsSource, importItem);
                    if (conflict == null)
                    {
                        QueuedItems.Add(new PartViewModel(importItem));
                    }
                    else
                    {
                        Conflicts.Add(conflict);
                    }
                    RaisePropertyChanged("Progress");
                }
            }
            // After scanning, TotalItems switches to the queued count. For example, three files
            // holding five new and two conflicting parts give 5.
            TotalItems = QueuedItems.Count;
            BWServiceLocator.Current.GetAnalyticsService().TrackEvent("Import parts event", string.Format(ImportPartEventValue, TotalItems), null);

            // Called once at the end of the scan. Later calls come from the Replace and Skip
            // commands.
            ContinueImportProgress();
        }

        private static ImportConflict CheckIfConflictsWith(IList<PartViewModel> baseItems, LabelPartInfo importingItem)
        {
            // Names are compared ignoring case, so "Bolt" conflicts with an existing "BOLT". Only
            // the first matching existing item is paired with the imported one.
            return (from existingItem in baseItems where string.Equals(existingItem.PartName, importingItem.Name, StringComparison.OrdinalIgnoreCase) select new ImportConflict(importingItem.Name) { OriginalItem = existingItem, NewItem = importingItem }).FirstOrDefault();
        }

        private void PromptNextConflict()
        {
            if (NextConflict != null)
            {
                // Shows the message of the first unresolved conflict and refreshes HasConflicts so
                // the view can show the choice.
                CurrentConflict = NextConflict.Message;
            }
            RaisePropertyChanged("HasConflicts");
        }

        private void OnCanceling()
        {
            // The flag stops DoImport at its next check. Closing the dialog ends the modal
            // ShowDialog.
            IsCanceling = true;
            if (ProgressDialog != null)
            {
                ProgressDialog.Close();
            }
        }

        private void OnReplaceNext()
        {
            // With IsAppliedToAllChanges set, every conflict in the list is marked for
            // replacement, including ones already resolved; otherwise only the first unresolved
            // one is marked.
            foreach (var conflict in IsAppliedToAllChanges ? Conflicts.ToArray() : new[] { NextConflict })
            {
                if (conflict != null)
                {
                    // The conflict stays in the list so ContinueImportProgress can apply the
                    // replacement later.
                    conflict.WillBeReplaced = true;
                    conflict.IsResolved = true;
                }
            }
            ContinueImportProgress();
        }

        public ImportConflict NextConflict
        {
            get { return Conflicts.FirstOrDefault(item => !item.IsResolved); }
        }

        private void OnSkipNext()
        {
            // Skipping removes conflicts from the list, so they are never applied. With
            // IsAppliedToAllChanges set, this removes every conflict, including ones already
            // marked for replacement.
            foreach (var conflict in IsAppliedToAllChanges ? Conflicts.ToArray() : new[] { NextConflict })
            {
                if (conflict == null)
                {
                    continue;
                }
                Conflicts.Remove(conflict);
            }
            ContinueImportProgress();
        }

        private void ContinueImportProgress()
        {
            // While any conflict is unresolved, the dialog stays open and the method waits for the
            // next Replace or Skip command to call it again.
            if (HasConflicts)
            {
                PromptNextConflict();
                return;
            }

            // Reached only once every conflict has been replaced or skipped.
            IsComplete = !IsCanceling;
            if (ProgressDialog == null)
            {
                return;
            }
            RaisePropertyChanged("HasConflicts");
            // Iterates over a copy because each queued item is removed from QueuedItems inside the
            // loop.
            foreach (var item in QueuedItems.ToArray())
            {
                CustomPartsDatabase.Parts.Add(item.Model);
                _importedItems.Add(new Tuple<LabelPartInfo, LabelPartInfo>(item.Model, item.Model));
                RaisePropertyChanged("Progress");
                QueuedItems.Remove(item);
            }
            foreach (var item in Conflicts)
            {
                if (item.NewItem != null && item.WillBeReplaced)
                {
                    _importedItems.Add(new Tuple<LabelPartInfo, LabelPartInfo>(item.OriginalItem.Model, item.NewItem));
                    // Removes the stored part that has the existing item's Id, adds the imported
                    // one, then points the existing view model at the new model.
                    CustomPartsDatabase.Parts.Remove(CustomPartsDatabase.GetLabelPartById(item.OriginalItem.Id));
                    CustomPartsDatabase.Parts.Add(item.NewItem);
                    item.OriginalItem.ReplaceModel(item.NewItem);
                }
            }

            // Only the first error is shown; the whole list is then cleared.
            var error = Errors.FirstOrDefault();
            if (error != null)
            {
                MessageService.ShowMessage(this, error);
                _errors.Clear();
            }

            // When no part was queued or replaced, the dialog closes and nothing is committed.
            if (!ImportedItems.ToArray().Any())
            {
                CloseProgressDialog();
                MessageService.ShowMessage(this, LocalizedResources.ImportProgress_NoItemsImported);
                return;
            }
            OnImportCompleted();
        }

        private void OnImportCompleted()
        {
            // The view models are refreshed and the existing-part view updated before Commit, and
            // the dialog is closed only after Commit returns.
            Refresh();
            ReplaceImportedItems();
            CustomPartsView.Commit();
            CloseProgressDialog();
            MessageService.ShowMessage(this, LocalizedResources.ImportProgress_CompletedText);
        }

        public void Refresh()
        {
            // Only custom parts are refreshed; CheckForAddedItems then lets the view pick up parts
            // added to the database.
            foreach (var item in CustomPartsView.ItemsSource.Where(item => item.IsCustomPart).ToArray())
            {
                item.Refresh();
            }
            CustomPartsView.CheckForAddedItems();
        }

        private void ReplaceImportedItems()
        {
            // The existing-part view is optional; without it, only the custom parts view is
            // updated.
            if (ExistingPartView == null)
            {
                return;
            }
            foreach (var updating in _importedItems)
            {
                // Matching uses the first model's Id, which for a replacement is the existing
                // part's model and for a new part is the new model itself.
                var item = ExistingPartView.ItemsSource.FirstOrDefault(it => it.Id == updating.Item1.Id);
                if (item == null)
                {
                    continue;
                }
                item.ReplaceModel(updating.Item2);
                item.Refresh();
            }
            ExistingPartView.CheckForAddedItems();
        }

        private void CloseProgressDialog()
        {
            // Set before closing, so DialogResult reports success to callers.
            ProgressDialog.DialogResult = true;
            ProgressDialog.Close();
        }

        private void OnCanceled()
        {
            IsComplete = false;
            // Drops all conflicts and all recorded imported items, so a cancelled run reports
            // nothing imported.
            Conflicts.Clear();
            _importedItems.Clear();
            CurrentConflict = string.Empty;
            if (ProgressDialog != null)
            {
                ProgressDialog.DialogResult = false;
            }
        }
    }
}
