/*
 * Code-behind for a user control with a reset command that clears its mirror and rotate check
 * boxes; everything else comes from its XAML.
 */
using System.Windows.Controls;
using TORVOVO.Common.Components.Commands;

namespace TORVOVO.Common.Components
{
    public partial class AlternatePageLayoutSettingControl : UserControl
    {
        #region Public Fields

        public RelayCommand ResetCommand { get; set; }

        #endregion Public Fields

        #region Public Constructors

        public AlternatePageLayoutSettingControl()
        {
            // The command is assigned before InitializeComponent so bindings created while the
            // XAML loads find it already set; the property raises no change notification of its
            // own.
            ResetCommand = new RelayCommand(ResetCommandExecute);
            InitializeComponent();
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// The command parameter is ignored; both boxes are always set to unchecked, not restored
        /// to any earlier value.
        /// </summary>
        private void ResetCommandExecute(object parameter)
        {
            MirrorCheckBox.IsChecked = false;
            RotateCheckBox.IsChecked = false;
        }

        #endregion Private Methods
    }
}
