/*
 * Sets a label part's rotation and output orientation from the area-rotation values the printer
 * reported. Where the chosen case needs it, it also mirrors the zone positions. It searches the
 * PICL object's property responses from the four substrate-area groups and takes the largest
 * driver area-rotation value among them. It then maps that value to the part's settings. The part
 * is changed in place and also returned, and a null part or object returns null.
 */
using System.Collections.Generic;
using PICLSharp;
using PrintEngine.LabelPartsDB;
using PICLSharp.PropertyStructs.Picl;
using ME.MonitoringEngineShared;

namespace PrintEngine.PrinterServices.PICL.PiclPrinter
{
    internal static class PiclPartGeometryAdjuster
    {
        public static LabelPartInfo ApplyI5300RotationLogic(LabelPartInfo part, IPiclObject piclObject)
        {
            if (part == null || piclObject == null)
            {
                return null;
            }
            // This requires piclObject to be a PiclObject, since the result of the as-cast is used
            // directly.
            IEnumerable<PropertyGetResponse> areaRotationResponses = (piclObject as PiclObject).PropertyGetResponses.FindAll(p => PropertyKeys.SubstrateArea0GroupKey.Group == p.GroupString
                || PropertyKeys.SubstrateArea1GroupKey.Group == p.GroupString
                || PropertyKeys.SubstrateArea2GroupKey.Group == p.GroupString
                || PropertyKeys.SubstrateArea3GroupKey.Group == p.GroupString);
            // Starting at 0 means that absent, unparsable or negative values all end in the 0
            // case.
            int maxRotationValue = 0;
            foreach (PropertyGetResponse response in areaRotationResponses)
            {
                // Only pay attention to the driver's "Area Rotation" property; look for its maximum value
                if (PropertyKeys.FirmwareDriverAreaRotationPropertyKey.Matches(response.Component, response.GUID))
                {
                    int rotationValue = 0;
                    if (int.TryParse(response.Value, out rotationValue))
                    {
                        if (rotationValue > maxRotationValue)
                        {
                            maxRotationValue = rotationValue;
                        }
                    }
                }
            }

            bool needsZoneAdjustment = false;
            // Values other than 0, 90, 180 and 270 fall to the default, which matches 0. For
            // example, areas reporting 90 and 270 give 270.
            switch (maxRotationValue)
            {
                case 0:
                    part.Rotation = 0.0;
                    part.OutputOrientation = LabelOutputOrientation.UpsideDown;
                    break;
                case 90:
                    part.Rotation = 0.0;
                    part.OutputOrientation = LabelOutputOrientation.RightReadingLongEdgeLeading;
                    needsZoneAdjustment = true;
                    break;
                case 180:
                    part.Rotation = 180.0;
                    part.OutputOrientation = LabelOutputOrientation.UpsideDown;
                    needsZoneAdjustment = true;
                    break;
                case 270:
                    // For 270, continuous parts turn 180 degrees and others stay at 0, with no
                    // zone mirroring.
                    part.Rotation = part.IsContinuous ? 180 : 0;
                    part.OutputOrientation = LabelOutputOrientation.RightReadingLongEdgeLeading;
                    break;
                default:
                    part.Rotation = 0.0;
                    part.OutputOrientation = LabelOutputOrientation.UpsideDown;
                    break;
            }

            if (needsZoneAdjustment)
            {
                foreach (LabelZoneInfo zone in part.Zones)
                {
                    // Mirrors each zone on both axes. In a part 100 wide, a zone at OffsetX 10
                    // with width 20 moves to 100 - (10 + 20) = 70.
                    zone.OffsetX = part.Width - (zone.OffsetX + zone.Width);
                    zone.OffsetY = part.Height - (zone.OffsetY + zone.Height);
                }
            }
            return part;
        }
    }
}
