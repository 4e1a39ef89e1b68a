/*
 * Plain data item for the copies combo box: image, title, description and collate flag.
 */
using System.Windows.Media;

namespace TORVOVO.Common.Components
{
    public class PrintCopiesComboBoxItem
    {
        public ImageSource image { get; set; }

        public string title { get; set; }

        public string description { get; set; }

        public bool collate { get; set; }
    }
}
