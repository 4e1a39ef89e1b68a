/*
 * Code-behind for the mapping-editor page shown in a modal dialog. Its DataContext is an
 * EditMappingsViewModel, either built here from a channel configuration or passed in. When the
 * hosting dialog is assigned, the dialog title is set from the view model's channel name, so the
 * view model must be set before Dialog. Results forwards the view model's outcome for the caller
 * to read.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TORVOVO.DataPipeline.App.Channels;
using TORVOVO.DataPipeline.App.Controls;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Properties;
using TORVOVO.Presentation;

namespace TORVOVO.DataPipeline.App.DataMapping
{
    public partial class EditMappingsView : Page, IModalDialogContent, IView
    {
        /// <summary>
        /// Held to answer the Dialog getter; setting it also sets the title.
        /// </summary>
        private IModalDialog _dialog;

        public EditMappingsView() 
        {
            InitializeComponent();
            // Instead of trying to make this dialog fit the window exactly, we don't need to - 
            // Extra space around the edges is an OK look.
            Height = SystemParameters.MaximizedPrimaryScreenHeight * 0.9;
        }

        /// <summary>
        /// Builds a view model that allows per-row template override, is not an IP-address route,
        /// allows every template override and selects the first added template by default. No
        /// sample file is read.
        /// </summary>
        public EditMappingsView(ChannelConfigExDto config) : this()
        {
            ViewModel = new EditMappingsViewModel(config, true, null, false, TemplateOverrideMode.All, DefaultTemplateSelectionMode.FirstAdded);
        }

        /// <summary>
        /// Uses the same settings, but the view model reads this sample file once its preview
        /// editor has loaded. A null or empty path reads nothing.
        /// </summary>
        public EditMappingsView(ChannelConfigExDto config, string sampleFileFullPath) : this()
        {
            ViewModel = new EditMappingsViewModel(config, true, sampleFileFullPath, false, TemplateOverrideMode.All, DefaultTemplateSelectionMode.FirstAdded);
        }

        public EditMappingsView(EditMappingsViewModel vm) : this()
        {
            ViewModel = vm;
        }

        /// <summary>
        /// The view model is the DataContext itself, so the getter returns null when the context
        /// holds anything else.
        /// </summary>
        public EditMappingsViewModel ViewModel
        {
            get { return DataContext as EditMappingsViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Null when no view model is set.
        /// </summary>
        public EditMappingsResult Results
        {
            get
            {
                if (ViewModel == null)
                {
                    return null;
                }

                return ViewModel.Results;
            }
        }

        public IModalDialog Dialog
        {
            get { return _dialog; }
            set
            {
                _dialog = value;
                SetDialogTitle(_dialog);
            }
        }

        /// <summary>
        /// Does nothing without a dialog, a view model or a config. Changing ViewModel later does
        /// not update the title.
        /// </summary>
        private void SetDialogTitle(IModalDialog dialog)
        {
            if (dialog == null)
            {
                return;
            }

            var vm = ViewModel;

            if ( vm == null || vm.Config == null)
            {
                return;
            }

            dialog.Title = string.Format(Properties.Resources.EditMappingsDialogTitleText + " - {0}", vm.Config.ChannelConfig.ChannelName);
        }

        /// <summary>
        /// Clicking the grid gives it keyboard focus and makes zoomSlider the focused element of
        /// the grid's focus scope.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var editorGrid = sender as Grid;
            if (editorGrid != null)
            {
                editorGrid.Focus();
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(editorGrid), zoomSlider);
            }
        }
    }
}
