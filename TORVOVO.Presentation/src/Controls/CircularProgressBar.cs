// Written for the build: the busy indicator that pages show while they load (the categories list
// of the open page): a running progress bar of a fixed small size.
using System.Windows.Controls;

namespace TORVOVO.Presentation.Controls
{
    public class CircularProgressBar : ProgressBar
    {
        public CircularProgressBar()
        {
            IsIndeterminate = true;
            Width = 48;
            Height = 8;
        }
    }
}
