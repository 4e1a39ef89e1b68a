// Written for the build: a hook that a host application may hand to PrintControl.CheckInstalledPart
// to decide whether the part in the printer suits the label file.
using TORVOVO.Presentation;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.Common.Components
{
    public interface ICheckInstalledPart
    {
        bool IsOverrideDefaultLabelMisMatchBehavior { get; }

        bool IsInstalledPartCorrect(LabelDesignFile labelDesignFile, LabelPartInfo installedPart, PrinterComboBoxModel printer);
    }
}
