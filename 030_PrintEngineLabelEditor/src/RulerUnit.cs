namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Unit shown on the rulers.
    /// </summary>
    public enum RulerUnit
    {
        Inch,
        Millimeter
    }
}
