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
        ExcludeOnlyBlack
    }
}
