// Written for the build: the "blank part" choice of the create page; its command starts a new part.
using System.Windows.Input;

namespace TORVOVO.ManageParts.App.ViewModels
{
    public class BlankPartViewModel : SelectableCommandViewModel
    {
        public BlankPartViewModel()
            : base(Resources.LocalizedResources.CreatePart_Blank, "btnCreateBlankPart")
        {
        }

        public ICommand CreateCommand { get; set; }
    }
}
