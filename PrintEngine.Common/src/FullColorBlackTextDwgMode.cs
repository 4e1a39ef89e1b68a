namespace PrintEngine.Common
{
    /// <summary>
    /// Whether to draw black elements and also not black (but with color) ones or skip black ones and only draw non black color.
    /// </summary>
    public enum FullColorBlackTextDwgMode
    {
        /// <summary>
        /// Color mode either full color or something different from FullColor
        /// </summary>
        NotSet, 
        /// <summary>
        /// DrawOnlyBlack and ExcludeOnlyBlack are the two options described in the enum summary:
        /// draw only the black elements, or skip them.
        /// </summary>
        DrawOnlyBlack, 
        ExcludeOnlyBlack,

        /// <summary>The printer setting: black text prints with the black ink of a full-colour printer.</summary>
        PrintsAsBlackOnFullColorPrinters,
        /// <summary>The printer setting: black text is drawn with the CMYK (process) colours.</summary>
        UseCmykColorForBlackTextDrawing,

        // Other names the print processors use: plain process drawing (no black/colour split),
        // the pass that draws only the black non-geometry text, and the one that leaves it out.
        Process = NotSet,
        Partial_Black_Nongeometry_Only = DrawOnlyBlack,
        No_Black_Nongeometry = ExcludeOnlyBlack
    }
}
