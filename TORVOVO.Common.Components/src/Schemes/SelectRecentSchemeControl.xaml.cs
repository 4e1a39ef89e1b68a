/*
 * Code-behind for a user control that only loads its XAML in the constructor and has no logic of
 * its own.
 */
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Schemes
{
    /// <summary>
    /// Interaction logic for SelectRecentSchemeControl.xaml
    /// </summary>
    public partial class SelectRecentSchemeControl : UserControl
    {
        public SelectRecentSchemeControl()
        {
            this.InitializeComponent();
        }
    }
}
