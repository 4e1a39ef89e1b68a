namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Unit shown on the rulers.
    /// </summary>
    public enum RulerUnit
    {
        Inch,
        Millimeter,

        // The other names under which the editor's callers (this assembly, LabelEditor.EquipmentVisuals,
        // TORVOVO.BatchPrint.App, TORVOVO.Common.Components, TORVOVO.ManageParts.App) read the same two units.
        Inches = Inch,
        inches = Inch,
        US = Inch,
        Millimeters = Millimeter,
        mm = Millimeter,
        Metric = Millimeter,
        MetricMillimeters = Millimeter,
        MillimetersNoRounding = Millimeter,
        Centimeters = Millimeter
    }
}
