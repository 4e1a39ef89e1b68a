/*
 * A user control that pairs an info icon with a hosted popup, filling in a default popup and title
 * when none has been supplied. The constructor loads the layout first and only then checks the two
 * dependency properties. As a result, any values the layout itself sets are kept. Values that a
 * consumer sets on the element are applied after construction and replace these defaults.
 */
using TORVOVO.Core;

namespace TORVOVO.Common.Components
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents an info icon with hosted info popup
    /// </summary>
    public partial class InfoIconForPrinterList : UserControl
    {
        public static readonly DependencyProperty InfoControlProperty = DependencyProperty.Register(
            "InfoControl",
            typeof(HostableControl),
            typeof(InfoIconForPrinterList));

        public static readonly DependencyProperty  InfoControlTitleProperty = DependencyProperty.Register(
            "InfoControlTitle",
            typeof(string),
            typeof(InfoIconForPrinterList));

        public InfoIconForPrinterList()
        {
            this.InitializeComponent();

            if (InfoControl == null)
            {
                this.InfoControl = new InfoPopupForPrinterList();
            }

            if (string.IsNullOrEmpty(InfoControlTitle))
            {
                this.InfoControlTitle = Properties.Resources.InfoPopUpForPrinterList_Additional_information_Title;
            }
        }

        public HostableControl InfoControl
        {
            get => (HostableControl)this.GetValue(InfoControlProperty);
            set => this.SetValue(InfoControlProperty, value);
        }

        public string InfoControlTitle
        {
            get => (string)this.GetValue(InfoControlTitleProperty);
            set => this.SetValue(InfoControlTitleProperty, value);
        }
    }
}
