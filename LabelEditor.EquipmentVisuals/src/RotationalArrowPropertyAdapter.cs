using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Settings of a rotational (arc) arrow stored as dynamic properties of its group entity: the arc
    /// runs clockwise from StartDegree to EndDegree (degrees from straight up), with an arrow head at
    /// either end.
    /// </summary>
    public class RotationalArrowPropertyAdapter : BaseArrowPropertyAdapter
    {
        private const string PkStartDegree = "StartDegree";
        private const string PkEndDegree = "EndDegree";
        private const string PkIncludeLeftArrowHead = "IncludeLeftArrowHead";
        private const string PkIncludeRightArrowHead = "IncludeRightArrowHead";

        public RotationalArrowPropertyAdapter(GroupEntity labelEntity)
            : base(labelEntity)
        {
        }

        public double StartDegree
        {
            get { return GetDoubleProperty(PkStartDegree); }
            set { SetProperty(PkStartDegree, value); }
        }

        public double EndDegree
        {
            get { return GetDoubleProperty(PkEndDegree); }
            set { SetProperty(PkEndDegree, value); }
        }

        /// <summary>The head at the start of the arc.</summary>
        public bool IncludeLeftArrowHead
        {
            get { return GetBoolProperty(PkIncludeLeftArrowHead); }
            set { SetProperty(PkIncludeLeftArrowHead, value); }
        }

        /// <summary>Width over height that a resize keeps (1: the arrow's box stays square).</summary>
        public double AspectRatio
        {
            get { return GetDoubleProperty(AspectRatioPropertyKey); }
            set { SetProperty(AspectRatioPropertyKey, value); }
        }

        /// <summary>The radius of the circle the arrow fits in: half the shorter side.</summary>
        public double Radius
        {
            get { return System.Math.Min(Width, Height) / 2; }
        }

        /// <summary>The head at the end of the arc.</summary>
        public bool IncludeRightArrowHead
        {
            get { return GetBoolProperty(PkIncludeRightArrowHead); }
            set { SetProperty(PkIncludeRightArrowHead, value); }
        }
    }
}
