/*
 * Code-behind for one job tab. It creates its JobViewModel, binds menu and job commands to that
 * view model's handlers, and sets IsModified whenever the view model invokes MakeJobDirtyAction. A
 * static monitoring-engine event updates the view model's print-completion flag while the tab is
 * open. TryClose decides whether to prompt from three facts: IsModified, whether the job file
 * exists and whether any label part group is unprinted. It then calls Dispose, which unhooks the
 * static event and disposes the view model. The remaining handlers forward UI events such as lost
 * focus, resizing and radio button checks to commands or view-model members.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ME.MonitoringEngineShared.Commands;
using TORVOVO.BatchPrint.App.Properties;
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Core;
using TORVOVO.Presentation;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Interaction logic for JobView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class JobView : IWorkspaceContent, IDisposable
    {
        /// <summary>
        /// The job view model
        /// </summary>
        public JobViewModel ViewModel
        {
            // The cast gives null until a view model is assigned and throws InvalidCastException
            // if DataContext holds any other type.
            get => (JobViewModel)DataContext;
            set
            {
                // DataContext is typed object, so this is a reference comparison; assigning the
                // same instance again changes nothing.
                if (DataContext == value)
                {
                    return;
                }

                DataContext = value;
            }
        }
        /// <summary>
        /// Fires when the Name property value has changed
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<string>> NameChanged;

        /// <summary>
        /// Fires when the view has completed closing
        /// </summary>
        public event EventHandler Closed;
        
        private string _name;
        /// <summary>
        /// Kept in a field so the selection can still be read after the dialog has closed.
        /// </summary>
        private AddFilesView _addViewFiles;

        /// <summary>
        /// Identifies the <see cref="IsModified"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsModifiedProperty =
                   DependencyProperty.Register(nameof(IsModified), typeof(bool), typeof(JobView),
                       new PropertyMetadata(true));

        /// <summary>
        /// Job has unsaved data
        /// </summary>
        public bool IsModified
        {
            get => (bool)GetValue(IsModifiedProperty);
            set => SetValue(IsModifiedProperty, value);
        }

        /// <summary>
        /// Name of the tab displayed in the UI
        /// </summary>
        public virtual string Name
        {
            get => _name;
            set
            {
                _name = value;
                NameChanged?.Invoke(this, new ValueChangedEventArgs<string>(_name, _name));
            }
        }

        /// <summary>
        /// Allow brute close without closes abilities checking
        /// </summary>
        public bool IsBruteClose
        {
            get; 
            set; 
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public JobView()
        {
            InitializeComponent();

            // This must run before the bindings below, because each binding reads a handler from
            // ViewModel and would throw on a null view model.
            ViewModel = new JobViewModel();
            
            // if we are in a restored tab, start out with IsModified = false
            IsModified = false;
            // The view model calls this whenever the job changes; setting the dependency property
            // updates bindings and makes TryClose prompt.
            ViewModel.MakeJobDirtyAction = () =>
            {
                IsModified = true;
            };

            // Main window command bindings.
            CommandBindings.Add(new CommandBinding(MenuCommands.Print, ViewModel.OnPrint, ViewModel.IsCanPrint));
            CommandBindings.Add(new CommandBinding(JobCommands.PrintAll, ViewModel.PrintAll, ViewModel.IsCanPrintAll));
            // The gesture goes on the shared Print command itself, not on this view's input
            // bindings.
            MenuCommands.Print.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Control));
         
            CommandBindings.Add(new CommandBinding(MenuCommands.Preview, ViewModel.Preview, ViewModel.IsCanPreview));
            // This binding and several below have no CanExecute handler, so their availability is
            // not decided by the view model.
            CommandBindings.Add(new CommandBinding(MenuCommands.ShowOpenControl, OpenAddFilesDialog));
            CommandBindings.Add(new CommandBinding(JobCommands.RemoveFilesGroup, ViewModel.RemoveFilesGroup, ViewModel.IsCanRemoveFilesGroup));
            CommandBindings.Add(new CommandBinding(JobCommands.RefreshSupplyInfo, ViewModel.OnRefreshSupplyInfo, ViewModel.IsCanRefreshSupplyInfo));
            CommandBindings.Add(new CommandBinding(JobCommands.EnableSupplySaver, ViewModel.OnEnableSupplySaver));
            CommandBindings.Add(new CommandBinding(JobCommands.DisableSupplySaver, ViewModel.OnDisableSupplySaver));
            CommandBindings.Add(new CommandBinding(JobCommands.RemoveFileFromGroup, ViewModel.RemoveFileFromGroup, ViewModel.IsCanRemoveFileFromGroup));
            CommandBindings.Add(new CommandBinding(JobCommands.PrintQuantityChanged, ViewModel.PrintQuantityChanged));
            CommandBindings.Add(new CommandBinding(JobCommands.PrintQuantityForAllChanged, ViewModel.PrintQuantityForAllChanged));
           
            // This subscribes to a static event; Dispose unsubscribes so the handler does not
            // keep this view alive after it closes.
            MonitoringEngineServiceEvents.MonitoringEngineServiceDeviceRecordsAvailableEvent += OnMonitoringEngineServiceDeviceRecordsAvailable;
        }

        /// <summary>
        /// Only records whose ID equals "001F" are used, and each match overwrites the flag, so the
        /// last matching record in the collection wins.
        /// </summary>
        private void OnMonitoringEngineServiceDeviceRecordsAvailable(CollectedDeviceRecords collectedDeviceRecords)
        {
            foreach (var d in collectedDeviceRecords.DeviceRecords)
            {
                if (d.ID == "001F")
                {
                    ViewModel.IsPiclLitePrintJobComplete = Convert.ToBoolean(d.Value);
                }
            }

        }

        /// <summary>
        /// Tests whether the view may close.
        /// </summary>
        /// <returns>true if the view can close, false otherwise.</returns>
        public bool CanClose()
        {
            // Always true, so a close is stopped only by the prompts in TryClose.
            return true;
        }

        /// <summary>
        /// Cleans up the view before closing.
        /// </summary>
        public bool TryClose()
        {
            // A brute close skips every prompt and goes straight to Dispose.
            if (IsBruteClose == false)// no needs to check if IsBruteClose == true
            {
                // This reduces to: some label part is unprinted, and the job is either modified or
                // has no file on disk. For example, an unsaved new job with one unprinted file
                // takes this branch, while a saved, unmodified job with unprinted files falls to
                // the Yes/No prompt further down.
                if ((IsModified && (File.Exists(ViewModel.Model.JobMetadata.FilePath)) &&
                    ViewModel.Model.Groups.Any(x => x.LabelPartGroups.Any(y => !y.IsPrinted))) ||
                    (!File.Exists(ViewModel.Model.JobMetadata.FilePath) &&
                    ViewModel.Model.Groups.Any(x => x.LabelPartGroups.Any(y => !y.IsPrinted))))
                {
                    // User want to close an unsaved/modified job. Prompt.
                    CloseJobUserControl content = new CloseJobUserControl();
                    // The dialog is modal, so content.Result is read only after the user has
                    // dismissed it.
                    ModalDialogHelper.CreateDialog(BatchPrintApp.Current.ApplicationInfo.Title, content, true).ShowDialog();

                    switch (content.Result)
                    {
                        // A dialog closed without a choice leaves Result null, which is handled
                        // the same as Cancel and keeps the tab open.
                        case null:
                        case CloseJobDialogResult.Cancel:
                            return false;
                        case CloseJobDialogResult.Save:
                            MenuCommands.Save.Execute(null, this);
                            // The close is abandoned if IsModified is still true after the save
                            // command has run.
                            if (IsModified)
                            {
                                return false;
                            }
                            break;
                        case CloseJobDialogResult.NoSave:
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // Check for Saved but Modified, prompt.
                    if (IsModified && File.Exists(ViewModel.Model.JobMetadata.FilePath))
                    {
                        // Reached only for a saved, modified job whose label parts are all
                        // printed.
                        if (!ViewModel.Model.Groups.Any(x => x.LabelPartGroups.Any(y => !y.IsPrinted)))
                        {
                            // Yes saves, No closes without saving, and Cancel keeps the tab open.
                            // The job's file name is inserted into the prompt text.
                            var response = BWServiceLocator.Current.GetInstance<MessageService>().Show(null, string.Format(Properties.Resources.JobView_CloseJobText2, ViewModel.Model.JobMetadata.FileName), MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                            if (response == MessageBoxResult.Yes)
                            {
                                // Indicates User wants to Save
                                MenuCommands.Save.Execute(null, this);
                                if (IsModified)
                                {
                                    return false;
                                }
                            }
                            // Yes saves and No discards; both continue closing once done, and Cancel
                            // keeps the tab open.
                            if (response == MessageBoxResult.Cancel)
                            {
                                // Indicates User wants to Cancel out of this close
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // Here the job is either unmodified or has no file on disk; a missing file
                        // means every label part is printed, so the tab closes without a prompt.
                        if (File.Exists(ViewModel.Model.JobMetadata.FilePath))
                        {
                            // A saved, unmodified job that still has unprinted label parts gets a
                            // Yes/No warning, and No keeps the tab open.
                            if (ViewModel.Model.Groups.Any(x => x.LabelPartGroups.Any(y => !y.IsPrinted)))
                            {
                                var response = BWServiceLocator.Current.GetInstance<MessageService>().Show(null, Properties.Resources.JobView_CloseJobText, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                                if (response == MessageBoxResult.No)
                                {
                                    return false;
                                }
                            }
                        }                        
                    }
                }
            }

            // Every path that does not return false disposes the view before reporting that it can
            // close.
            Dispose();

            return CanClose();
        }

        public void ForceClose()
        {
            // Closes without any prompt, so unsaved changes and unprinted labels are not checked.
            Dispose();
        }

        ///<inheritDoc />
        public void OnActivated()
        {
            Refresh();
        }

        ///<inheritDoc />
        public void OnDeactivated()
        {
        }

        /// <summary>
        /// Forces the view to redraw.
        /// </summary>
        public void Refresh()
        {
            Focus();
            // Makes WPF query CanExecute again, so command buttons reflect this tab's state as
            // soon as it becomes active.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Releases all resources used by the view.
        /// </summary>
        public void Dispose()
        {
            // Removing a handler that is not subscribed does nothing, so this line does not throw
            // if Dispose runs again.
            MonitoringEngineServiceEvents.MonitoringEngineServiceDeviceRecordsAvailableEvent -= OnMonitoringEngineServiceDeviceRecordsAvailable;
            ViewModel.Dispose();
        }

        /// <summary>
        /// Opens the <see cref="AddFilesView"/> model Add Files dialog.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenAddFilesDialog(object sender, ExecutedRoutedEventArgs e)
        {
            // A new dialog view is created on each call, so no earlier selection carries over.
            _addViewFiles = new AddFilesView();

            IModalDialog dialog = ModalDialogHelper.CreateDialog(Properties.Resources.AddFilesDialog_Header, _addViewFiles, true);

            bool? result;
            // The printer name cache exists only while the dialog is open and is disposed before
            // any files are added.
            using (var printerUtilCache = new PrinterNameMappingUtilityCache())
            {
                result = dialog.ShowDialog();
            }

            // Only an explicit true adds files; a false or null result leaves the job unchanged.
            if (result.HasValue && result.Value)
            {
                // The wait state covers adding the files and checking their graphics, and the
                // using block ends it even if either call throws.
                using (WaitStateManager.StartWaitState())
                {
                    ViewModel.AddFilesToJob(_addViewFiles.ViewModel.Model.SelectedItems.Select(i => i.LabelDesignFile), true);
                    ViewModel.CheckFilesForProblemGraphics(_addViewFiles.ViewModel.Model.SelectedItems);
                }
            }
        }

        /// <summary>
        /// Update Width field
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupsViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The list first takes its own rendered width and is then set 15 units narrower than
            // the viewer; a viewer 400 wide gives a list 385 wide, and a viewer 15 wide or
            // narrower leaves the first value.
            GroupList.Width = GroupList.ActualWidth;
            if (GroupsViewer.ActualWidth - 15 > 0)
            {
                GroupList.Width = GroupsViewer.ActualWidth - 15;
            }
        }

        private void JobViewVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // File existence is checked each time the tab is shown, not when it is hidden.
            if (IsVisible)
            {
                ViewModel.CheckAllFilesExistence();
            }
        }

        /// <summary>A file's copies, once typed, become its label copies.</summary>
        private void QuantityLostFocus(object sender, RoutedEventArgs e)
        {
            // The row's DataContext becomes the command parameter, routed from this view to the
            // PrintQuantityChanged binding.
            JobCommands.PrintQuantityChanged.Execute(((FrameworkElement)sender).DataContext, this);
        }

        private void AllQuantityLostFocus(object sender, RoutedEventArgs e)
        {
            // No parameter is passed; the handler works on the job as a whole.
            JobCommands.PrintQuantityForAllChanged.Execute(null, this);
        }

        /// <summary>Opens the advanced settings of the row's file; the button's Tag is the file's label part group.</summary>
        private void FileSettingsClick(object sender, RoutedEventArgs e)
        {
            // The cast throws if the handler is attached to anything other than a Button.
            var button = (Button)sender;
            ((LabelPartGroup)button.Tag).OnChangeFileSettings((JobFileItem)button.DataContext);
        }

        private void RadioButtonOnChecked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;

            // Guards against a sender that is not a RadioButton and against a view model, model or
            // group list that is not yet set.
            if (radioButton == null || ViewModel?.Model?.Groups == null)
                return;

            // The choice is read from the control's Name; radio buttons with any other name are
            // ignored.
            if (radioButton.Name == "IndividuallySet")
            {
                ViewModel.IsAllPrintQuantityEnabled = false;
                ViewModel.IsAllPrintQuantityChecked = false;

                // The chosen mode is stored in the job metadata under the key "PrintCopyType".
                ViewModel.Model.JobMetadata.AditionalFields["PrintCopyType"] = "IndividuallySet";

                foreach (var jobGroup in ViewModel.Model.Groups)
                {
                    foreach (var labelPartGroup in jobGroup.LabelPartGroups)
                    {
                        // Each label part group gets its own quantity input enabled for per-file
                        // counts.
                        labelPartGroup.IsPrintQuantityEnabled = true;
                    }
                }
            }
            else if (radioButton.Name == "SetAll")
            {
                ViewModel.IsAllPrintQuantityEnabled = true;
                ViewModel.IsAllPrintQuantityChecked = true;

                ViewModel.Model.JobMetadata.AditionalFields["PrintCopyType"] = "SetAll";

                // With a null target, WPF routes the command from the element that has keyboard
                // focus, unlike AllQuantityLostFocus, which routes it from this view.
                JobCommands.PrintQuantityForAllChanged.Execute(null, null);
            }
        }
    }
}
