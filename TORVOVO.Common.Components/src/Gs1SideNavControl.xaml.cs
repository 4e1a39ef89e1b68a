/*
 * Code-behind for a VELMENIXUserControl; the constructor only loads its XAML, and all of its
 * content is defined there.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for Gs1SideNavControl.xaml
    /// </summary>
    public partial class Gs1SideNavControl : VELMENIXUserControl
    {
        #region Constructor

        public Gs1SideNavControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
