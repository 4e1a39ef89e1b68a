using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVOVO.Presentation
{
    /// <summary>
    /// Only IsActive raises PropertyChanged. The other properties change without notifying
    /// bindings.
    /// </summary>
    public class AppModel : Prism.Mvvm.BindableBase
    {
        bool _isActive;

        public string Id { get; set; }

        public string Name { get; set; }

        public byte[] Icon { get; set; }

        public string Tooltip { get; set; }

        public string Description { get; set; }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Setting the same value raises nothing.
                if (!_isActive.Equals(value))
                {
                    _isActive = value;
                    RaisePropertyChanged("IsActive");
                }
            }
        }

        public bool Installed { get; set; }
    }

    /// <summary>
    /// Follow steps 1a or 1b and then 2 to use this custom control in a XAML file.
    ///
    /// Step 1a) Using this custom control in a XAML file that exists in the current project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:TORVOVO.Presentation"
    ///
    ///
    /// Step 1b) Using this custom control in a XAML file that exists in a different project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:TORVOVO.Presentation;assembly=TORVOVO.Presentation"
    ///
    /// You will also need to add a project reference from the project where the XAML file lives
    /// to this project and Rebuild to avoid compilation errors:
    ///
    ///     Right click on the target project in the Solution Explorer and
    ///     "Add Reference"->"Projects"->[Select this project]
    ///
    ///
    /// Step 2)
    /// Go ahead and use your control in the XAML file.
    ///
    ///     <MyNamespace:ExtensionsBar />
    ///
    /// </summary>
    public class ExtensionsBar : ListBox
    {
        /// <summary>
        /// A RoutedCommand carries no logic and does nothing until a CommandBinding up the tree
        /// handles it.
        /// </summary>
        public static readonly RoutedCommand NavigateTo = new RoutedCommand();

        static ExtensionsBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtensionsBar), new FrameworkPropertyMetadata(typeof(ExtensionsBar)));
        }
    }

    /// <summary>
    /// Wraps an AppModel and passes reads straight through. Only ItemState raises change
    /// notifications here.
    /// </summary>
    public class ExtraItem : Prism.Mvvm.BindableBase
    {
        public enum ExtraItemState { Installed, Installing, Uninstalled };

        private readonly AppModel _plugin;
        private ExtraItemState _itemState;

        public ExtraItem(AppModel plugin)
        {
            // Starts as Installed or Uninstalled. Installing is reached only through the setter.
            _itemState = plugin.Installed ? ExtraItemState.Installed : ExtraItemState.Uninstalled;

            _plugin = plugin;
            RequestInstallCommand = new Prism.Commands.DelegateCommand(RequestInstallCommandExecute);
        }

        public ExtraItemState ItemState
        {
            get { return _itemState; }
            set
            {
                if (value != _itemState)
                {
                    // Installing and Uninstalled both write Installed = false to the model, with
                    // no model notification.
                    _plugin.Installed = value == ExtraItemState.Installed;

                    _itemState = value;
                    RaisePropertyChanged("ItemState");
                }
            }
        }

        public string Id
        {
            get { return _plugin.Id; }
        }

        public string Name
        {
            get { return _plugin.Name; }
        }

        public string Tooltip
        {
            get { return _plugin.Tooltip; }
        }

        public byte[] Icon
        {
            get { return _plugin.Icon; }
        }

        /// <summary>
        /// Not re-raised when the model's IsActive changes.
        /// </summary>
        public bool IsActive
        {
            get { return _plugin.IsActive; }
        }

        public ICommand RequestInstallCommand { get; private set; }

        /// <summary>
        /// Opens a fixed web address through the shell and does not change ItemState.
        /// </summary>
        private void RequestInstallCommandExecute()
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/");
        }
    }
}
