/*
 * Code-behind for a color quality picker that fills its choice list from resource strings and
 * selects the first choice.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for ColorQualitySettingControl.xaml
    /// </summary>
    public partial class ColorQualitySettingControl : UserControl
    {
        public ObservableCollection<string> ColorQualityList { get; set; }

        public ColorQualitySettingControl()
        {
            // The list is built before InitializeComponent and the combo box is set after it,
            // because colorsCB exists only once the XAML has loaded.
            ColorQualityList = new ObservableCollection<string>()
            {
                Properties.Resources.ColorQuality_Standart,
                Properties.Resources.ColorQuality_Highest,
            };

            InitializeComponent();

            this.colorsCB.SelectedIndex = 0;
            this.colorsCB.SelectedItem = ColorQualityList[0];
        }
    }
}
