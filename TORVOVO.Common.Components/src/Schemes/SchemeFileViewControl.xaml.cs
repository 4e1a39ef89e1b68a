/*
 * Code-behind for a user control that loads its XAML in the constructor and adds no behavior of
 * its own.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Schemes
{
    /// <summary>
    /// Interaction logic for SchemeFileViewControl.xaml
    /// </summary>
    public partial class SchemeFileViewControl : UserControl
    {             
        
        public SchemeFileViewControl()
        {
            InitializeComponent();
        }
    }
}
