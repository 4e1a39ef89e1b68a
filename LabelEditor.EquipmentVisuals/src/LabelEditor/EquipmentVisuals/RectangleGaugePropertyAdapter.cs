using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// The rectangle gauge: the striped rectangle with its zones, and the slant of the zone edges.
    /// </summary>
    public class RectangleGaugePropertyAdapter : BaseRectangleGaugePropertyAdapter
    {
        public static readonly string PkInRangeAreaAngle = "InRangeAreaAngle";

        public RectangleGaugePropertyAdapter(GroupEntity labelEntity)
            : base(labelEntity)
        {
        }

        /// <summary>Slant of the zone edges in degrees; 0 draws upright edges.</summary>
        public double InRangeAreaAngle
        {
            get { return GetDoubleProperty(PkInRangeAreaAngle); }
            set { SetProperty(PkInRangeAreaAngle, value); }
        }
    }
}
