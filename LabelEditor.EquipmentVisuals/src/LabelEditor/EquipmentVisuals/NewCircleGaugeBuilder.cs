/*
 * Rebuilds a round gauge's drawable entities from the values held by a
 * NewCircleGaugePropertyAdapter. BuildEntity first clears the adapter's entities and adds one
 * filled main entity made of stacked pie-slice polylines. It adds a cutting entity of transparent
 * outlines when the adapter allows cutting, then puts back the first rich-text entity it found
 * before clearing. Every curved shape comes from PolyLineHelper.MakeArc stepped one degree at a
 * time. All angles and radii are read straight from the adapter, so changed adapter values appear
 * only after another build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

using PrintEngine.Common.Framework.Extensions;

namespace LabelEditor.EquipmentVisuals
{
    // ReSharper disable once InconsistentNaming
    public class NewCircleGaugeBuilder
    {
        /// <summary>
        /// Step passed to MakeArc for both increment arguments, so arcs are sampled one degree
        /// apart.
        /// </summary>
        private const double DegreeIncrement = 1;
        /// <summary>
        /// Smallest diameter allowed; MinAllowedDiameter uses it as the floor.
        /// </summary>
        public const double MinSize = 0.5;
        /// <summary>
        /// Stroke thickness given to every polyline the builder makes.
        /// </summary>
        private const double LineThickness = 0;
        /// <summary>
        /// Color of the first, full-size sector laid down in CreateGaugeFromRect.
        /// </summary>
        private static readonly Color DefaultBorderColor = Colors.Black;

        public double MinAllowedDiameter
        {
            get
            {
                // When the center is cut out, the gauge may not shrink below the hole.
                // CenterRadius 0.4 gives a minimum of 0.8, while CenterRadius 0.2 gives 0.4, so
                // the 0.5 floor applies.
                if (Adapter.CanCut && Adapter.CutCenter)
                {
                    return Math.Max(Adapter.CenterRadius * 2, MinSize);
                }

                return MinSize;
            }
        }

        private NewCircleGaugePropertyAdapter Adapter { get; set; }

        public NewCircleGaugeBuilder(NewCircleGaugePropertyAdapter adapter)
        {
            Adapter = adapter;
        }

        /// <summary>
        /// Builds for display: the only difference from a print build is the cut-overlap sizing in
        /// CreateMainEntity.
        /// </summary>
        public void BuildEntity()
        {
            BuildEntity(false);
        }

        public void BuildEntity(bool buildForPrinting)
        {
            // The first RichTextEntity is captured before ClearEntities removes it. It is re-added
            // last, so it survives each rebuild and is placed after the shapes.
            var gaugeAngle = Adapter.EntityList
                .OfType<RichTextEntity>()
                .FirstOrDefault();

            Adapter.ClearEntities();

            //--- Create Main Entity
            {
                var fillEntity = CreateMainEntity(buildForPrinting);
                Adapter.AddEntityAsLocal(fillEntity);
            }

            //--- Create Cutting Entity
            if (Adapter.CanCut)
            {
                // The cutting entity exists only when CanCut is set; otherwise a rebuild leaves
                // just the main entity and the text.
                var cutEntity = CreateCuttingEntity();
                Adapter.AddEntityAsLocal(cutEntity);
            }

            if (gaugeAngle != null)
            {
                Adapter.AddEntity(gaugeAngle);
            }
        }

        /// <summary>
        /// Builds the filled gauge: a slave polyline entity from BuilderHelper (second argument
        /// false here, true for the cutting entity) holding the stacked sectors. For a print build
        /// of a cuttable gauge without a drawn border, the sectors are sized to the rectangle from
        /// GetCutOverlapBorder instead of the shape's own bounds.
        /// </summary>
        private PolyPolyLineEntity CreateMainEntity(bool buildForPrinting)
        {
            var retVal = BuilderHelper.CreateSlavePolyLine(Adapter, false);

            var bounds = new Rect(new Point(0, 0), new Size(Adapter.Width, Adapter.Height));

            // -------------------------- Draw CutOverlap Border -----------
            if (Adapter.CanCut && !Adapter.DrawBorder && buildForPrinting)
            {
                var recBounds = BuilderHelper.GetCutOverlapBorder(bounds);

                retVal.PolyLines.AddRange(CreateGaugeFromRect(recBounds));
            }
            else
            {
                retVal.PolyLines.AddRange(CreateGaugeFromRect(bounds));
            }

            return retVal;
        }

        /// <summary>
        /// Builds the cutting outlines, all transparent and unfilled: the outer circle, the center
        /// hole, and the boundary of the inactive wedge between StartDegree and EndDegree. Each is
        /// added only when its flag is set.
        /// </summary>
        private PolyPolyLineEntity CreateCuttingEntity()
        {
            var retVal = BuilderHelper.CreateSlavePolyLine(Adapter, true);

            var bounds = new Rect(new Point(0, 0), new Size(Adapter.Width, Adapter.Height));
            var radius = bounds.GetMiddleMin();
            // Center of the shape's own bounds. Every cut outline is centered here, with radii
            // taken from the adapter rather than from these bounds.
            var center = bounds.GetCenter();

            if (Adapter.CutAround)
            {
                retVal.AddPolyLine(CreateCircle(center, Adapter.OuterRadius, Colors.Transparent, false));
            }

            if (Adapter.CutCenter)
            {
                // Outline of the center hole at CenterRadius, the same radius that sets the lower
                // bound in MinAllowedDiameter.
                retVal.AddPolyLine(CreateCircle(center, Adapter.CenterRadius, Colors.Transparent, false));
            }

            if (Adapter.CutInactiveArea)
            {
                // Create arc as a single polygone
                var centerArc = CreateArc(center, Adapter.CenterRadius, Colors.Transparent, false
                    , Adapter.StartDegree, Adapter.EndDegree);
                // Both arcs span the same angles at the two radii. Only the inner arc's end points
                // are used, to join it to the outer arc with radial lines.
                var outerArc = CreateArc(center, Adapter.OuterRadius, Colors.Transparent, false
                    , Adapter.StartDegree, Adapter.EndDegree);

                var firstLine = CreateLine(centerArc.Points.First(), outerArc.Points.First(), Colors.Transparent, false);
                var lastLine = CreateLine(centerArc.Points.Last(), outerArc.Points.Last(), Colors.Transparent, false);

                // Without a center hole, the radial lines run from the center point itself, so the
                // wedge narrows to a point.
                if (!Adapter.CutCenter)
                {
                    firstLine = CreateLine(center, outerArc.Points.First(), Colors.Transparent, false);
                    lastLine = CreateLine(center, outerArc.Points.Last(), Colors.Transparent, false);
                }

                // When CutAround is on, the full outer circle already follows this arc, so the arc
                // is added only otherwise.
                if (!Adapter.CutAround)
                {
                    retVal.AddPolyLine(outerArc);
                }

                retVal.AddPolyLine(firstLine);
                retVal.AddPolyLine(lastLine);

                // Set only when the wedge is added; in the other cases the entity keeps the value
                // CreateSlavePolyLine gave it.
                retVal.IsClosed = false;
            }

            return retVal;
        }

        /// <summary>
        /// Stacks the main gauge's sectors for one rectangle, taking the radius via GetMiddleMin
        /// and the center from the rectangle's middle. borderSize is BorderWidth passed through
        /// DotsToInches when DrawBorder is on and 0 otherwise. A full black disc comes first, then
        /// a full disc of borderSize less radius in OutOfRangeAreaColor, or Transparent when that
        /// color is black.
        /// </summary>
        private IEnumerable<PolyLine> CreateGaugeFromRect(Rect bounds)
        {
            var retVal = new List<PolyLine>();
            var radius = bounds.GetMiddleMin();
            var center = bounds.GetCenter();

            var borderSize = Adapter.DrawBorder ? Adapter.BorderWidth.DotsToInches() : 0;

            //--- Fill the whole rectangle with Black color
            retVal.Add(CreateSector(center, radius, 360, 0, DefaultBorderColor));

            //--- Out of range zones
            retVal.Add(CreateSector(center, radius - borderSize, 360, 0,
                Adapter.OutOfRangeAreaColor != Colors.Black ? Adapter.OutOfRangeAreaColor : Colors.Transparent));
            // The zone sectors use the same reduced radius, radius - borderSize.
            retVal.AddRange(CreateAllSectors(center, radius - borderSize));

            return retVal;
        }

        /// <summary>
        /// Packs start and end into a pair, with Key = start and Value = end, without changing
        /// either.
        /// </summary>
        private KeyValuePair<double, double> DegreesInversion(NewCircleGaugePropertyAdapter adapter
            , double startDegree, double endDegree)
        {
            return new KeyValuePair<double, double>(startDegree, endDegree);
        }

        /// <summary>
        /// Returns the zone sectors in a fixed order: a white base, then the out-of-range area. The
        /// first set follows with pre-caution, in-range, post-caution and post-out-of-range. The
        /// second set has pre-out-of-range, pre-caution, in-range and post-caution. Each sector is
        /// added only when its Include flag is set, with its angles taken straight from the
        /// adapter.
        /// </summary>
        private IEnumerable<PolyLine> CreateAllSectors(Point center, double radius)
        {
            var retVal = new List<PolyLine>();

            //--- Fill the round
            retVal.Add(CreateSector(center, radius, 0, 0, Colors.White)); // Start from the place, what we should cut off

            //--- Out of range zones
            if (Adapter.IsFillObject)
            {
                // A fill object gets one out-of-range sector covering 0 to 360 degrees, and every
                // separate out-of-range sector below is skipped.
                retVal.Add(CreateSector(center, radius, 0, 360, Adapter.OutOfRangeAreaColor));
            }
            else
            {
                if (Adapter.IncludePreOutRange1)
                {
                    var preOutDegrees = DegreesInversion(Adapter, Adapter.PreOutRange1Start
                        , Adapter.PreOutRange1End);

                    retVal.Add(CreateSector(center, radius,
                                   preOutDegrees.Key, preOutDegrees.Value,
                                   Adapter.OutOfRangeAreaColor));
                }
            }

            // Caution zones use CautionAreaColor and in-range zones use InRangeAreaColor. radius -
            // 0 equals the radius used by the other sectors.
            if (Adapter.IncludePreCaution1)
            {
                var preCautionDegrees1 = DegreesInversion(Adapter, Adapter.PreCaution1Start
                    , Adapter.PreCaution1End);

                retVal.Add(CreateSector(center, radius - 0
                               , preCautionDegrees1.Key, preCautionDegrees1.Value
                               , Adapter.CautionAreaColor));
            }
            if (Adapter.IncludeZone1)
            {
                var zone1Degrees = DegreesInversion(Adapter, Adapter.InRange1Start, Adapter.InRange1End);

                retVal.Add(CreateSector(center, radius, zone1Degrees.Key, zone1Degrees.Value,
                               Adapter.InRangeAreaColor));
            }

            if (Adapter.IncludePostCaution1)
            {
                var postCaution1Degrees = DegreesInversion(Adapter, Adapter.PostCaution1Start
                    , Adapter.PostCaution1End);

                retVal.Add(CreateSector(center, radius, postCaution1Degrees.Key, postCaution1Degrees.Value,
                               Adapter.CautionAreaColor));
            }

            if (Adapter.IncludePostOutRange1)
            {
                // Skipped for a fill object, whose full out-of-range sector already spans every
                // angle.
                if (!Adapter.IsFillObject)
                {
                    var postOutRange1Degrees = DegreesInversion(Adapter, Adapter.PostOutRange1Start
                        , Adapter.PostOutRange1End);

                    retVal.Add(CreateSector(center, radius, postOutRange1Degrees.Key, postOutRange1Degrees.Value,
                                   Adapter.OutOfRangeAreaColor));
                }
            }


            /// Второй
            if (Adapter.IncludePreOutRange2)
            {
                // Follows the same fill-object rule as the first set's post-out-of-range sector.
                if (!Adapter.IsFillObject)
                {
                    var preOutRange2Degrees = DegreesInversion(Adapter, Adapter.PreOutRange2Start
                        , Adapter.PreOutRange2End);

                    retVal.Add(CreateSector(center, radius,
                                   preOutRange2Degrees.Key, preOutRange2Degrees.Value,
                                   Adapter.OutOfRangeAreaColor));
                }
            }

            if (Adapter.IncludePreCaution2)
            {
                var preCaution2Degrees = DegreesInversion(Adapter, Adapter.PreCaution2Start
                    , Adapter.PreCaution2End);

                retVal.Add(CreateSector(center, radius - 0,
                               preCaution2Degrees.Key, preCaution2Degrees.Value,
                               Adapter.CautionAreaColor));
            }
            if (Adapter.IncludeZone2)
            {
                var zone2Degrees = DegreesInversion(Adapter, Adapter.InRange2Start, Adapter.InRange2End);

                retVal.Add(CreateSector(center, radius,
                               zone2Degrees.Key, zone2Degrees.Value,
                               Adapter.InRangeAreaColor));
            }

            if (Adapter.IncludePostCaution2)
            {
                var postCaution2Degrees = DegreesInversion(Adapter, Adapter.PostCaution2Start,
                    Adapter.PostCaution2End);

                retVal.Add(CreateSector(center, radius, postCaution2Degrees.Key, postCaution2Degrees.Value,
                               Adapter.CautionAreaColor));
            }
            
            return retVal;
        }

        private double GetInnerCutoutRadius(bool withCutout)
        {
            var cutOutSize = withCutout ? .125 : 0;

            return (2 * Adapter.OuterRadius - cutOutSize) /
                   (2 * Adapter.OuterRadius) * Adapter.CenterRadius;
        }

        /// <summary>
        /// Closed ring from 0 to 359 degrees at one-degree steps; closing the polyline joins 359
        /// back to 0.
        /// </summary>
        private static PolyLine CreateCircle(Point center, double radius, Color color, bool isFilled)
        {
            return new PolyLine
            {
                Points = PolyLineHelper.MakeArc(
                    center, radius, 0, 359, DegreeIncrement, DegreeIncrement).ToList(),
                Filled = isFilled,
                Closed = true,
                Thickness = LineThickness,
                FillColor = color,
                StrokeColor = color
            };
        }


        /// <summary>
        /// Open arc between the two angles. MakeArc receives endDegree first and startDegree
        /// second, which decides where Points.First() and Points.Last() fall for the cutting lines.
        /// </summary>
        private static PolyLine CreateArc(Point center, double radius, Color color, bool isFilled, double startDegree, double endDegree)
        {
            return new PolyLine
            {
                Points = PolyLineHelper.MakeArc(
                    center, radius, endDegree, startDegree, DegreeIncrement, DegreeIncrement).ToList(),
                Filled = isFilled,
                Closed = false,
                Thickness = LineThickness,
                FillColor = color,
                StrokeColor = color
            };
        }

        private static PolyLine CreateLine(Point startPoint, Point endPoint, Color color, bool isFilled)
        {
            var points = new List<Point>();
            points.Add(startPoint);
            points.Add(endPoint);
            return new PolyLine
            {
                Points = points,
                Filled = isFilled,
                Closed = false,
                Thickness = LineThickness,
                FillColor = color,
                StrokeColor = color
            };
        }

        /// <summary>
        /// Pie slice: the arc points from startDegree to endDegree, then the center appended last,
        /// closed and filled. Closing runs from the center back to the arc start, so 0 to 90 gives
        /// a quarter disc.
        /// </summary>
        private static PolyLine CreateSector(Point center, double radius,
            double startDegree, double endDegree, Color color)
        {
            var retVal = new PolyLine
            {
                Points = PolyLineHelper.MakeArc(
                    center, radius, startDegree, endDegree,
                    DegreeIncrement, DegreeIncrement).ToList(),
                Filled = true,
                Closed = true,
                Thickness = LineThickness,
                FillColor = color,
                StrokeColor = color
            };

            retVal.Points.Add(center);

            return retVal;
        }
    }
}
