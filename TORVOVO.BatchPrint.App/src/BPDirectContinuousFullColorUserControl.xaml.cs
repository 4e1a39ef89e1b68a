/*
 * Page that BPAdvancedSettingsUserControl shows for DirectContinuousFullColor; its code only loads
 * the XAML, which takes the inherited view model as DataContext.
 */
using System.Windows.Controls;
using TORVOVO.Common;
using TORVOVO.Common.Components;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Interaction logic for BPDirectContinuousFullColorUserControl.xaml
    /// </summary>
    public partial class BPDirectContinuousFullColorUserControl : UserControl
    {
        public BPDirectContinuousFullColorUserControl()
        {
            InitializeComponent();
        }
    }
}
