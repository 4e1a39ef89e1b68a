/*
 * Lists the editor's error states; the later names are aliases that share a base member's value,
 * so several names collapse into one state. Because aliases have no value of their own,
 * Enum.ToString on such a value may return any of its names, and inserting a base member shifts
 * the numbers of those after it.
 */
namespace PrintEngine.LabelEditor
{
    public enum ErrorState
    {
        NotInPrintableZone,
        InvalidBarcodeData,
        TextOutsideOfTemplateBounds,
        InvalidPath,
        PathNotFound,
        GraphicNotFound,
        GraphicNotValid,
        ObjectNotSupported,
        FontNotSupported,
        AeppMvUnsupportedRichTextEntity,
        AeppMvUnsupportedGeometricEntity,

        // The names the applications use for the same states (each maps them to one message).
        OutOfPrintZone = TextOutsideOfTemplateBounds,
        NotInPrintableArea = TextOutsideOfTemplateBounds,
        NoPath = InvalidPath,
        LogoPathInvalid = InvalidPath,
        FilePathIsAbsolute = InvalidPath,
        DirectoryDoesNotExist = PathNotFound,
        ImagePathInvalid = PathNotFound,
        FileNameInvalid = PathNotFound,
        FileNotFound = GraphicNotFound,
        NoImageFound = GraphicNotFound,
        ErrorLoadingFile = GraphicNotValid,
        ParsingImageFailed = GraphicNotValid,
        CorruptOrInvalid = GraphicNotValid,
        UnsupportedObject = ObjectNotSupported,
        UnsupportedFont = FontNotSupported
    }
}
