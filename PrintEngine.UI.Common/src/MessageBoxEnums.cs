// Written for the build: the enums CommonMessageBox and WizardDialog use, with the members they name.
namespace PrintEngine.UI.Common
{
    /// <summary>The icon CommonMessageBox shows (None shows the information icon).</summary>
    public enum CommonMessageBoxImages
    {
        None,
        Information,
        Error,
        Delete,
        Question,
        Warning
    }

    /// <summary>The button a CommonMessageBox was closed with; None until one is clicked.</summary>
    public enum MessageBoxResultExtended
    {
        None,
        OK,
        Cancel,
        Yes,
        No,
        YesToAll,
        NoToAll
    }

    /// <summary>The button sets of CommonMessageBox: the standard ones plus the "to all" sets.</summary>
    public enum MessageBoxButtonExtended
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
        YesToAllYesNo,
        YesToAllYesNoToAllNo
    }

    /// <summary>The button that Enter triggers; NotSpecified lets the button set choose.</summary>
    public enum MessageBoxDefaultButton
    {
        NotSpecified,
        Yes,
        No,
        OK,
        Cancel
    }
}
