namespace PrintEngine.Renderers
{
    /// <summary>
    /// What a drawing is for. Drawing, Editor, Design and LabelEditor are the editor canvas (where
    /// objects that cannot print are dimmed); the others are previews and print output.
    /// </summary>
    public enum DrawMode
    {
        Normal = 0,
        Drawing,
        Editor,
        LabelEditor,
        Design,
        Screen,
        Wysiwyg,
        Actual,
        Label,
        PreviewLabel,
        PrintOrPreview,
        HighResolution,
        Official,
        Color,
        Print,
        Printer,
        pdmGraphic,
        DRAW_LABEL,
        DRAW_CUT_DATA
    }

    /// <summary>
    /// How the placeholder of an empty image (a template object) is drawn.
    /// </summary>
    [System.Flags]
    public enum ImagePlaceholderMode
    {
        None = 0,
        Text = 1,
        Image = 2,
        HintText = 4,
        DottedRedSquare = 8
    }

    public static class DrawModeExtensions
    {
        /// <summary>
        /// True for the editor canvas, where objects that cannot print are drawn dimmed.
        /// </summary>
        public static bool IsEditorMode(this DrawMode drawMode)
        {
            return drawMode == DrawMode.Drawing || drawMode == DrawMode.Editor || drawMode == DrawMode.LabelEditor || drawMode == DrawMode.Design;
        }

        /// <summary>
        /// True for output on a printer, where nothing that cannot print is drawn.
        /// </summary>
        public static bool IsPrintMode(this DrawMode drawMode)
        {
            return drawMode == DrawMode.Print || drawMode == DrawMode.Printer || drawMode == DrawMode.Official
                   || drawMode == DrawMode.pdmGraphic || drawMode == DrawMode.DRAW_LABEL || drawMode == DrawMode.DRAW_CUT_DATA;
        }
    }
}
