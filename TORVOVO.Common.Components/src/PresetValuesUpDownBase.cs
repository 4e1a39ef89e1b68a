// Written for the build: the base of the spin boxes that step through a list of preset values
// (PresetValuesDoubleUpDown); the toolkit's UpDownBase holds the value, the text and the spinner.
using Xceed.Wpf.Toolkit.Primitives;

namespace TORVOVO.Common.Components
{
    public abstract class PresetValuesUpDownBase<T> : UpDownBase<T>
    {
    }
}
