namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Reasons a shape can be reported as invalid on the label.
    /// </summary>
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
        FontNotSupported
    }
}
