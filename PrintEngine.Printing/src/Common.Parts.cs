// Written for the build: the part and printer checks that the part profiles
// (TORVOVO.Common.Components' ApplyProfileHandler) make before copying wire-mark styling: a Wraptor (flagging) printer, a
// flagging part (named so), a chiclet part (a rigid part, as the print preview treats it).
using System;
using PrintEngine.LabelPartsDB;

namespace PrintEngine.Printing
{
    public static partial class Common
    {
        public static bool IsFlaggingWraptorPrinter(string driverName)
        {
            return IsModel(driverName, "Wraptor") || IsWraptorA6500Printer(driverName);
        }

        public static bool IsFlagPartByName(string partName)
        {
            return !string.IsNullOrEmpty(partName) && partName.IndexOf("Flag", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool IsChicletPart(LabelPartInfo part)
        {
            return part != null && part.IsRigid;
        }
    }
}
