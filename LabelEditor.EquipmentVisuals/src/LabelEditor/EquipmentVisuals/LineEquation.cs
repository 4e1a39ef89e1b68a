namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// A straight line y = K * x + B (built by Trigonometry.BuildLine).
    /// </summary>
    public class LineEquation
    {
        public double K { get; set; }

        public double B { get; set; }

        public double GetY(double x)
        {
            return K * x + B;
        }

        public double GetX(double y)
        {
            return (y - B) / K;
        }
    }
}
