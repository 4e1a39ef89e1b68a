using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using PICLSharp;
using PICLSharp.PropertyStructs.Picl;
using PrintEngine.Logging;
using ME.MonitoringEngineShared;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.LabelPartsDB;

namespace PrintEngine.PrinterServices.PICL
{
    /// <summary>
    /// Contains a collection of find values
    /// </summary>
    public class CustomPartSubstrateValues
    {
        /// <summary>
        /// Returns the part name.
        /// NOTE- This does not seem to be an official part name or I-number.
        /// </summary>
        public string name;

        /// <summary>
        /// ynumber
        /// </summary>
        public string ynumber;

        /// <summary>
        /// Horizontal space between labels.
        /// </summary>
        public int? horizontalGap;

        /// <summary>
        /// Vertical space between labels.
        /// </summary>
        public int? verticalGap;

        /// <summary>
        /// Keep out area to prevent printing on the liner.
        /// </summary>
        public int? linerWidth;

        /// <summary>
        /// Width of substrate.
        /// </summary>
        public int? width;

        /// <summary>
        /// Height of substrate.
        /// </summary>
        public int? height;

        /// <summary>
        /// Die Cut parts are parts that have no gaps between the labels and are separated from adjacent labels by a cut line only.  
        /// </summary>
        public bool? isDieCut;

        /// <summary>
        /// Returns
        /// true if a custom part is loaded or the 
        /// current part has not been identified,
        /// false if a true part is loaded.
        /// </summary>
        public bool? isCustomPart;

        /// <summary>
        /// Continuous means if the substrate is endless.
        /// </summary>
        public bool? isContinuous;

        /// <summary>
        /// PrePrinted means if the substrate has printed label.
        /// </summary>
        public bool? isPrePrinted;

        /// <summary>
        /// Let printer move loaded die-cut part to an elevated (offset) sensor position for better gap detection, notch or tag alignment
        /// true to have the printer move loaded die-cut part to an elevated (offset) sensor position for better gap detection, notch or tag alignment,
        /// false to let the printer move loaded die-cut part to the default gap sensor position
        /// </summary>
        public bool? usesNotchSensor;

        /// <summary>
        /// Signal that the part may not be valid due to a partial part being inserted.
        /// true if substrate (part) is invalid, false if substrate is valid
        /// </summary>
        public bool? isSubstrateInvalid;

        /// <summary>
        /// Whether or not the part uses the gap sensor for detection.
        /// </summary>
        public bool? usesGapSensor;

        /// <summary>
        /// The number of sub areas on the part.
        /// </summary>
        public int? numberOfAreas;

        /// <summary>
        /// Sub areas on a part that may be compatible with drivers.
        /// </summary>
        public SubstrateArea[] areas = new SubstrateArea
            [4];

        //Column & row per sheet properties
        /// <summary>
        /// The number of columns on a sheet based part.
        /// </summary>
        public int? columnsPerSheet = 1;

        /// <summary>
        /// The number of rows on a sheet based part.
        /// </summary>
        public int? rowsPerSheet = 1;

        /// <summary>
        /// The margin between the left side of the sheet and the left side of the first column of labels.
        /// </summary>
        public int? marginLeft = 0;

        /// <summary>
        /// Indicates whether the substrate's properties are considered "factory defined", which
        /// means it contains unalterable properties such as label dimensions, etc. Typical label
        /// part numbers are examples of factory defined parts. All printers will have these
        /// properties. In contrast to this are custom parts, which may not be supported on all
        /// printers.
        /// </summary>
        public bool? isFactoryDefined = true;

        /// <summary>
        /// The tape color in ARGB format, or Empty if the color could not be determined.
        /// </summary>
        public Color tapeColorArgb = Color.Empty;

        #region RFID Properties

        /// <summary>
        /// Specifies if the substrate contains an RFID tag.
        /// </summary>
        public bool? isRfidPart;

        /// <summary>
        /// Specifies if the substrate contains a write once memory.
        /// </summary>
        public bool? isWriteOnceMemory;

        /// <summary>
        /// Size of the EPC Memory Bank.
        /// </summary>
        public int? epcSize;

        /// <summary>
        /// Size of the User Memory Bank.
        /// </summary>
        public int? userMemorySize;

        #endregion

    }

    /// <summary>
    /// Label geometry for the I3311, created from PICL properties with the I5300 rotation step
    /// added.
    /// </summary>
    public class I3311BidirectionalInfo : piclBidirectionalInfo
    {

        internal override LabelPartsDB.LabelPartInfo CreateLabelPartInfoFromPiclProperties(PICLSharp.IPiclObject piclObject)
        {
            // The base geometry is built first, then the shared rotation step is applied on top of
            // it; the same pair is used by the I4311, I5311 and I5300 types.
            return PiclPrinter.PiclPartGeometryAdjuster.ApplyI5300RotationLogic(base.CreateLabelPartInfoFromPiclProperties(piclObject), piclObject);
        }
    }

    public class I4311BidirectionalInfo : piclBidirectionalInfo
    {

        internal override LabelPartsDB.LabelPartInfo CreateLabelPartInfoFromPiclProperties(PICLSharp.IPiclObject piclObject)
        {
            return PiclPrinter.PiclPartGeometryAdjuster.ApplyI5300RotationLogic(base.CreateLabelPartInfoFromPiclProperties(piclObject), piclObject);
        }
    }

    public class I5311BidirectionalInfo : piclBidirectionalInfo
    {
        

        internal override LabelPartsDB.LabelPartInfo CreateLabelPartInfoFromPiclProperties(PICLSharp.IPiclObject piclObject)
        {
            return PiclPrinter.PiclPartGeometryAdjuster.ApplyI5300RotationLogic(base.CreateLabelPartInfoFromPiclProperties(piclObject), piclObject);
        }
    }

    public class I5300BidirectionalInfo : piclBidirectionalInfo
    {
    

        internal override LabelPartsDB.LabelPartInfo CreateLabelPartInfoFromPiclProperties(PICLSharp.IPiclObject piclObject)
        {
            return PiclPrinter.PiclPartGeometryAdjuster.ApplyI5300RotationLogic(base.CreateLabelPartInfoFromPiclProperties(piclObject), piclObject);
        }
    }
	
	public class I7500BidirectionalInfo : piclBidirectionalInfo
	{
		internal override LabelPartsDB.LabelPartInfo CreateLabelPartInfoFromPiclProperties(PICLSharp.IPiclObject piclObject)
		{
			// A null base result passes straight through, so the rotation logic below always has
			// geometry to work on.
			var info = base.CreateLabelPartInfoFromPiclProperties(piclObject);
			if (info == null)
			{
				return null;
			}
			
			// For continuous label stock the orientation should be always portrait with the horizontal print direction
			if (info.IsContinuous)
			{
				info.OutputOrientation = LabelOutputOrientation.Portrait;
				info.Rotation = 0;
				return info;
			}

			// Gathers property responses from all four substrate area groups; the largest parsable
			// area rotation decides the orientation for the whole part.
			var areaRotations = ((PiclObject)piclObject).PropertyGetResponses.FindAll(p => 
				PropertyKeys.SubstrateArea0GroupKey.Group == p.GroupString ||
				PropertyKeys.SubstrateArea1GroupKey.Group == p.GroupString ||
				PropertyKeys.SubstrateArea2GroupKey.Group == p.GroupString ||
				PropertyKeys.SubstrateArea3GroupKey.Group == p.GroupString );

			var max = 0;
			foreach (PropertyGetResponse areaRotation in areaRotations)
			{
				if (PropertyKeys.FirmwareDriverAreaRotationPropertyKey.Matches(areaRotation.Component, areaRotation.GUID))
				{
					// Values that do not parse are ignored; if none parse, max stays 0 and the
					// part prints portrait with no rotation.
					var not = 0;
					if (Int32.TryParse(areaRotation.Value, out not))
					{
						if (not > max)
						{
							max = not;
						}
					}
				}
			}

			var needMirrorZones = false;
			
			switch(max)
			{
				case 0:
					info.Rotation = 0;
					info.MaxZoneRotation = 0;
					info.OutputOrientation = LabelOutputOrientation.Portrait;
					break;
				// For a 90 degree area the output turns landscape and the print is rotated 180, so
				// the zones must be mirrored to match.
				case 90:
					info.Rotation = 180;
					info.MaxZoneRotation = 90;
					info.OutputOrientation = LabelOutputOrientation.Landscape;
					needMirrorZones = true;
					break;
				case 180:
					info.Rotation = 180;
					info.MaxZoneRotation = 180;
					info.OutputOrientation = LabelOutputOrientation.Portrait;
					needMirrorZones = true;
					break;
				// For 270 the output is landscape and the print is not rotated, so the zones keep
				// their offsets.
				case 270:
					info.Rotation = 0; // 0 instead of 270; print out has to be always square
					info.MaxZoneRotation = 270;
					info.OutputOrientation = LabelOutputOrientation.Landscape;
					break;
				// Any rotation other than 0, 90, 180 or 270 falls back to unrotated portrait.
				default: // No substrate or W case
					info.Rotation = 0;
					info.MaxZoneRotation = 0;
					info.OutputOrientation = LabelOutputOrientation.Portrait;
					break;
			}

			if (needMirrorZones)
			{
				foreach (var zone in info.Zones)
				{
					// Mirrors each zone through the label centre, matching the 180 degree print
					// rotation. Example: label width 100, zone at X 10 with width 20, new X = 100
					// - (10 + 20) = 70.
					zone.OffsetX = info.Width - (zone.OffsetX + zone.Width);
					zone.OffsetY = info.Height - (zone.OffsetY + zone.Height);
				}
			}
			return info;
		}

	}

    /// <summary>
    /// 611 bi-directional data
    /// </summary>
    public class M611BidirectionalInfo : piclBidirectionalInfo
    {

    }

    public class J7300BidirectionalInfo : piclBidirectionalInfo
    {

    }

    public class M811JBidirectionalInfo : piclBidirectionalInfo
    {

    }

    public class i7500BidirectionalInfo : piclBidirectionalInfo
    {

    }
    
    public class A5500BidirectionalInfo : piclBidirectionalInfo
    {

    }

    public class A6200BidirectionalInfo : piclBidirectionalInfo
    {

    }

    public class A6500BidirectionalInfo : piclBidirectionalInfo
    {

    }

    public class M511BidirectionalInfo : piclBidirectionalInfo
    {

    }

    public class C130BidirectionalInfo : piclBidirectionalInfo
    {

    }

    public class I3110BidirectionalInfo : piclBidirectionalInfo
    {

    } 


	/// <summary>
	/// Links the driver name "M611" to the m611Printer type.
	/// </summary>
	public class m611PrinterName : ISyranexDriverInfo
	{
		public string DriverName => "M611";
		public Type PrinterType => typeof(m611Printer);
	}
}
