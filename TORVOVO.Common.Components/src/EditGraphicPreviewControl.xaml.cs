/*
 * User control whose code-behind only builds the content declared in its markup when it is
 * constructed.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for EditGraphicPreviewControl.xaml
    /// </summary>
    public partial class EditGraphicPreviewControl : UserControl
    {
        public EditGraphicPreviewControl()
        {
            InitializeComponent();
        }
    }
}
