/*
 * Code-behind for a VELMENIXUserControl that only loads its XAML; everything else comes from the
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for Gs1CombineFieldsHeadersControl.xaml
    /// </summary>
    public partial class Gs1CombineFieldsHeadersControl : VELMENIXUserControl
    {
        #region Constructor

        public Gs1CombineFieldsHeadersControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
