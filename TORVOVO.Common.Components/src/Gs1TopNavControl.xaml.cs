/*
 * Code-behind for a VELMENIXUserControl; the constructor only loads its XAML, and all of its
 * content is defined there.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for Gs1TopNavControl.xaml
    /// </summary>
    public partial class Gs1TopNavControl : VELMENIXUserControl
    {
        #region Constructor

        public Gs1TopNavControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
