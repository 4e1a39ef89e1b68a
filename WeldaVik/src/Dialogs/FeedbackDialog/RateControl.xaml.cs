/*
 * Code-behind for a UserControl that only runs InitializeComponent to build itself from its XAML
 * and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

using TORVOVO.Common;
using TORVOVO.Core;
using TORVOVO.Presentation;
using PrintEngine.UI.Common;

using TORVOVO.Shell.Properties;

namespace TORVOVO.Shell.Dialogs.FeedbackDialog
{
    /// <summary>
    /// Interaction logic for RateControl.xaml
    /// </summary>
    public partial class RateControl : UserControl
    {
        public RateControl()
        {
            InitializeComponent();
        }
    }
}
