/*
 * Code-behind for a XAML user control that holds no logic of its own beyond loading its markup.
 */
using TORVOVO.Common.Components.Properties;
using TORVOVO.Presentation;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    public partial class DirectContinuousSpotAndMonoColorUserControl : UserControl
    {
        public DirectContinuousSpotAndMonoColorUserControl()
        {
            InitializeComponent();
        }
    }
}
