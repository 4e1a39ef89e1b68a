// Written for the build: the view that AboutControl shows for its terms and conditions button.
using TORVOVO.Core;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for TermsAndConditionsControl.xaml
    /// </summary>
    public partial class TermsAndConditionsControl : HostableControl
    {
        public TermsAndConditionsControl()
        {
            InitializeComponent();
        }
    }
}
