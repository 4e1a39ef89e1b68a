/*
 * Code-behind for the mappings dialog. Its DataContext is a MappingsViewModel, either built from a
 * channel configuration or passed in. Assigning the hosting dialog sets its title to the mappings
 * title text followed by " - " and the channel name.
 */
using System.Windows.Controls;
using TORVOVO.DataPipeline.App.Channels;
using TORVOVO.DataPipeline.App.Properties;
using TORVOVO.Presentation;

namespace TORVOVO.DataPipeline.App.DataMapping
{
    public partial class MappingsView : UserControl, IModalDialogContent, IView
    {
        private IModalDialog _dialog;

        public MappingsView()
        {
            InitializeComponent();
        }

        public MappingsView(ChannelConfigExDto config) : this()
        {
            ViewModel = new MappingsViewModel { Config = config };
        }

        public MappingsView(MappingsViewModel vm) : this()
        {
            ViewModel = vm;
        }

        public MappingsViewModel ViewModel
        {
            get { return DataContext as MappingsViewModel; }
            set { DataContext = value; }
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
        /// The title is set only when the dialog, view model and config are all present, and only
        /// at the moment Dialog is assigned.
        /// </summary>
        private void SetDialogTitle(IModalDialog dialog)
        {
            if (dialog == null)
            {
                return;
            }

            var vm = ViewModel;

            if (vm == null || vm.Config == null)
            {
                return;
            }

            dialog.Title = string.Format(Properties.Resources.MappingsDialogTitleText + " - {0}", vm.Config.ChannelConfig.ChannelName);
        }
    }
}
