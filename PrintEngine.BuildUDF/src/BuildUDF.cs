using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using PrintEngine.UDF.Entities;
using PrintEngine.UDF.Logic;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.BuildUDF
{
    public static class BuildUDF
    {
        /// <summary>
        /// This is built with its defaults on first use, then shared by every overload called
        /// without a placement.
        /// </summary>
        private static LabelPlacementParam m_defaultlabelPlacement;
        private static LabelPlacementParam DefaultLabelPlacement
        {
            get
            {
                if (m_defaultlabelPlacement == null)
                {
                    m_defaultlabelPlacement = new LabelPlacementParam();
                    m_defaultlabelPlacement.SetDefaults();
                }
                return m_defaultlabelPlacement;
            }
        }

        /// <summary>
        /// Must use this method to create a region
        /// </summary>
        /// <returns>a region</returns>
        public static Region CreateNewRegion()
        {
            return new Region();
        }

        /// <summary>
        /// Create a default region, width and height are required to 
        /// create a region.
        /// </summary>
        /// <param name="width">region width</param>
        /// <param name="height">region height</param>
        /// <param name="region">region to be setup</param>
        public static void SetupDefaultRegion(double width, double height, Region region)
        {
            // This makes the region a single sub-label filling the whole region: one across, one
            // down, with no margins or gaps.
            region.Width = width;
            region.Height = height;
            region.PageProperties.LeftMargin = 0.0;
            region.PageProperties.TopMargin = 0.0;
            region.PageProperties.SubLabelWidth = width;
            region.PageProperties.SubLabelHeight = height;
            region.PageProperties.HorizontalQty = 1;
            region.PageProperties.VerticalQty = 1;
            region.PageProperties.HorizontalGap = 0.0;
            region.PageProperties.VerticalGap = 0.0;
            region.PageProperties.PageOrientation = PageOrientation.InvertedPortrait;
        }

        /// <summary>
        /// Creates a design and attaches a region to it.
        /// </summary>
        /// <param name="region">region to attach</param>
        /// <returns>the new design</returns>
        public static Design CreateNewDesign(Region region)
        {
            // The owner is set before the region is added, so the region already points at its
            // design once it is in the collection.
            Design mainDesign = new Design();
            region.OwnerDesign = mainDesign;
            mainDesign.Regions.Add(region);
            return mainDesign;
        }

        /// <summary>
        /// Create a text object
        /// </summary>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <param name="region">region where the text object should go</param>
        /// <param name="font">font</param>
        /// <param name="text">the preset text</param>
        /// <param name="isWrap">should auto wrap the text</param>
        /// <returns>the RichTextEntity</returns>
        public static RichTextEntity CreateText(Rect boundsRect, Region region, UdfFont font, string text, bool isWrap)
        {
            return CreateText(region, boundsRect, font, text, isWrap, DefaultLabelPlacement);
        }

        /// <summary>
        /// Create a text object
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <param name="font">font</param>
        /// <param name="text">the preset text</param>
        /// <param name="isWrap">should auto wrap the text</param>
        /// <param name="labelPlacement">label placement storage</param>
        /// <returns>the RichTextEntity</returns>
        public static RichTextEntity CreateText(Region region, Rect boundsRect, UdfFont font, string text, bool isWrap, LabelPlacementParam labelPlacement)
        {
            // The id selects which entity type the factory builds. If the factory returns
            // something that is not a RichTextEntity, null comes back unconfigured.
            RichTextEntity entity = EntityFactory.GetLabelObject(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66")) as RichTextEntity;
            if (entity != null)
            {
                // The parent region is assigned before Initialize, so initialisation runs with the
                // region already known.
                entity.ParentRegion = region;
                entity.Initialize();
                if (isWrap)
                {
                    entity.IsWrapText = true;
                }
                entity.Position = boundsRect.TopLeft;
                entity.Width = boundsRect.Width;
                entity.Height = boundsRect.Height;

                RichTextDocument doc = new RichTextDocument();
                doc.Font = font;
                doc.Text = text;

                entity.Value = doc;
            }
            return entity;
        }

        /// <summary>
        /// Append additional text to the existing text object
        /// </summary>
        /// <param name="textObject">object to append to</param>
        /// <param name="font">font of this additional text</param>
        /// <param name="text">additional text</param>
        /// <param name="onNewLine">add a new line for the new text or not</param>
        public static void AppendText(RichTextEntity textObject, UdfFont font, string text, bool onNewLine)
        {
            // With onNewLine false, the run is appended to the last paragraph, so at least one
            // paragraph must already exist.
            if (onNewLine)
            {
                RichTextParagraph paragraph = new RichTextParagraph();
                textObject.Value.Paragraphs.Add(paragraph);
            }
            RichTextRun run = new RichTextRun();
            run.Font = font;
            run.Text = text;
            textObject.Value.Paragraphs[textObject.Value.Paragraphs.Count - 1].Runs.Add(run);
        }

        /// <summary>
        /// Create a template text object
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <param name="font">font</param>
        /// <param name="text">the preset text</param>
        /// <param name="isWrap">should auto wrap the text</param>
        /// <param name="promptText">prompt text</param>
        /// <param name="labelPlacement">label placement storage</param>
        /// <returns>the RichTextEntity</returns>
        public static RichTextEntity CreateTemplateText(
            Region region,
            Rect boundsRect,
            UdfFont font,
            string text,
            bool isWrap,
            string promptText,
            LabelPlacementParam labelPlacement)
        {
            RichTextEntity entity = CreateText(region, boundsRect, font, text, isWrap, labelPlacement);
            // The same rich text entity is retagged with a different shape type id and given a
            // prompt. This is what distinguishes template text from plain text.
            entity.ShapeTypeId = new Guid("F69D13A3-48FB-4ABB-97D5-64414CC15B2B");
            TemplateObjectHelper.SetTemplatePrompt(entity, promptText);
            return entity;
        }

        /// <summary>
        /// Creates a polygon.
        /// </summary>
        /// <param name="bounds">polygon bounding rect</param>
        /// <param name="sides">number of sides</param>
        /// <param name="startAngle">start angle</param>
        /// <returns>polyline object</returns>
        public static PolyLine CreatePolygonLine(Rect bounds, int sides, double startAngle)
        {
            var line = new PolyLine();
            // The vertices are scaled to fill the bounds, because the inscribed polygon does not
            // reach every edge.
            line.Points.AddRange(GetPointOnEllipse(bounds, sides, startAngle, 0.0).ToList());
            line.Filled = false;
            line.ScaleToFit(bounds);

            // Zero width or height makes GetRadius compute 0/0, which is NaN. In that case the
            // polygon collapses to one point at the bounds location.
            bool isNaN = line.Points.Any(x => ((double.IsNaN(x.X)) || (double.IsNaN(x.Y))));
            if (isNaN)
            {
                // just draw a point, we should not be getting NaN points during the rendering thread
                return new PolyLine() { Points = { bounds.Location } };
            }
            return line;
        }

        /// <summary>
        /// Creates a polypolyline entity for polygon.
        /// </summary>
        /// <param name="bounds">polygon bounding rect</param>
        /// <param name="sides">number of sides</param>
        /// <param name="startAngle">start angle</param>
        /// <returns>polyline entity</returns>
        public static PolyPolyLineEntity CreatePolygonEntity(Rect bounds, int sides, double startAngle)
        {
            PolyPolyLineEntity ppl = new PolyPolyLineEntity();
            var line = CreatePolygonLine(bounds, sides, startAngle);
            ppl.PolyLines.Add(line);
            return ppl;
        }

        /// <summary>
        /// Create polygon geometry
        /// </summary>
        /// <param name="bounds">polygon bounding rect</param>
        /// <param name="sides">number of sides</param>
        /// <param name="startAngle">start angle</param>
        /// <param name="angleOffset">offset</param>
        /// <returns>the list of points</returns>
        private static System.Collections.Generic.IEnumerable<Point> GetPointOnEllipse(Rect bounds, int sides, double startAngle, double angleOffset)
        {
            // Polygon vertices are placed on the ellipse inscribed in the bounds, centred on the
            // bounds centre. The major axis lies along X when the bounds are wider than tall,
            // otherwise along Y.
            bool isHorizontalOriented = bounds.Width > bounds.Height;
            double semiMajorAxis = Math.Max(bounds.Width, bounds.Height) / 2.0;
            double semiMinorAxis = Math.Min(bounds.Width, bounds.Height) / 2.0;

            // This converts the step between vertices to radians. For 6 sides it is 60 degrees,
            // about 1.047. startAngle is added in radians as it stands, not in degrees.
            double angleStep = 360.0 / sides * Math.PI / 180.0;

            Point startPoint = new Point(bounds.X + bounds.Width / 2.0, bounds.Y + bounds.Height / 2.0);
            // sides of zero or less yields no points, since the loop never runs.
            for (int i = 0; i < sides; i++)
            {
                // angleOffset shifts the vertices by a fraction of one step. An offset of 0.5 puts
                // vertices halfway between those of offset 0.
                double currentAngle = (i + angleOffset) * angleStep + startAngle;
                double radius = GetRadius(semiMajorAxis, semiMinorAxis, currentAngle);
                yield return GetPoint(currentAngle, radius, startPoint, isHorizontalOriented);
            }
        }

        /// <summary>
        /// Get the point
        /// </summary>
        /// <param name="currentAngle">current angle</param>
        /// <param name="radius">radius</param>
        /// <param name="startPoint">start point</param>
        /// <param name="isHorizontalOriented">horizontal or not</param>
        /// <returns>the point</returns>
        private static Point GetPoint(double currentAngle, double radius, Point startPoint, bool isHorizontalOriented)
        {
            double x = radius * Math.Cos(currentAngle);
            double y = radius * Math.Sin(currentAngle);
            Point point = startPoint;
            if (isHorizontalOriented)
            {
                point.Offset(x, y);
            }
            else
            {
                // For tall bounds, x and y are swapped so the major axis runs vertically. Angle 0
                // then points along +Y instead of +X.
                point.Offset(y, x);
            }
            return point;
        }

        /// <summary>
        /// Get the radius
        /// </summary>
        /// <param name="semiMajorAxis">semiMajorAxis</param>
        /// <param name="semiMinorAxis">semiMinorAxis</param>
        /// <param name="angle">angle</param>
        /// <returns>the radius A * B / Sqrt((B * CosA)2 + (A * SinA)2)</returns>
        private static double GetRadius(double semiMajorAxis, double semiMinorAxis, double angle)
        {
            // This is the polar radius of an ellipse measured from its centre. For a = 100 and b =
            // 50 it is 100 at angle 0 and 50 at pi/2.
            return (semiMajorAxis * semiMinorAxis) / Math.Sqrt(Math.Pow(semiMinorAxis * Math.Cos(angle), 2) + Math.Pow(semiMajorAxis * Math.Sin(angle), 2));
        }

        /// <summary>
        /// Create a line
        /// </summary>
        /// <param name="region">region where the line should go</param>
        /// <param name="startPoint">starting point</param>
        /// <param name="endPoint">ending point</param>
        /// <returns>the new entity</returns>
        public static LineEntity CreateLine(Region region, Point startPoint, Point endPoint)
        {
            return MakeCoreEntities.CreateLine(region, startPoint, endPoint);
        }

        /// <summary>
        /// Create a line
        /// </summary>
        /// <param name="region">region where the line should go</param>
        /// <param name="startPoint">starting point</param>
        /// <param name="endPoint">ending point</param>
        /// <param name="labelPlacement">label placement storage</param>
        /// <returns>the new entity</returns>
        public static LineEntity CreateLine(Region region, Point startPoint, Point endPoint, LabelPlacementParam labelPlacement)
        {
            return MakeCoreEntities.CreateLine(region, startPoint, endPoint);
        }

        /// <summary>
        /// Create a rectangle
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the new entity</returns>
        public static RectangleEntity CreateRectangle(Region region, Rect boundsRect)
        {
            var re = MakeCoreEntities.CreateRectangle(region, boundsRect);
            // The rectangle is created and then explicitly added to the region using the default
            // placement.
            MakeCoreEntities.AddEntityToRegion(re, region);
            return re;
        }

        /// <summary>
        /// Create a rectangle
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <param name="labelPlacement">label placement storage</param>
        /// <returns>the new entity</returns>
        public static RectangleEntity CreateRectangle(Region region, Rect boundsRect, LabelPlacementParam labelPlacement)
        {
            var re = MakeCoreEntities.CreateRectangle(region, boundsRect);
            // This is the same as above, but the given placement is used when adding to the
            // region.
            MakeCoreEntities.AddEntityToRegion(re, region, labelPlacement);
            return re;
        }

        /// <summary>
        /// Create an image object in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <param name="imagePath">The image file path. e.g. c:\temp\Images\logo.jpg</param>
        /// <param name="stretchImage">The flag to decide if we should stretch image while resizing or not.</param>
        /// <returns>the image entity</returns>
        public static ImageEntity CreateImage(Region region, Rect boundsRect, string imagePath, bool stretchImage)
        {
            var ie = MakeCoreEntities.CreateImage(region, boundsRect, imagePath, stretchImage);
            MakeCoreEntities.AddEntityToRegion(ie, region);
            return ie;
        }

        /// <summary>
        /// Create an image object in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <param name="imagePath">The image file path. e.g. c:\temp\Images\logo.jpg</param>
        /// <param name="stretchImage">The flag to decide if we should stretch image while resizing or not.</param>
        /// <param name="labelPlacement">label placement storage</param>
        /// <returns>the image entity</returns>
        public static ImageEntity CreateImage(Region region, Rect boundsRect, string imagePath, bool stretchImage, LabelPlacementParam labelPlacement)
        {
            var ie = MakeCoreEntities.CreateImage(region, boundsRect, imagePath, stretchImage);
            MakeCoreEntities.AddEntityToRegion(ie, region, labelPlacement);
            return ie;
        }

        /// <summary>
        /// Create a polyline entity
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="polylines">list of polylines</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreatePolyPoly(Region region, System.Collections.Generic.List<PolyLine> polylines)
        {
            return CreatePolyPoly(region, polylines, DefaultLabelPlacement);
        }

        /// <summary>
        /// Create a polyline entity
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="polylines">list of polylines</param>
        /// <param name="labelPlacement">label placement storage</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreatePolyPoly(Region region, System.Collections.Generic.List<PolyLine> polylines, LabelPlacementParam labelPlacement)
        {
            return MakeCoreEntities.CreatePolyPoly(region, polylines, labelPlacement) as PolyPolyLineEntity;
        }

        /// <summary>
        /// Helper function for building polylines.
        /// </summary>
        /// <param name="points">list of points</param>
        /// <param name="fillColor">fill color. (ignored of filled is false)</param>
        /// <param name="outlineColor">outline color.</param>
        /// <param name="filled">is filled. (if false then the lines will be drawn with the outline color)</param>
        /// <returns>polyline</returns>
        /// <remarks>The figure will not be closed in this function</remarks>
        public static PolyLine BuildPolyHelper(System.Collections.Generic.List<Point> points, Color fillColor, Color outlineColor, bool filled)
        {
            // The points are copied in order. The figure is left open unless the caller sets
            // Closed.
            PolyLine poly = new PolyLine();
            foreach (Point p in points)
            {
                poly.Points.Add(p);
            }
            poly.StrokeColor = outlineColor;
            poly.FillColor = fillColor;
            poly.Filled = filled;
            return poly;
        }

        /// <summary>
        /// Builds the triangle polyline from a bounding rectangle.
        /// </summary>
        /// <param name="bounds">bounding rectangle</param>
        /// <returns>polyline that make up a triangle</returns>
        public static PolyLine BuildTrianglePolyline(Rect bounds)
        {
            // The apex is at the top centre and the base runs along the bottom edge, so the
            // triangle fills the bounds whatever their aspect ratio.
            return new PolyLine()
            {
                Points = 
                {
                    new Point(bounds.Left + bounds.Width/2.0, bounds.Top),
                    new Point(bounds.Left + bounds.Width, bounds.Top + bounds.Height),
                    new Point(bounds.Left, bounds.Top + bounds.Height)
                },
                Filled = false,
                Closed = true,
                Thickness = 0.01
            };
        }

        #region RoundCornerTriangle

        /// <summary>
        /// Builds a RoundedTriangles polyline from a bounding rectangle.
        /// </summary>
        /// <param name="bounds">bounding rectangle</param>
        /// <returns>polyline that make up a RoundedTriangles.</returns>
        public static PolyLine BuildRoundedTrianglePolyline(Rect bounds)
        {
            PolyLine poly = new PolyLine();

            Point midPoint = new Point(bounds.MiddleX(), bounds.MiddleY());

            // The corner rounding radius scales with width: a 180 wide bounds gives 10. The top
            // arc is drawn with twice this radius, centred two radii below the top edge.
            double roundRadius = bounds.Width * (1.0/18.0) ;

            Point lCorner = new Point(bounds.MiddleX(), bounds.Top + roundRadius * 2);

            Point rCornetInit = new Point(bounds.Left + bounds.Width / 2.0 - roundRadius, bounds.Top + roundRadius);
            Point rCorner = new Point(bounds.Left + bounds.Width / 2.0 + roundRadius, bounds.Top + roundRadius);

            // The arc's start and end angles are the directions from the arc centre to two points
            // one radius either side of the middle. The added 90 degrees turns those directions
            // into the angles MakeArc expects.
            double startAngle = Math.Atan2(rCornetInit.Y - lCorner.Y, rCornetInit.X - lCorner.X).RadiansToDegrees360() + 90;
            double endAngle = Math.Atan2(rCorner.Y - lCorner.Y, rCorner.X - lCorner.X).RadiansToDegrees360() + 90;

            System.Collections.Generic.IList<Point> arc = PolyLineHelper.MakeArc(lCorner, roundRadius * 2, startAngle, endAngle, 0.45d, 1.0);

            poly.Points.AddRange(arc);

            // This copy keeps the top corner's points untouched in poly while the copy is rotated
            // and scaled to form the right-hand corner.
            var rightArc = new System.Collections.Generic.List<Point>(arc);

            // Rotating the top corner 120 degrees about the bounds centre moves it to the lower
            // right corner of an equilateral layout.
            TransformExtensions.TransformPoints(new RotateTransform(120.0, midPoint.X, midPoint.Y), rightArc);
            var maxX = rightArc.Max(p => p.X);
            var maxY = rightArc.Max(p => p.Y);
            // This scale has no centre, so it acts about (0,0) on absolute coordinates. It
            // stretches the rotated corner so its farthest point reaches bounds.Right and
            // bounds.Bottom. Bounds starting at a non-zero origin are scaled from the origin as
            // well.
            var scaleXFactor = bounds.Right / maxX ;
            var scaleYFactor = bounds.Bottom / maxY ;
            TransformExtensions.TransformPoints(new ScaleTransform(scaleXFactor, scaleYFactor), rightArc);
            poly.Points.AddRange(rightArc);

            // This mirrors the right corner across the vertical line through the top arc's centre
            // to get the left corner. The points are added in reverse so the outline keeps walking
            // in one direction around the triangle.
            TransformExtensions.TransformPoints(new ScaleTransform(-1.0, 1.0, lCorner.X, lCorner.Y), rightArc);
            poly.Points.AddRange(Enumerable.Reverse(rightArc));

            poly.Filled = false;
            poly.Closed = true;
            poly.Thickness = 0.01;

            return poly;

        }
        /// <summary>
        /// Create a rounded traiangles shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the poly lines</returns>
        public static PolyPolyLineEntity CreateRoundedTriangleEntity(Region region, Rect boundsRect)
        {
            System.Collections.Generic.List<PolyLine> polyLines = new System.Collections.Generic.List<PolyLine>();
            polyLines.Add(BuildRoundedTrianglePolyline(boundsRect));
            // The factory id picks the shape type. ParentRegion must be set before Initialize, and
            // the outline is added afterwards.
            PolyPolyLineEntity polyLineEntity = EntityFactory.GetLabelObject(new Guid("77B2DA73-1FC1-4B19-BF01-D6AA30F42A6D")) as PolyPolyLineEntity;
            if (polyLineEntity != null)
            {
                polyLineEntity.ParentRegion = region;
                polyLineEntity.Initialize();
                PolyLine polyLine = BuildRoundedTrianglePolyline(boundsRect);
                polyLineEntity.AddPolyLine(polyLine);
            }
            return polyLineEntity;

        }

        #endregion
        /// <summary>
        /// Create a triangle shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateTriangleEntity(Region region, Rect boundsRect)
        {
            var polyLines = new System.Collections.Generic.List<PolyLine>();
            polyLines.Add(BuildTrianglePolyline(boundsRect));
            PolyPolyLineEntity polyLineEntity = EntityFactory.GetLabelObject(new Guid("62A6B413-AABA-4BEB-AEDB-157C2D4FC92C")) as PolyPolyLineEntity;
            if (polyLineEntity != null)
            {
                polyLineEntity.ParentRegion = region;
                polyLineEntity.Initialize();
                var polyLine = BuildTrianglePolyline(boundsRect);
                polyLineEntity.AddPolyLine(polyLine);
            }
            return polyLineEntity;
        }

        /// <summary>
        /// Builds the star polyline from a bounding rectangle.
        /// </summary>
        /// <param name="bounds">bounding rectangle</param>
        /// <returns>polyline that make up a star</returns>
        public static PolyLine BuildStarPolyline(Rect bounds)
        {
            // The star is fitted into a square of the shorter side at the bounds location, so it
            // is never stretched. The 5 arms, inner ratio and rotation are passed to StarHelper as
            // they stand.
            double min = Math.Min(bounds.Width, bounds.Height);
            return StarHelper.GetStarLine(new Rect(bounds.Location, new Size(min, min)), 5, 0.63d, Math.PI);
        }

        /// <summary>
        /// Create a star shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateStarEntity(Region region, Rect boundsRect)
        {
            var polyLines = new System.Collections.Generic.List<PolyLine>();
            polyLines.Add(BuildStarPolyline(boundsRect));
            PolyPolyLineEntity ppl = CreatePolyPoly(region, polyLines);
            // The shape type id is set after construction so the generic poly-poly entity is
            // recognised as a star.
            ppl.ShapeTypeId = new Guid("91A6BE04-8A46-4D05-8F0B-D96724889881");
            return ppl;
        }

        #region Seal
        /// <summary>
        /// Builds the Seal polyline from a bounding rectangle.
        /// </summary>
        /// <param name="bounds">bounding rectangle</param>
        /// <returns>polyline that make up Seal</returns>
        public static PolyLine BuildSealPolyline(Rect bounds)
        {
            // This is the same square fitting as the star, with 16 points and a smaller inner
            // ratio for a serrated seal edge.
            double min = Math.Min(bounds.Width, bounds.Height);
            return StarHelper.GetStarLine(new Rect(bounds.Location, new Size(min, min)), 16, 0.33d, Math.PI);
        }

        /// <summary>
        /// Create a Seal shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateSealEntity(Region region, Rect boundsRect)
        {
            var polyLines = new System.Collections.Generic.List<PolyLine>();
            polyLines.Add(BuildSealPolyline(boundsRect));
            PolyPolyLineEntity ppl = CreatePolyPoly(region, polyLines);
            // The shape type id is set so this entity is recognised as a seal rather than a plain
            // poly-poly.
            ppl.ShapeTypeId = new Guid("7876E665-BDC8-402B-956E-E7C2B93F08B7");
            return ppl;
        }

        #endregion

        #region Arrow

        public static PolyLine BuildArrowPolyline(Rect bounds, int angle)
        {
            // The angle is passed through to ArrowHelper unchanged. The style flags below are then
            // applied over whatever it returns.
            PolyLine pline = ArrowHelper.GetArrowLine(bounds, angle);
            pline.Filled = false;
            pline.Closed = true;
            pline.IsLineRounded = true;
            pline.Thickness = 0.01;
            return pline;
        }

        public static PolyLine BuildArrowPolyline(Rect bounds)
        {
            return BuildArrowPolyline(bounds, 0);
        }

        /// <summary>
        /// Create a arrow shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateArrowEntity(Region region, Rect boundsRect, int angle)
        {
            var ppl = EntityFactory.GetLabelObject(new Guid("1B5D2F3F-2967-4F5E-89E9-BCC2DEC25FCC")) as PolyPolyLineEntity;
            if (ppl != null)
            {
                ppl.ParentRegion = region;
                ppl.Initialize();
                ppl.AddPolyLine(BuildArrowPolyline(boundsRect, angle));
            }

            return ppl;
        }

        public static PolyPolyLineEntity CreateArrowEntity(Region region, Rect boundsRect)
        {
            return CreateArrowEntity(region, boundsRect, 0);
        }

        #endregion

        #region Circle

        public static PolyLine BuildCirclePolyline(Rect bounds)
        {
            return PolyLineHelper.MakeCircle(bounds);
        }

        /// <summary>
        /// Create a Circle shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateCircleEntity(Region region, Rect boundsRect, bool filled = false)
        {
            var ppl = EntityFactory.GetLabelObject(new Guid("42E4C69D-05E6-4fa1-9935-E4B3BDCD35F6")) as PolyPolyLineEntity;
            if (ppl != null)
            {
                ppl.ParentRegion = region;
                ppl.Initialize();
                var pline = BuildCirclePolyline(boundsRect);
                // The fill flag is applied after building, so the helper's own fill setting is
                // overridden.
                pline.Filled = filled;

                ppl.AddPolyLine(pline);
            }

            return ppl;
        }

        /// <summary>
        /// Builds the cross polyline from a bounding rectangle.
        /// </summary>
        /// <param name="bounds">bounding rectangle</param>
        /// <returns>polyline that make up a cross</returns>
        public static PolyLine BuildCrossPolyline(Rect bounds)
        {
            PolyLine poly = new PolyLine();
            // Each step is a quarter of the width or height. Each arm is half
            // the bounds wide, centred. For 100 x 80 bounds, the vertical bar spans x 25 to 75 and
            // the horizontal bar spans y 20 to 60.
            double quarterWidth = bounds.Width / 4.0;
            double quarterHeight = bounds.Height / 4.0;
            // There are twelve corners, walked clockwise from the top-left of the upper arm. The
            // last point comes back to the arm's inner corner, and Closed finishes the outline.
            poly.Points.Add(new Point(bounds.Left + quarterWidth, bounds.Top));
            poly.Points.Add(new Point(bounds.Left + quarterWidth * 3, bounds.Top));
            poly.Points.Add(new Point(bounds.Left + quarterWidth * 3, bounds.Top + quarterHeight));
            poly.Points.Add(new Point(bounds.Left + quarterWidth * 4, bounds.Top + quarterHeight));
            poly.Points.Add(new Point(bounds.Left + quarterWidth * 4, bounds.Top + quarterHeight * 3));
            poly.Points.Add(new Point(bounds.Left + quarterWidth * 3, bounds.Top + quarterHeight * 3));
            poly.Points.Add(new Point(bounds.Left + quarterWidth * 3, bounds.Top + quarterHeight * 4));
            poly.Points.Add(new Point(bounds.Left + quarterWidth, bounds.Top + quarterHeight * 4));
            poly.Points.Add(new Point(bounds.Left + quarterWidth, bounds.Top + quarterHeight * 3));
            poly.Points.Add(new Point(bounds.Left, bounds.Top + quarterHeight * 3));
            poly.Points.Add(new Point(bounds.Left, bounds.Top + quarterHeight));
            poly.Points.Add(new Point(bounds.Left + quarterWidth, bounds.Top + quarterHeight));
            poly.Filled = false;
            poly.Closed = true;
            poly.Thickness = 0.01;
            return poly;
        }

        /// <summary>
        /// Create a Cross shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateCrossEntity(Region region, Rect boundsRect)
        {
            var ppl = EntityFactory.GetLabelObject(new Guid("E1C551BA-305D-4561-8DED-171ECCD97F23")) as PolyPolyLineEntity;
            if (ppl != null)
            {
                ppl.ParentRegion = region;
                ppl.Initialize();
                var pline = BuildCrossPolyline(boundsRect);
                ppl.AddPolyLine(pline);
            }

            return ppl;
        }
        #endregion

        #region Diamond
        public static PolyLine BuildDiamondPolyline(Rect bounds)
        {
            PolyLine poly = new PolyLine();
            // The top point is repeated at the end in addition to setting Closed.
            poly.Points.Add(new Point(bounds.Left + bounds.Width / 2, bounds.Top));
            poly.Points.Add(new Point(bounds.Right, bounds.Top + bounds.Height / 2));
            poly.Points.Add(new Point(bounds.Left + bounds.Width / 2, bounds.Bottom));
            poly.Points.Add(new Point(bounds.Left, bounds.Top + bounds.Height / 2));
            poly.Points.Add(new Point(bounds.Left + bounds.Width / 2, bounds.Top));
            poly.Filled = false;
            poly.Closed = true;
            poly.Thickness = 0.01;
            return poly;
        }

        /// <summary>
        /// Create a Diamond shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateDiamondEntity(Region region, Rect boundsRect)
        {
            var ppl = EntityFactory.GetLabelObject(new Guid("278185D4-8DD1-4630-A917-D7E67B726543")) as PolyPolyLineEntity;
            if (ppl != null)
            {
                ppl.ParentRegion = region;
                ppl.Initialize();
                var pline = BuildDiamondPolyline(boundsRect);
                ppl.AddPolyLine(pline);
            }

            return ppl;
        }
        #endregion

        #region Ellipse
        public static PolyLine BuildEllipsePolyline(Rect bounds)
        {
            return PolyLineHelper.MakeEllipse(bounds);
        }

        /// <summary>
        /// Create a Ellipse shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateEllipseEntity(Region region, Rect boundsRect)
        {
            var ppl = EntityFactory.GetLabelObject(new Guid("B189B123-0199-4ECA-9824-A3EB05D939B4")) as PolyPolyLineEntity;
            if (ppl != null)
            {
                ppl.ParentRegion = region;
                ppl.Initialize();
                var pline = BuildEllipsePolyline(boundsRect);
                ppl.AddPolyLine(pline);
            }

            return ppl;
        }

        #endregion
        #region ProhibitedCircle
        /// <summary>
        /// Builds the Prohibited Circle polyline from a bounding rectangle.
        /// </summary>
        /// <param name="bounds">bounding rectangle</param>
        /// <returns>polyline that make up Prohibited Circle</returns>
        public static PolyLine BuildProhibitedCirclePolyline(Rect bounds)
        {
            PolyLine poly = new PolyLine();
            // The radius is half the shorter side, so the circle sits in the top-left of the
            // bounds. For bounds of 100 x 60 it has radius 30 and centre (Left + 30, Top + 30).
            double rad = Math.Min(bounds.Height / 2.0, bounds.Width / 2.0);
            Point upperLeftPoint = new Point(bounds.Left + rad, bounds.Top + rad);
            // Two half circles meet at 135 and 315 degrees. The second is reversed, so after the
            // first ends at 135 the path jumps straight to 315. That chord forms the diagonal bar
            // across the circle.
            poly.Points.AddRange(PolyLineHelper.MakeArc(upperLeftPoint, rad, 315, 135, 1, 1));
            poly.Points.AddRange(PolyLineHelper.MakeArc(upperLeftPoint, rad, 135, 315, 1, 1).Reverse());

            poly.Filled = false;
            poly.Closed = true;

            // bounds.Location is just a point version of a rect used to appease the general interface
            var ppl =  poly.Points.Any(x => ((double.IsNaN(x.X)) || (double.IsNaN(x.Y)))) ? new PolyLine() { Points = { bounds.Location } } : poly;
            ppl.IsLineRounded = true;
            return ppl;
        }
        /// <summary>
        /// Create a Prohibited Circle shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateProhibitedCircleEntity(Region region, Rect boundsRect)
        {
            var ppl = EntityFactory.GetLabelObject(new Guid("3DE89CB2-E954-4C73-B82B-6112C4E17824")) as PolyPolyLineEntity;
            if (ppl != null)
            {
                ppl.ParentRegion = region;
                ppl.Initialize();
                var pline = BuildProhibitedCirclePolyline(boundsRect);
                ppl.AddPolyLine(pline);
            }

            return ppl;
        }

        #endregion
        #region roundedRetangle
        /// <summary>
        /// Builds the rounded Retangle polyline from a bounding rectangle.
        /// </summary>
        /// <param name="bounds">bounding rectangle</param>
        /// <returns>polyline that make up rouned retangle</returns>
        public static PolyLine BuildrounderRetanglePolyline(Rect bounds)
        {
            // This is the same shape with a fixed corner radius of 0.1.
            return BuildRoundedRetanglePolyline(bounds, radius: 0.1);
        }
        /// <summary>
        /// Builds the rounded Retangle polyline from a bounding rectangle.
        /// </summary>
        /// <param name="bounds">bounding rectangle</param>
        /// <param name="radius">corner radius</param>
        /// <returns>polyline that make up rounded retangle</returns>
        public static PolyLine BuildRoundedRetanglePolyline(Rect bounds, double radius)
        {
            return PolyLineHelper.MakeRoundedRectangle(bounds, radius);
        }
        /// <summary>
        /// Create a Rounded Retangle shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <param name="radius">radius</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateRoundedRetangleEntity(Region region, Rect boundsRect, double radius)
        {
            var ppl = EntityFactory.GetLabelObject(new Guid("319EB7FC-6DF1-4B24-867E-E1A7C7209921")) as PolyPolyLineEntity;
            if (ppl != null)
            {
                ppl.ParentRegion = region;
                ppl.Initialize();
                var pline = BuildRoundedRetanglePolyline (boundsRect, radius);
                ppl.AddPolyLine(pline);
            }
            // The corner radius is stored on the entity under this key, so it can be read back
            // later.
            ppl.SetProperty("RoundeRectangleCornderRadiusKey", radius);
            return ppl;
        }
        /// <summary>
        /// Create a Rounded Retangle shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateRoundedRetangleEntity(Region region, Rect boundsRect)
        {
            return CreateRoundedRetangleEntity(region, boundsRect,0.1);
        }
        #endregion

        #region Square
        public static PolyLine BuildSquarePolyline(Rect bounds)
        {
            var poly = new PolyLine();
            double min;
            // The side is the shorter of width and height, anchored at the top-left. Bounds of 100
            // x 60 give a 60 x 60 square.
            if (bounds.Height < bounds.Width)
                min = bounds.Height;
            else
                min = bounds.Width;

            poly.Points.Add(new Point(bounds.Left, bounds.Top));
            poly.Points.Add(new Point(bounds.Left + min, bounds.Top));
            poly.Points.Add(new Point(bounds.Left + min, bounds.Top + min));
            poly.Points.Add(new Point(bounds.Left, bounds.Top + min));

            poly.Filled = false;
            poly.Closed = true;
            poly.Thickness = 0.01;

            return poly;
        }
        /// <summary>
        /// Create a Square shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateSquareEntity(Region region, Rect boundsRect)
        {
            var ppl = EntityFactory.GetLabelObject(new Guid("C01BD149-5545-42E4-B1BA-F1D6A3F9286B")) as PolyPolyLineEntity;
            if (ppl != null)
            {
                ppl.ParentRegion = region;
                ppl.Initialize();
                var pline = BuildSquarePolyline(boundsRect);
                ppl.AddPolyLine(pline);
            }

            return ppl;
        }
        #endregion

        /// <summary>
        /// Create a text art shape entity in a region using the specified font
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <param name="textArtText">text to draw</param>
        /// <param name="fontName">font</param>
        /// <param name="textArtType">art type</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateTextArt(Region region, Rect boundsRect, string textArtText, string fontName, TextArtType textArtType)
        {
            var entity = EntityFactory.GetLabelObject(new Guid("B12C7FD5-363B-4ffb-88FC-DA3EBA36F919"));
            FormattedText drawText = new FormattedText(
                textArtText, System.Globalization.CultureInfo.CurrentCulture, 
                FlowDirection.LeftToRight, 
                string.IsNullOrEmpty(fontName) ? null : new Typeface(fontName), 
                10, Brushes.Transparent);
            // Glyphs are built at size 10 and then scaled, so the size only affects outline
            // precision, not the final size. The geometry is anchored at the bottom-left of the
            // bounds.
            Geometry textGeometry = drawText.BuildGeometry(boundsRect.BottomLeft);
            // This maps the text outline's own size onto the bounds, independently in X and Y. The
            // scale has no centre, so it acts about (0,0) on the absolute coordinates.
            ScaleTransform scaleTransform = new ScaleTransform(boundsRect.Width / textGeometry.Bounds.Width, boundsRect.Height / textGeometry.Bounds.Height);
            PolyPolyLineEntity ppl = entity as PolyPolyLineEntity;
            if (ppl != null)
            {
                entity.ParentRegion = region;
                entity.Initialize();
                // The glyph outlines are flattened to straight segments with a very small relative
                // tolerance, so curves become many short line points. Only line and polyline
                // segments appear after flattening, which is why only those two types are read.
                var figures = textGeometry.GetFlattenedPathGeometry(0.0001, ToleranceType.Relative).Figures;
                foreach (var figure in figures)
                {
                    PolyLine pline = new PolyLine();
                    pline.Points.Clear();
                    pline.Points.Add(figure.StartPoint);
                    foreach (var segment in figure.Segments)
                    {
                        if (segment is System.Windows.Media.LineSegment)
                        {
                            System.Windows.Media.LineSegment ls = segment as System.Windows.Media.LineSegment;
                            pline.Points.Add(ls.Point);
                        }
                        else if (segment is System.Windows.Media.PolyLineSegment)
                        {
                            System.Windows.Media.PolyLineSegment pls = segment as System.Windows.Media.PolyLineSegment;
                            for (int i = 0; i < pls.Points.Count; i++)
                            {
                                pline.Points.Add(pls.Points[i]);
                            }
                        }
                    }
                    if (pline.Points.Count > 0)
                    {
                        // The repeated closing point is removed because Closed is set below, which
                        // joins the ends anyway.
                        if (pline.Points[0] == pline.Points[pline.Points.Count - 1])
                        {
                            pline.Points.RemoveAt(pline.Points.Count - 1);
                        }
                    }
                    TransformExtensions.TransformPoints(scaleTransform, pline.Points);
                    pline.Closed = true; pline.Filled = true; pline.Thickness = 0.01;
                    ppl.AddPolyLine(pline);
                }

                if (textArtType != TextArtType.None)
                {
                    // Both curves are filled by CreateTextartCurves through ref. They start empty
                    // so a failed call leaves nothing half built.
                    System.Collections.Generic.IList<Point> topCurve = new PointCollection();
                    System.Collections.Generic.IList<Point> bottomCurve = new PointCollection();
                    // CreateTextartCurves returns 0 on success, and only then is the text warped
                    // between the two curves. Any other result leaves the text straight and scaled
                    // to the bounds.
                    if (TextArtHelper.CreateTextartCurves(textArtType, boundsRect, ref topCurve, ref bottomCurve) == 0)
                    {
                        PolyPolyLineHelper.WarpTo2Curves(ppl, topCurve, bottomCurve, boundsRect);
                    }
                }
            }
            return ppl;
        }

        /// <summary>
        /// Create a text along arc shape entity in a region using the specified font
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="points">3 points describing the arc of the curve</param>
        /// <param name="sourceText">text to draw</param>
        /// <param name="fontName">font</param>
        /// <param name="fontHeight">font Height</param>
        /// <param name="justification">Y alignment</param>
        /// <param name="curveOrientation">is the text below or above the curve</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateTextOnArc(Region region, System.Collections.Generic.IList<Point> points,
               string sourceText, string fontName, double fontHeight, TextAlignment justification, TextOnCurveOrientation curveOrientation)
        {
            // get all 3 dots
            Point start = points[0].DotsToInches();
            Point secPoint = points[1].DotsToInches();
            Point lastPoint = points[2].DotsToInches();

            Point center = new Point(); double startAngle = 0.0;
            System.Collections.Generic.IList<Point> arc = null;
            var entity = EntityFactory.GetLabelObject(new Guid("220D10C6-7113-4949-AE8E-EEB6ABA03A37"));
            TextAlignment textAlignment = justification;


            int i = 0;
            //Here i am computing character widths 
            string sourceString = sourceText;

            // There is one advance per character, indexed by position in sourceString. Both layout
            // passes walk these arrays with the same index i.
            double[] characterWidths = new double[sourceString.Length];
            double[] characterFullWidths = new double[sourceString.Length];
            double curW = 0.0;
            FormattedText ft = null;
            var tFace = new Typeface(fontName);
            if (sourceString.Length > 0)
            {
                // Each prefix is measured rather than each single character, so the differences
                // include kerning and spacing between neighbours. If "AB" measures 0.75 and "A"
                // measures 0.4, B's advance is 0.35. curW ends as the full string width.
                do
                {
                    // fontHeight is in points and 72 points make an inch, so glyph sizes come out
                    // in the same inch units as the arc points converted above.
                    ft = new FormattedText(sourceString.Substring(0, i + 1), System.Globalization.CultureInfo.CurrentCulture,
                                           FlowDirection.LeftToRight, tFace, fontHeight / 72, Brushes.Transparent);
                    characterWidths[i] = ft.WidthIncludingTrailingWhitespace - curW;
                    characterFullWidths[i] = ft.WidthIncludingTrailingWhitespace;
                    curW = ft.WidthIncludingTrailingWhitespace;
                    i++;
                } while (i < sourceString.Length);
            }


            // ArcFrom3Points returns nonzero when it cannot fit an arc, for example when the three
            // points are collinear. The fallback is the open polyline start, second point, last
            // point, so text is still laid out along two straight legs.
            if (PolyLineHelper.ArcFrom3Points(start, secPoint, lastPoint, out center, out startAngle, out arc) != 0)
            {
                arc = new System.Collections.Generic.List<Point>();
                arc.Add(start);
                arc.Add(secPoint);
                arc.Add(lastPoint);

            }
            //We have arc points here 
            //Get the length 
            var curveLength = PolyLineHelper.CurveLength(arc);

            // This is the ratio of arc length to natural text width. A 2 in arc carrying 4 in of
            // text gives 0.5, so the text has to be squeezed. Empty text leaves curW at zero and
            // this ratio is not finite, but both loops are skipped, so nothing reads it.
            var extraNeeded = curveLength / curW;

            var pp = entity as PolyPolyLineEntity;
            if (pp != null)
            {
                entity.ParentRegion = region;
                entity.Initialize();
                i = 0;
                // Glyphs are built at the origin with the baseline at Y = 0. Their final place
                // comes only from the transform group.
                Point bLeft = new Point(0, 0); // just add 0 so it starts with baseline = 0 or Y=0

                double nW = 0.0; // offset of the string
                if (sourceString.Length > 0)
                {
                do
                {
                    ft = new FormattedText(sourceString.Substring(i, 1), System.Globalization.CultureInfo.CurrentCulture,
                                           FlowDirection.LeftToRight, tFace, fontHeight / 72, Brushes.Transparent);
                        // in inches

                    var geometry = ft.BuildGeometry(bLeft);
                    // Characters with no outline, such as spaces, produce empty bounds. They draw
                    // nothing but still advance nW below, so the gaps are kept.
                    bool drawNothing = geometry.Bounds.IsEmpty;

                    var dw = characterWidths[i];
                    if (!drawNothing)
                    {
                        // so  we need to find the center of the character
                        var rp = new Point(0, 0);
                        // This sets the pivot the glyph is hung on the curve by. Inside uses the
                        // baseline centre; otherwise it is the top centre of the glyph cell, since
                        // the geometry was built at (0,0).
                        if (curveOrientation == TextOnCurveOrientation.Inside)
                        {
                            rp = new Point(0, ft.Baseline); // Ignnoring minor height corrections in fonts

                        }
                        rp.X = dw / 2d;
                        // cp is this character's centre in the unsqueezed string, measured from
                        // the text start.
                        var cp = nW + dw / 2;
                        var fp = cp;

                        // The text is longer than the curve. Every character centre is scaled
                        // toward the start by the same factor, so the string exactly spans the
                        // curve and alignment is ignored. With factor 0.5, a centre at 1.0 in
                        // lands at 0.5 in.
                        if (extraNeeded < 1)
                        {
                            // no point in doing this.. its faster.
                            fp = cp * extraNeeded;
                        }
                        else
                        {
                            switch (textAlignment)
                            {
                                case TextAlignment.Left:
                                    {
                                        // wont need to do anything here. so just break
                                    }
                                    break;
                                case TextAlignment.Right:
                                    // This shifts every centre by the unused arc length
                                    // (curveLength - curW), so the last character ends at the end
                                    // of the curve.
                                    fp = cp + (curveLength - curW);
                                    break;

                                case TextAlignment.Center:
                                    // Half the unused length goes before the text, so the slack is
                                    // split evenly at both ends.
                                    fp = cp + (curveLength - curW) / 2;
                                    break;

                                // For Justify, the first character keeps its natural centre and
                                // the last is pushed to sit flush with the curve end. Centres in
                                // between are mapped linearly between those two anchors.
                                case TextAlignment.Justify: 
                                    if (i == 0)
                                        fp = cp;
                                    else if (i == sourceString.Length -1)
                                        fp = cp + (curveLength -curW);
                                    else
                                    {
                                        // Take widths 0.2, 0.4, 0.2 (curW 0.8) on a 2.0 arc. Then
                                        // L = 0.1, ts = 2.0 - 0.2 = 1.8 and td = 0.8 - 0.2 = 0.6.
                                        // The middle centre 0.4 maps to 0.1 + 1.8 * 0.3 / 0.6 =
                                        // 1.0. The last centre, 0.7 + 1.2 = 1.9, sits half its
                                        // width before the end.
                                        double L = characterWidths[0] / 2;
                                        double ts = curveLength - (L + characterWidths[sourceString.Length - 1] / 2);
                                        double td = curW - (L + characterWidths[sourceString.Length - 1] / 2);
                                        fp = L + ts* (cp - L)/td;
                                    }
                                    break;

                            }

                        }
                        //cp = start Point at which to fetch the point.
                        var percentagePoint = PolyLineHelper.PercentagePointOnCurve(arc, fp/curveLength);
                        var tangent = PolyLineHelper.TangentOnCurve(arc, fp/curveLength);
                        // The glyph is first rotated about its pivot by the tangent angle,
                        // converted from radians to degrees as RotateTransform expects. Then it is
                        // translated so the pivot lands on the curve point. The order of the group
                        // children matters: translating first would rotate the glyph about the
                        // wrong point.
                        var r = new RotateTransform(Math.Atan2(tangent.Y, tangent.X)*180/Math.PI, rp.X,rp.Y);
                        var t = new TranslateTransform(percentagePoint.X-rp.X, percentagePoint.Y - rp.Y);
                        var tg = new TransformGroup();
                        tg.Children.Add(r);tg.Children.Add(t); 

                        var figures = geometry.GetFlattenedPathGeometry(0.0001, ToleranceType.Relative).Figures;
                        foreach (var figure in figures)
                        {
                            PolyLine pline = new PolyLine();
                            pline.Points.Clear();
                            pline.Points.Add(figure.StartPoint);
                            foreach (var segment in figure.Segments)
                            {
                                if (segment is System.Windows.Media.LineSegment)
                                {
                                    System.Windows.Media.LineSegment ls = segment as System.Windows.Media.LineSegment;
                                    pline.Points.Add(ls.Point);
                                }
                                else if (segment is System.Windows.Media.PolyLineSegment)
                                {
                                    System.Windows.Media.PolyLineSegment pls = segment as System.Windows.Media.PolyLineSegment;
                                    for (int iPoint = 0; iPoint < pls.Points.Count; iPoint++)
                                    {
                                        pline.Points.Add(pls.Points[iPoint]);
                                    }
                                }
                            }
                            if (pline.Points.Count > 0)
                            {
                                // Flattened figures repeat the start point at the end. It is
                                // dropped because Closed is set below, which already joins the
                                // last point back to the first.
                                if (pline.Points[0] == pline.Points[pline.Points.Count - 1])
                                {
                                    pline.Points.RemoveAt(pline.Points.Count - 1);
                                }
                            }

                            TransformExtensions.TransformPoints(tg, pline.Points);

                            // notice without these , we will be in trouble
                            pline.Closed = true; pline.Filled = true; pline.Thickness = 0.01;
                            pp.AddPolyLine(pline);
                        }

                    }
      
                    // This advances by the natural advance even when the glyph drew nothing, so cp
                    // always measures from the start of the unsqueezed string.
                    nW += characterWidths[i];
                    i++;
                } while (i < sourceString.Length);
                }
                
            }

            return pp;
        }

        #region Arrows

        /// <summary>
        /// Builds the advanced arrow polyline from a bounding rectangle.
        /// </summary>
        /// <param name="bounds">bounding rectangle</param>
        /// <param name="arrowData">arrow head dimensions</param>
        /// <returns>polyline that make up an advanced arrow</returns>
        public static PolyLine BuildAdvancedArrowPolyline(Rect bounds, ArrowData arrowData)
        {
            // This is a right-pointing arrow. The shaft is inset by HeadWidth from the top and
            // bottom, and the head starts HeadLength before the right edge. For bounds
            // (0,0,100,40) with HeadWidth 10 and HeadLength 30, the shaft spans y 10 to 30 and x 0
            // to 70, and the tip is at (100,20).
            return new PolyLine()
            {
                Points = 
                {
                    new Point(bounds.Left, bounds.Bottom - arrowData.HeadWidth),
                    new Point(bounds.Left, bounds.Top + arrowData.HeadWidth),
                    new Point(bounds.Right - arrowData.HeadLength, bounds.Top + arrowData.HeadWidth),
                    new Point(bounds.Right - arrowData.HeadLength, bounds.Top),
                    new Point(bounds.Right, bounds.Top + bounds.Height / 2.0),
                    new Point(bounds.Right - arrowData.HeadLength, bounds.Bottom),
                    new Point(bounds.Right - arrowData.HeadLength, bounds.Bottom - arrowData.HeadWidth)
                },
                Filled = true,
                Closed = true,
                IsLineRounded = false,
                Thickness = .001
            };
        }

        /// <summary>
        /// Create a advanced arrow shape entity in a region
        /// </summary>
        /// <param name="region">region where the text object should go</param>
        /// <param name="boundsRect">bounding rectangle</param>
        /// <returns>the new entity</returns>
        public static PolyPolyLineEntity CreateAdvancedArrowEntity(Region region, Rect boundsRect, ArrowData arrowData)
        {
            // The factory id picks the advanced arrow type. ParentRegion is set before Initialize,
            // then the outline is added.
            var ppl = EntityFactory.GetLabelObject(new Guid("DED16C30-0089-450D-A63A-9FFCB1DDE14E")) as PolyPolyLineEntity;
            if (ppl != null)
            {
                ppl.ParentRegion = region;
                ppl.Initialize();
                ppl.AddPolyLine(BuildAdvancedArrowPolyline(boundsRect, arrowData));
            }

            return ppl;
        }

        #endregion

        public static PolyLine BuildEuropeanArrowPolyline(Rect bounds, double arrowWidth, double arrowHeight, double topMargin, System.Windows.Media.Color color, double thickness)
        {
            var points = new System.Collections.Generic.List<Point>();
            double y = 0d;
            double x = 0d;
            // This builds from a fixed origin at (0,0). The rounded back is a 230 to 310 degree
            // arc of radius topMargin, centred at half arrowHeight. The two remaining points form
            // the far edge at x = arrowWidth, and Closed joins them back to the arc.
            var curvePoints = PolyLineHelper.MakeArc(new Point(x + topMargin, y + arrowHeight / 2d), topMargin, 230, 310, 1, 10);
            points.AddRange(curvePoints);
            points.Add(new Point(x + arrowWidth, y));
            points.Add(new Point(x + arrowWidth, y + arrowHeight));

            return new PolyLine()
            {
                Points = points,
                Filled = false,
                Closed = true,
                StrokeColor = color,
                Thickness = thickness,
                IsLineRounded = true
            };
        }

        public static PolyPolyLineEntity CreateEuropeanArrowEntity(Region region, Rect boundsRect, double arrowWidth, double arrowHeight, double topMargin,
             System.Windows.Media.Color color, double thickness)
        {
            var ppl = EntityFactory.GetLabelObject(new Guid("DB2F95AB-B60D-4708-A8B3-2D4D35C5429D")) as PolyPolyLineEntity;
            if (ppl != null)
            {
                ppl.ParentRegion = region;
                ppl.Initialize();
                ppl.AddPolyLine(BuildEuropeanArrowPolyline(boundsRect, arrowWidth, arrowHeight, topMargin, color, thickness));
            }
            return ppl;
        }
    }
}
