namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Selects how content is sized automatically; None turns automatic sizing off.
    /// </summary>
    public enum AutoFit
    {
        None,
        Text,
        StackedText,
        FixedBounds,

        // The names the applications' error fixers use: plain rich text, rich text with fixed
        // bounds, stacked text.
        Rich = Text,
        RichText = FixedBounds,
        RichOverride = FixedBounds,
        Stacked = StackedText
    }
}
