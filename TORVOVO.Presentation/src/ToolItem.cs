/*
 * Holds the image, tooltip, routed command, type and optional command binding for one tool shown
 * by a selector, plus its selection state. Only IsSelected raises PropertyChanged, and only when
 * its value actually changes. ToolType, Binding and ToolCommand can be reassigned, but bound views
 * are not notified. ToolImage and ToolTip are fixed by the constructor.
 */
namespace TORVOVO.Presentation
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;

    /// <summary>
    /// Contains the values for each Tool that the ToolSelector will display.
    /// </summary>
    public class ToolItem : INotifyPropertyChanged
    {
        #region PrivateField
        private string _toolImage;
        private RoutedCommand _toolCommand;
        private Type _toolType;
        private CommandBinding _commandBinding;
        private string _toolTip;
        private bool _isSelected = false;
        #endregion PrivateField

        /// <summary>
        /// binding is optional and stays null when omitted; none of the arguments is checked for
        /// null.
        /// </summary>
        public ToolItem(string toolImage, RoutedCommand toolCommand, Type toolType, string toolTip, CommandBinding binding = null)
        {
            _toolImage = toolImage;
            _toolCommand = toolCommand;
            _toolType = toolType;
            _toolTip = toolTip;
            _commandBinding = binding;
        }

        #region Properties
        public Type ToolType
        {
            get
            {
                return this._toolType;
            }
            set
            {
                this._toolType = value;
            }
        }

        public string ToolTip
        {
            get
            {
                return this._toolTip;
            }
        }

        public CommandBinding Binding
        {
            get
            {
                return this._commandBinding;
            }
            set
            {
                this._commandBinding = value;
            }
        }

        public string ToolImage
        {
            get
            {
                return this._toolImage;
            }
        }

        public RoutedCommand ToolCommand
        {
            get
            {
                return this._toolCommand;
            }
            set
            {
                this._toolCommand = value;
            }
        }

        /// <summary>
        /// True if the button is currently selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Assigning the value it already has raises no notification.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged();
                }
            }
        }
        #endregion Properties

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the IsSelected setter raises
        /// the event for "IsSelected".
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string caller = "")
        {
            // With no subscribers the event is null and nothing is raised.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(caller));
            }
        }
    }
}
