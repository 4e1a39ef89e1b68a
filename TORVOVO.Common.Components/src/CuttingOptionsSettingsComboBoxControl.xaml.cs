/*
 * Code-behind for a user control whose content and behavior are defined entirely in XAML; it only
 * loads the component.
 */
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    public partial class CuttingOptionsSettingsComboBoxControl : UserControl
    {
        #region Public Constructors

        public CuttingOptionsSettingsComboBoxControl()
        {
            InitializeComponent();
        }
        #endregion Public Constructors
    }
}
