/*
 * Exposes a round gauge's settings as typed properties over the base adapter's keyed property
 * store. Each one reads with GetDoubleProperty or GetBoolProperty and writes with SetProperty
 * under a fixed key string. NewCircleGaugeBuilder reads these values to lay out the gauge: flags
 * choose which zones and cuts exist, paired start and end values give each zone's angles, and
 * OuterRadius ties the radius to the shape's width and height. Center and OuterRadius are computed
 * rather than stored.
 */
using System.Windows;

using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;

// ReSharper disable once CheckNamespace
namespace LabelEditor.EquipmentVisuals
{
	public class NewCircleGaugePropertyAdapter : BaseGaugePropertyAdapter
	{
		/// <summary>
		/// Key for the center hole radius. It is public, so callers outside the class can use the
		/// same string; the other keys are private or written inline.
		/// </summary>
		public static readonly string PkCenterRadius = "CenterRadius";
        private const string PkIsFillObject = "IsFillObject";
   

		//--- Calculated

		public Point Center => Bounds.GetCenter();

		/// <summary>
		/// Radius of the largest circle that fits the shape: Width 3 and Height 2 give 1. Setting
		/// it makes the shape square; for example, 1.5 sets both Width and Height to 3.
		/// </summary>
		public double OuterRadius
		{
			get => Math.Min(Width, Height) / 2;
			set => Width = Height = value * 2;
		}

		/// <summary>
		/// Radius of the center hole. The builder uses it for the center cut, the inner ends of the
		/// inactive-area lines, and MinAllowedDiameter.
		/// </summary>
		public double CenterRadius
		{
			get => GetDoubleProperty(PkCenterRadius);
			set => SetProperty(PkCenterRadius, value);
		}

		#region Cutting Entity's Properties

		/// <summary>
		/// Cut flags read when the builder makes its cutting entity: CutAround adds the outer
		/// circle, CutCenter the center hole, and CutInactiveArea the wedge outline between
		/// StartDegree and EndDegree.
		/// </summary>
		public bool CutAround
		{
			get => GetBoolProperty("CutAround");
			set => SetProperty("CutAround", value);
		}

		public bool CutCenter
		{
			get => GetBoolProperty("CutCenter");
			set => SetProperty("CutCenter", value);
		}

		public bool CutInactiveArea
		{
			get => GetBoolProperty("CutInactiveArea");
			set => SetProperty("CutInactiveArea", value);
		}

        #endregion
        // First of all we should set degrees, after this Values

        #region In range for first arc
        public bool IncludeZone1
        {
            // Each Include flag switches one zone sector on. With a flag off, the builder ignores
            // that zone's start and end values.
            get => GetBoolProperty("IncludeZone1");
            set => SetProperty("IncludeZone1", value);
        }

        public bool IncludePreCaution1
        {
            get => GetBoolProperty("IncludePreCaution1");
            set => SetProperty("IncludePreCaution1", value);
        }

        public bool IncludePostCaution1
        {
            get => GetBoolProperty("IncludePostCaution1");
            set => SetProperty("IncludePostCaution1", value);
        }
        public bool IncludePreOutRange1
        {
            get => GetBoolProperty("IncludePreOutRange1");
            set => SetProperty("IncludePreOutRange1", value);
        }

        public bool IncludePostOutRange1
        {
            get => GetBoolProperty("IncludePostOutRange1");
            set => SetProperty("IncludePostOutRange1", value);
        }

        /// <summary>
        /// Each start and end pair is passed unchanged to the builder as a sector's start and end
        /// angles in degrees. For example, PreOutRange1Start 0 and PreOutRange1End 45 make a
        /// 45-degree sector in OutOfRangeAreaColor.
        /// </summary>
        public double PreOutRange1Start
        {
            get => GetDoubleProperty("PreOutRange1Start");
            set => SetProperty("PreOutRange1Start", value);
        }

        public double PreOutRange1End
        {
            get => GetDoubleProperty("PreOutRange1End");
            set => SetProperty("PreOutRange1End", value);
        }

        public double PreCaution1Start
        {
            get => GetDoubleProperty("PreCaution1Start");
            set => SetProperty("PreCaution1Start", value);
        }

        public double PreCaution1End
        {
            get => GetDoubleProperty("PreCaution1End");
            set => SetProperty("PreCaution1End", value);
        }

        /// <summary>
        /// The InRange pair gives the sector drawn in InRangeAreaColor, while both caution pairs
        /// use CautionAreaColor.
        /// </summary>
        public double InRange1Start
        {
            get => GetDoubleProperty("InRange1Start");
            set => SetProperty("InRange1Start", value);
        }

        public double InRange1End
        {
            get => GetDoubleProperty("InRange1End");
            set => SetProperty("InRange1End", value);
        }

        public double PostCaution1Start
        {
            get => GetDoubleProperty("PostCaution1Start");
            set => SetProperty("PostCaution1Start", value);
        }

        public double PostCaution1End
        {
            get => GetDoubleProperty("PostCaution1End");
            set => SetProperty("PostCaution1End", value);
        }

        public double PostOutRange1Start
        {
            get => GetDoubleProperty("PostOutRange1Start");
            set => SetProperty("PostOutRange1Start", value);
        }

        public double PostOutRange1End
        {
            get => GetDoubleProperty("PostOutRange1End");
            set => SetProperty("PostOutRange1End", value);
        }

        #endregion

        #region In range for second arc
        /// <summary>
        /// Second set of zones. The builder draws them after all of the first set's sectors, using
        /// the same color for each kind.
        /// </summary>
        public bool IncludeZone2
        {
            get => GetBoolProperty("IncludeZone2");
            set => SetProperty("IncludeZone2", value);
        }
        
        
        public bool IncludePreCaution2
        {
            get => GetBoolProperty("IncludePreCaution2");
            set => SetProperty("IncludePreCaution2", value);
        }

        public bool IncludePostCaution2
        {
            get => GetBoolProperty("IncludePostCaution2");
            set => SetProperty("IncludePostCaution2", value);
        }
        public bool IncludePreOutRange2
        {
            get => GetBoolProperty("IncludePreOutRange2");
            set => SetProperty("IncludePreOutRange2", value);
        }

        public double PreOutRange2Start
        {
            get => GetDoubleProperty("PreOutRange2Start");
            set => SetProperty("PreOutRange2Start", value);
        }

        public double PreOutRange2End
        {
            get => GetDoubleProperty("PreOutRange2End");
            set => SetProperty("PreOutRange2End", value);
        }

        public double PreCaution2Start
        {
            get => GetDoubleProperty("PreCaution2Start");
            set => SetProperty("PreCaution2Start", value);
        }

        public double PreCaution2End
        {
            get => GetDoubleProperty("PreCaution2End");
            set => SetProperty("PreCaution2End", value);
        }

        public double InRange2Start
        {
            get => GetDoubleProperty("InRange2Start");
            set => SetProperty("InRange2Start", value);
        }

        public double InRange2End
        {
            get => GetDoubleProperty("InRange2End");
            set => SetProperty("InRange2End", value);
        }

        public double PostCaution2Start
        {
            get => GetDoubleProperty("PostCaution2Start");
            set => SetProperty("PostCaution2Start", value);
        }

        public double PostCaution2End
        {
            get => GetDoubleProperty("PostCaution2");
            set => SetProperty("PostCaution2", value);
        }

        #endregion

        /// <summary>
        /// When set, the builder draws one full out-of-range sector and skips every separate
        /// out-of-range sector.
        /// </summary>
        public bool IsFillObject
        {
            get => GetBoolProperty(PkIsFillObject);
            set => SetProperty(PkIsFillObject, value);
        }
        /// <summary>
        /// The builder uses StartDegree and EndDegree for the inactive-area cut wedge; they are
        /// passed to CreateArc with the end angle first.
        /// </summary>
        public double StartDegree
        {
            get => GetDoubleProperty("StartDegree");
            set => SetProperty("StartDegree", value);
        }

        public double EndDegree
        {
            get => GetDoubleProperty("EndDegree");
            set => SetProperty("EndDegree", value);
        }

        public double StartNumber
        {
            get => GetDoubleProperty("StartNumber");
            set => SetProperty("StartNumber", value);
        }

        public double EndNumber
        {
            get => GetDoubleProperty("EndNumber");
            set => SetProperty("EndNumber", value);
        }
        /// <summary>
        /// Hands the group entity to BaseGaugePropertyAdapter; this class adds no instance state of
        /// its own.
        /// </summary>
        public NewCircleGaugePropertyAdapter(GroupEntity labelEntity)
			: base(labelEntity)
		{
		}
	}

   
}
