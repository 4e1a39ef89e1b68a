/*
 * Serves the mappings dialog by exposing the field map of the assigned channel configuration and a
 * command that closes the dialog hosting a view. Setting Config also raises a change for
 * FieldBindings, so bindings on the map refresh.
 */
using System;
using System.Collections.Generic;
using TORVOVO.DataPipeline.App.Channels;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Mvvm.Prism5;
using TORVOVO.Presentation;

namespace TORVOVO.DataPipeline.App.DataMapping
{
    public class MappingsViewModel : ViewModel
    {
        private ChannelConfigExDto _config;
        private readonly Lazy<DelegateCommand<IModalDialogContent>> _closeCommand;

        public MappingsViewModel()
        {
            _closeCommand = new Lazy<DelegateCommand<IModalDialogContent>>(() => new DelegateCommand<IModalDialogContent>(Close));
        }

        /// <summary>
        /// Created on first use; the command's parameter is the view whose Dialog is closed.
        /// </summary>
        public DelegateCommand<IModalDialogContent> CloseCommand => _closeCommand.Value;

        public IEnumerable<SolriVia.DataMapping.Binding> FieldBindings
        {
            get
            {
                // Null until a configuration is assigned.
                if (Config == null)
                {
                    return null;
                }

                return Config.ChannelConfig.FieldMap;
            }
        }

        public ChannelConfigExDto Config
        {
            get { return _config; }
            set
            {
                if (SetProperty(ref _config, value))
                {
                    OnPropertyChanged(() => FieldBindings);
                }
            }
        }

        private static void Close(IModalDialogContent view)
        {
            // With no view, or a view without a dialog, the command does nothing.
            if (view == null || view.Dialog == null)
            {
                return;
            }

            view.Dialog.Close();
        }
    }
}
