/*
 * Code-behind for a WPF user control; InitializeComponent loads its markup.
 */
using System.Windows.Controls;

namespace TORVOVO.Shell.NotificationCenter
{

    public partial class EmailAddressInputBox : UserControl
    {
        public EmailAddressInputBox()
        {
            InitializeComponent();
        }
    }

}
