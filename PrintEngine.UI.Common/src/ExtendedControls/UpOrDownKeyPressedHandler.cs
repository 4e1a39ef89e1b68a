// Written for the build: NumericOnlyTextBox.UpOrDownKeyPressed, handled by Spin.
using System.Windows.Input;

namespace PrintEngine.UI.Common.ExtendedControls
{
    public delegate void UpOrDownKeyPressedHandler(object sender, KeyEventArgs e);
}
