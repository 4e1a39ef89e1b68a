// Written for the build: namespaces that files of this assembly import and that no code declares.
// The types those files use stand in other namespaces, so each import is declared here, empty,
// instead of being removed from the files.
namespace PrintEngine.LabelEditor.Common { }
namespace PrintEngine.LabelEditor.EventArguments { }
namespace PrintEngine.LabelEditor.ObjectProperties { }
namespace PrintEngine.LabelProperties.ObjectProperties.MirrorAndWrap { }

namespace PrintEngine.PrinterServices.Caslon5
{
    /// <summary>
    /// The print-driver context of the Caslon5 printer services. PrintPreviewSurface names it in a
    /// using alias only and calls nothing on it, so it has no members and stays in this assembly.
    /// </summary>
    internal interface IPrintDriverContext { }
}
