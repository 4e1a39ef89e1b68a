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
        FixedBounds
    }
}
