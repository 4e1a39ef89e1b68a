using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Settings of a striped gauge stored as dynamic properties of its group entity: outside the
    /// in-range band the bar carries slanted stripes StripeWidth wide (inches), leaning Angle
    /// degrees from the bar's cross direction.
    /// </summary>
    public class StripedGaugePropertyAdapter : BaseStripedGaugePropertyAdapter
    {
        private const string PkAngle = "Angle";
        private const string PkStripeWidth = "StripeWidth";

        public StripedGaugePropertyAdapter(GroupEntity labelEntity)
            : base(labelEntity)
        {
        }

        public double Angle
        {
            get { return GetDoubleProperty(PkAngle); }
            set { SetProperty(PkAngle, value); }
        }

        public double StripeWidth
        {
            get { return GetDoubleProperty(PkStripeWidth); }
            set { SetProperty(PkStripeWidth, value); }
        }
    }
}
