/*
 * Turns the first side of a label design into one SVG document and returns it as a stream.
 * ExportToSvg writes a header sized from the label size and orientation, then a full-size
 * background rectangle, then one named <g> per entity. The converter is chosen by entity type:
 * paths for polyline shapes and vectorised rich text, polygons for rectangles, lines for lines,
 * and base64 BMP images for barcodes and images. Groups are walked recursively, keeping only
 * polyline members and nested groups. The text is parsed as XML before it is saved, and any
 * unsupported entity type or orientation throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Security.Policy;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using System.Xml;
using System.IO;

namespace ExportUDF
{
    public class SvgExporter
    {
        /// <summary>
        /// The whole SVG is built as a string and only then parsed, so an exception from any entity
        /// or from the orientation produces no stream. height and width are in inches.
        /// backgroundColor is written as SVG fill text, and for barcodes and images it is also
        /// parsed by BrushConverter, so it must be valid in both.
        /// </summary>
        public Stream ExportToSvg(Design design, double height, double width, string backgroundColor, string outputOrientation, string labelName)
        {
            // The header is built first, so an unsupported orientation throws before any entity is
            // converted.
            string headerSVG = BuildHeaderSVG(design, height, width, outputOrientation, labelName);
            string backgroundSVG = BuildLabelBackgroundSVG(backgroundColor);
            StringBuilder stringBuilder = new StringBuilder();

            // Only FirstSide is exported. Snippets are appended in design order, which is also the
            // SVG paint order, so later entities draw over earlier ones.
            foreach (EntityBase labelEntity in design.FirstSide.LabelEntities)
            {
                labelEntity.Position.ToString();
                // Each converter gets a new builder as scratch space; the rectangle converter
                // appends without clearing, so it relies on this one being empty.
                StringBuilder pointStringBuilder = new StringBuilder();
                // Each converter either appends to or replaces the text it is given, so with this
                // empty start each "entitySnippet += Convert(..., entitySnippet)" below yields
                // exactly the converter's output.
                string entitySnippet = string.Empty;

                if (labelEntity is PolyPolyLineEntity)
                {
                    PolyPolyLineEntity polyPolyEntity = labelEntity as PolyPolyLineEntity;
                    // One polyline is treated as a shape. More than one is taken to be Text Art or
                    // Text On Arc, told apart by the string property key the entity carries.
                    if (polyPolyEntity.PolyLines.Count == 1)
                    {
                        string shapeId = polyPolyEntity.ShapeTypeId.ToString();
                        string entityId = polyPolyEntity.ID.ToString();
                        // WrapSnippetSVG takes name, desc, data in that order, so this text lands
                        // in the desc attribute of <g name="Hotshape">, and no data attribute is
                        // written.
                        string dataContent = $"ShapeTypeId = {shapeId}, Entity Id = {entityId}";

                        entitySnippet += ConvertPolyPolyEntityToSVG(polyPolyEntity, pointStringBuilder, entitySnippet);
                        entitySnippet = WrapSnippetSVG(entitySnippet, "Hotshape", dataContent, string.Empty);
                    }
                    else
                    {
                        // Text Art and Text On Arc will have a PolyPolyLineEntity with more than 1 polyline
                        string textContent = null;
                        string fontContent = null;
                        string descContent = null;

                        if (polyPolyEntity.ContainsStringPropertyKey("TextArtTextKey"))
                        {
                            descContent = "Text Art";
                            textContent = polyPolyEntity.GetStringProperty("TextArtTextKey");
                            fontContent = polyPolyEntity.GetStringProperty("TextArtFontFamilyKey");
                        }
                        else if (polyPolyEntity.ContainsStringPropertyKey("TextOnCurveTextKey"))
                        {
                            descContent = "Text On Arc";
                            textContent = polyPolyEntity.GetStringProperty("TextOnCurveTextKey");
                            fontContent = polyPolyEntity.GetStringProperty("TextOnCurveFontFamilyKey");
                        }
                        else
                        {
                            // A multi-polyline entity with neither key aborts the whole export,
                            // not just this entity.
                            throw new NotImplementedException(polyPolyEntity.GetType().FullName + " is not a supported type");
                        }

                        entitySnippet += ConvertPolyPolyEntityToSVG(polyPolyEntity, pointStringBuilder, entitySnippet);
                        // The description becomes the group name, the font family goes into desc
                        // and the text into data; a null font or text leaves that attribute out.
                        entitySnippet = WrapSnippetSVG(entitySnippet, descContent, fontContent, textContent);
                    }

                    stringBuilder.Append(entitySnippet);
                }

                else if (labelEntity is RectangleEntity)
                {
                    RectangleEntity rectEntity = labelEntity as RectangleEntity;
                    entitySnippet += ConvertRectangleEntityToSVG(rectEntity, pointStringBuilder, entitySnippet);
                    entitySnippet = WrapSnippetSVG(entitySnippet, "Rectangle", string.Empty, string.Empty);
                    stringBuilder.Append(entitySnippet);
                }

                else if (labelEntity is RichTextEntity)
                {
                    // The hint is the value while the outline is made, then set back, so the
                    // design keeps its hint text.
                    var hintText = (labelEntity as RichTextEntity).HintText;
                    (labelEntity as RichTextEntity).HintText = (labelEntity as RichTextEntity).Value.Clone();
                    RichTextEntity textEntity = labelEntity as RichTextEntity;
                    var textLength = textEntity.Value.DocumentEnd.Offset;
                    var labelEntityBounds = labelEntity.GetBounds();
                    var outline = RichTextRenderer.ConvertToVector(textEntity);
                    textEntity.HintText = hintText;
                    var outlineEntityBounds = outline.GetBounds();
                    // With the text entity's rotation on the outline, ConvertPolyPolyEntityToSVG
                    // writes a rotate transform about the outline's own centre.
                    outline.Rotation = labelEntity.Rotation;
                    // Both 100 and 0 mean no horizontal scaling; 80, for example, writes scale(0.8
                    // 1).
                    double expandCondensePercentage = textEntity.ExpandCondensePercentage;
                    entitySnippet += ConvertPolyPolyEntityToSVG(outline, pointStringBuilder, entitySnippet, expandCondensePercentage);
                    string textContent = textEntity.Value.Text.ToString();
                    string fontContent = textEntity.Value.Font.FontFamily.ToString();
                    entitySnippet = WrapSnippetSVG(entitySnippet, "Text", fontContent, textContent);
                    stringBuilder.Append(entitySnippet);
                }

                else if (labelEntity is BarcodeEntity)
                {
                    string barcodeType = (labelEntity as BarcodeEntity).BarcodeType.ToString();
                    // The barcode is drawn into a bitmap with backgroundColor as its brush and
                    // embedded as an image; its type name goes into desc.
                    entitySnippet += ConvertBarcodeOrImageEntityToSVG(labelEntity, pointStringBuilder, entitySnippet, backgroundColor);
                    entitySnippet = WrapSnippetSVG(entitySnippet, "Barcode", barcodeType, string.Empty);
                    stringBuilder.Append(entitySnippet);
                }

                else if (labelEntity is GroupEntity)
                {
                    GroupEntity groupEntity = labelEntity as GroupEntity;

                    // ParseGroupEntity writes the group's own rotation wrapper, so this outer
                    // wrapper carries no transform.
                    entitySnippet += ParseGroupEntity(groupEntity, entitySnippet, pointStringBuilder);
                    entitySnippet = WrapSnippetSVG(entitySnippet, "Group Entity", string.Empty, string.Empty);
                    stringBuilder.Append(entitySnippet);
                }
                else if (labelEntity is ImageEntity)
                {
                    entitySnippet += ConvertBarcodeOrImageEntityToSVG(labelEntity, pointStringBuilder, entitySnippet, backgroundColor);
                    entitySnippet = WrapSnippetSVG(entitySnippet, "Image", string.Empty, string.Empty);
                    stringBuilder.Append(entitySnippet);
                }

                else if (labelEntity is LineEntity)
                {
                    LineEntity lineEntity = labelEntity as LineEntity;
                    entitySnippet += ConvertLineEntityToSVG(lineEntity, pointStringBuilder, entitySnippet);
                    entitySnippet = WrapSnippetSVG(entitySnippet, "Line", string.Empty, string.Empty);
                    stringBuilder.Append(entitySnippet);
                }

                else
                {
                    // Any other entity type aborts the export, with the type's full name in the
                    // message.
                    throw new NotImplementedException(labelEntity.GetType().FullName + " is not a supported type");
                }
            }

            // The header opens the svg root element and leaves it open; it is closed only here.
            string entireSVG = $"{headerSVG}{backgroundSVG}{stringBuilder.ToString()} </svg>";
            XmlDocument xmlDocument = new XmlDocument();
            // LoadXml checks that the text is well-formed, so a stray quote or unescaped character
            // in any snippet throws XmlException here.
            xmlDocument.LoadXml(entireSVG);

            MemoryStream msSvg = new MemoryStream();
            // After Save the stream's position is at its end, so a caller sets Position to 0
            // before reading it.
            xmlDocument.Save(msSvg);

            return msSvg;
        }

        private string BuildLabelBackgroundSVG(string labelColor)
        {
            // A width and height of 100% cover the whole viewBox. The colour text goes in as
            // given, without escaping.
            return $" <g name=\"Background\" ><rect width=\"100%\" height=\"100%\" fill=\"{labelColor}\" fill-opacity=\"1.0\" /></g>";
        }

        private string BuildHeaderSVG(Design designFile, double labelHeight, double labelWidth, string outputOrientation, string name)
        {
            // {0} and {1} fill the width, height, viewBox and enable-background values in dots,
            // and {2} fills descr with the escaped design name.
            string headerSVG = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n                                        <svg version=\"1.1\"  xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" \r\n                                         x=\"0px\" y=\"0px\" width=\"{0}px\" height=\"{1}px\" viewBox=\"0 0 {0} {1}\" enable-background=\"new 0 0 {0} {1}\"\r\n                                        xml:space=\"preserve\" descr=\"{2}\">\r\n                                        ";

            // The name is escaped for a quoted attribute. It is passed as a Format argument, not
            // as part of the format string, so any braces in it are copied unchanged.
            var designName = SecurityElement.Escape(name);
            var labelWidthDots = labelWidth.InchesToDots();
            var labelHeightDots = labelHeight.InchesToDots();

            // Landscape swaps the axes: for a label 4 inches wide and 2 high, the SVG width gets
            // the 2-inch value in dots and the height gets the 4-inch value. Portrait keeps them.
            // Any other text, including null or other casing, throws.
            switch (outputOrientation)
            {
                case "Landscape":
                    {
                        headerSVG = string.Format(CultureInfo.InvariantCulture, headerSVG, labelHeightDots, labelWidthDots, designName);
                        break;
                    }
                case "Portrait":
                    {
                        headerSVG = string.Format(CultureInfo.InvariantCulture, headerSVG, labelWidthDots, labelHeightDots, designName);
                        break;
                    }
                default:
                    {
                        throw new NotImplementedException(outputOrientation + " is not supported");
                    }
            }

            return headerSVG;
        }

        private string WrapSnippetSVG(string entitySnippet, string nameContent, string descContent, string dataContent)
        {
            // The name is written unescaped, and every caller passes a fixed one. desc and data
            // are escaped and left out when null or empty: (s, "Text", "Arial", "A&B") gives <g
            // name="Text" desc="Arial" data="A&amp;B" > s </g>.
            string tagsWrapper = $"<g name=\"{nameContent}\" ";

            if (!string.IsNullOrEmpty(descContent))
            {
                tagsWrapper += $"desc=\"{SecurityElement.Escape(descContent)}\" ";
            }

            if (!string.IsNullOrEmpty(dataContent))
            {
                tagsWrapper += $"data=\"{SecurityElement.Escape(dataContent)}\" ";
            }

            tagsWrapper += $"> {entitySnippet} </g>";

            return tagsWrapper;
        }

        private string ConvertBarcodeOrImageEntityToSVG(EntityBase entity, StringBuilder stringBuilder, string entitySnippet, string labelColor)
        {
            stringBuilder.Clear();
            // BrushConverter parses the colour text, for example a colour name or a # form; text
            // it cannot parse throws here.
            var importedColor = (SolidColorBrush)new BrushConverter().ConvertFrom(labelColor);
            var entityRotation = entity.Rotation.ToString(CultureInfo.InvariantCulture);
            var rotation = entity.Rotation;

            // Sets the design entity's Rotation to 0 for the bitmap only, then restores it, so the
            // design is left as it was.
            entity.Rotation = 0;

            // The bitmap is made with Rotation at 0, and the rotation is added back below as an
            // SVG transform, so it is applied only once.
            var bitmap = BitmapExporter.ExportToBitmap(entity, importedColor, 96, true);
            entity.Rotation = rotation;

            // The image is encoded as BMP and embedded as base64 in a data URI that names no media
            // type.
            BitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            byte[] bit = null;

            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                bit = ms.ToArray();
            }

            var base64 = Convert.ToBase64String(bit);

            stringBuilder.Append("<image ");

            // The formatted text is compared, so only a value that formats as "0" skips the
            // transform. The centre is Position plus half the size: at (1, 1) with Width 2 and
            // Height 1, the image rotates about (2, 1.5) inches, converted to dots.
            if (!entityRotation.Equals("0"))
            {
                var rtX = entity.Position.X + (entity.Width / 2);
                var rtY = entity.Position.Y + (entity.Height / 2);

                stringBuilder.AppendFormat(CultureInfo.InvariantCulture, " transform=\"rotate({0} {1} {2})\" ", entityRotation, rtX.InchesToDots(), rtY.InchesToDots());
            }

            // x and y are written as InchesToDots returns them, while width and height are cut to
            // whole dots, so 2.7 is written as 2.
            stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                "x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" xmlns=\"http://www.w3.org/2000/svg\"  xmlns:xlink=\"http://www.w3.org/1999/xlink\" xlink:href=\"data:;base64,{4}\"",
                    entity.Position.X.InchesToDots(), entity.Position.InchesToDots().Y, (int)entity.Width.InchesToDots(),
                    (int)entity.Height.InchesToDots(), base64);

            entitySnippet += stringBuilder;
            entitySnippet += "/>";

            return entitySnippet;
        }

        /// <summary>
        /// Coordinates are Position plus each point, in inches, written through FormatNumber. Every
        /// polyline must hold at least one point, because Points[0] is read. The default
        /// textExpandCondensePercentage of 0 means no scaling.
        /// </summary>
        private string ConvertPolyPolyEntityToSVG(PolyPolyLineEntity polyPolyEntity, StringBuilder stringBuilder, string polygonSnippet, double textExpandCondensePercentage = 0)
        {
            Point entityPosition = polyPolyEntity.Position;
            string pathSnippet = string.Empty;

            PolyLine previousPolyLine = null;
            string tempPathSnippet = string.Empty;

            foreach (PolyLine polyLine in polyPolyEntity.PolyLines)
            {
                // Each polyline becomes one subpath: M to its first point, L to each later point,
                // and Z to close it. Points (0, 0) and (1, 0) at Position (1, 1) give M 96.00000
                // 96.00000 L 192.00000 96.00000 Z.
                stringBuilder.Clear();
                double startingX = polyLine.Points[0].X + entityPosition.X;
                double startingY = polyLine.Points[0].Y + entityPosition.Y;
                stringBuilder.Append("M " + FormatNumber(startingX) + " " + FormatNumber(startingY));

                List<Point> polyLinePoints = new List<Point>(polyLine.Points);
                // Removes the first point from a copy only, so the entity keeps all its points.
                polyLinePoints.RemoveAt(0);

                foreach (Point point in polyLinePoints)
                {
                    stringBuilder.Append(" L " + FormatNumber(entityPosition.X + point.X) + " " + FormatNumber(entityPosition.Y + point.Y));
                }

                stringBuilder.Append(" Z ");

                // Consecutive polylines with matching formatting share one <path> and add their
                // subpaths to its d data. On a change, the open path is closed with "/> and parked
                // in tempPathSnippet, and a new path starts with the new polyline's formatting.
                if (previousPolyLine == null)
                {
                    pathSnippet += $"<path {GetLineFormatting(polyLine)} d=\"{stringBuilder.ToString()} ";
                }
                else if (CompareFormatting(polyLine, previousPolyLine))
                {
                    pathSnippet += stringBuilder.ToString();
                }
                else
                {
                    pathSnippet += "\"/>";
                    tempPathSnippet += pathSnippet;
                    pathSnippet = $"<path {GetLineFormatting(polyLine)} d=\"{stringBuilder.ToString()} ";
                }

                previousPolyLine = polyLine;
            }

            // Closes the d attribute of the last path, which is still open.
            pathSnippet += "\" ";
            // The rotate and scale transform goes on every path of the entity, also when the
            // formatting changes between its polylines.
            string transform = string.Empty;

            // The rotation is about the centre (Position plus half of Width and Height). The scale
            // is the percentage over 100, and translate takes the centre x through FormatNumber,
            // so 80% with a centre 2 inches in gives scale(0.8 1) translate(192.00000).
            if (!polyPolyEntity.Rotation.Equals(0) || (textExpandCondensePercentage != 100 && textExpandCondensePercentage != 0))
            {
                // When rotation and scaling both apply, both go into the one quoted transform
                // value, the rotation first.
                transform += "transform=\"";
                if (!polyPolyEntity.Rotation.Equals(0))
                {
                    var rtX = polyPolyEntity.Position.X + (polyPolyEntity.Width / 2);
                    var rtY = polyPolyEntity.Position.Y + (polyPolyEntity.Height / 2);

                    transform += FormattableString.Invariant($"rotate({polyPolyEntity.Rotation}, {rtX.InchesToDots()}, {rtY.InchesToDots()}) ");
                }

                if (textExpandCondensePercentage != 100 && textExpandCondensePercentage != 0)
                {
                    var rtX = polyPolyEntity.Position.X + (polyPolyEntity.Width / 2);
                    textExpandCondensePercentage = textExpandCondensePercentage / 100;
                    transform += FormattableString.Invariant($"scale({textExpandCondensePercentage} 1) translate({FormatNumber(rtX)}) ");
                }

                transform += "\" ";

            }

            pathSnippet += transform + " />";

            // The runs closed in the loop end in "\"/>" and take the same transform there.
            polygonSnippet += tempPathSnippet.Replace("\"/>", "\" " + transform + "/>");
            // The last path goes after the parked ones, which keeps the polylines in order.
            polygonSnippet += pathSnippet;

            return polygonSnippet;
        }

        private string ConvertRectangleEntityToSVG(RectangleEntity rectangleEntity, StringBuilder stringBuilder, string polygonSnippet)
        {
            // The corners run top-left, top-right, bottom-right, bottom-left, so a 2 by 1 inch
            // rectangle at (1, 1) gives (1, 1), (3, 1), (3, 2), (1, 2) before conversion to dots.
            Point point1 = rectangleEntity.Position;

            Point point2 = default(Point);
            point2.X = point1.X + rectangleEntity.Width;
            point2.Y = point1.Y;

            Point point4 = default(Point);
            point4.X = point1.X;
            point4.Y = point1.Y + rectangleEntity.Height;

            Point point3 = default(Point);
            point3.X = point1.X + rectangleEntity.Width;
            point3.Y = point1.Y + rectangleEntity.Height;

            // stringBuilder is reused to keep from creating another new stringBuilder
            stringBuilder.Append(point1.X.InchesToDots().ToString(CultureInfo.InvariantCulture) + " " + point1.Y.InchesToDots().ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", " + point2.X.InchesToDots().ToString(CultureInfo.InvariantCulture) + " " + point2.Y.InchesToDots().ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", " + point3.X.InchesToDots().ToString(CultureInfo.InvariantCulture) + " " + point3.Y.InchesToDots().ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", " + point4.X.InchesToDots().ToString(CultureInfo.InvariantCulture) + " " + point4.Y.InchesToDots().ToString(CultureInfo.InvariantCulture));

            // The polygonSnippet argument is replaced here rather than appended to, so its
            // incoming text is dropped.
            polygonSnippet = $"<polygon points=\"{stringBuilder.ToString()}\" ";

            // Only a Rotation above 0 writes a rotate transform about the centre; zero and
            // negative values write none.
            if (rectangleEntity.Rotation > 0)
            {
                var rtX = rectangleEntity.Position.X + (rectangleEntity.Width / 2);
                var rtY = rectangleEntity.Position.Y + (rectangleEntity.Height / 2);

                polygonSnippet += FormattableString.Invariant($"transform=\"rotate({rectangleEntity.Rotation}, {rtX.InchesToDots()}, {rtY.InchesToDots()})\" ");
            }

            polygonSnippet += GetRectangleEntityFormatting(rectangleEntity);
            polygonSnippet += "/>";

            return polygonSnippet;
        }

        private string ConvertLineEntityToSVG(LineEntity lineEntity, StringBuilder stringBuilder, string entitySnippet)
        {
            string linesnippet = string.Empty;

            // Point1 and Point2 are used as given, without Position, and no rotation is written.
            // Substring(3) drops the first three characters of the colour text, so "#FF1A2B3C"
            // becomes #1A2B3C and the alpha pair is not carried.
            linesnippet = $" <line x1=\"{FormatNumber(lineEntity.Point1.X)}\" y1=\"{FormatNumber(lineEntity.Point1.Y)}\" x2=\"{FormatNumber(lineEntity.Point2.X)}\" y2=\"{FormatNumber(lineEntity.Point2.Y)}\" stroke-width=\"{FormatNumber(lineEntity.LineThickness)}\" stroke=\"#{lineEntity.ForeColor.ToString().Substring(3)}\" />";

            entitySnippet += linesnippet;

            return entitySnippet;
        }

        private string GetLineFormatting(PolyLine polyLine)
        {
            string lineFormat = string.Empty;

            // A filled polyline gets only an evenodd fill and no stroke. An unfilled one gets a
            // transparent fill and a stroke, with round joins when IsLineRounded is set.
            if (polyLine.Filled)
            {
                string fillColor = polyLine.FillColor.ToString().Substring(3);
                fillColor = "#" + fillColor;
                lineFormat = $"fill=\"{fillColor}\" fill-rule=\"evenodd\" ";
            }
            else
            {
                lineFormat = $"fill=\"transparent\" stroke=\"#{polyLine.StrokeColor.ToString().Substring(3)}\" stroke-width=\"{FormatNumber(polyLine.Thickness)}\" ";

                if (polyLine.IsLineRounded)
                {
                    lineFormat += "stroke-linejoin=\"round\" ";
                }
            }

            return lineFormat;
        }

        // specifics for reading rectangle entities
        private string GetRectangleEntityFormatting(RectangleEntity rectangleEntity)
        {
            string rectangleEntityFillBorder = string.Empty;

            // stroke-width is LineThickness in inches times 96, through FormatNumber. The colour
            // is trimmed with Substring(3), the same way as in the line converter.
            if (!string.IsNullOrEmpty(rectangleEntity.LineThickness.ToString()))
            {
                rectangleEntityFillBorder += $"stroke-width=\"{FormatNumber(rectangleEntity.LineThickness)}\" ";
            }

            var foreground = rectangleEntity.ForeColor.ToString().Substring(3);
            rectangleEntityFillBorder += $"stroke=\"#{foreground}\" ";

            // IsFilled chooses between a BackColor fill, trimmed the same way, and a transparent
            // one.
            if (rectangleEntity.IsFilled)
            {
                var fillColor = rectangleEntity.BackColor.ToString();
                fillColor = fillColor.Substring(3);

                rectangleEntityFillBorder += $"fill-rule=\"evenodd\" fill=\"#{fillColor}\" ";
            }
            else
            {
                rectangleEntityFillBorder += "fill=\"transparent\" ";
            }

            return rectangleEntityFillBorder;
        }

        /// <summary>
        /// Only PolyPolyLineEntity members and nested groups are exported; other member types are
        /// skipped without a message. Each member keeps its own rotation and is wrapped again, so
        /// each "Icon" group contains the icons that came before it. The group's rotation is a
        /// transform about the group centre around all its members, as the renderers draw it.
        /// </summary>
        private string ParseGroupEntity(GroupEntity groupEntity, string entitySnippet, StringBuilder stringBuilder)
        {
            foreach (EntityBase entityBase in groupEntity.EntityList)
            {
                // GetType() equality matches the exact type only, so subclasses of
                // PolyPolyLineEntity or GroupEntity are skipped here, unlike with the is checks in
                // ExportToSvg.
                if (entityBase.GetType() == typeof(PolyPolyLineEntity))
                {
                    PolyPolyLineEntity entity = entityBase as PolyPolyLineEntity;
                    entitySnippet = ConvertPolyPolyEntityToSVG(entity, stringBuilder, entitySnippet);
                    entitySnippet = WrapSnippetSVG(entitySnippet, "Icon", string.Empty, string.Empty);
                }
                else if (entityBase.GetType() == typeof(GroupEntity))
                {
                    GroupEntity entity = entityBase as GroupEntity;
                    // A nested group starts from an empty snippet, so its rotation wrapper covers
                    // only its own members before the result is appended.
                    entitySnippet += ParseGroupEntity(entity, string.Empty, stringBuilder);
                }
            }

            // Any rotation other than 0, negative included, wraps everything gathered so far in
            // one rotated <g>.
            if (!groupEntity.Rotation.Equals(0))
            {
                var rtX = groupEntity.Position.X + (groupEntity.Width / 2);
                var rtY = groupEntity.Position.Y + (groupEntity.Height / 2);

                entitySnippet = FormattableString.Invariant($"<g transform=\"rotate({groupEntity.Rotation}, {rtX.InchesToDots()}, {rtY.InchesToDots()})\"> {entitySnippet} </g>");
            }

            return entitySnippet;
        }

        private bool CompareFormatting(PolyLine polyLine, PolyLine previousPolyLine)
        {
            // Filled and IsLineRounded are not compared, so a polyline that differs only in those
            // joins the previous path and takes its formatting.
            if (polyLine.Thickness == previousPolyLine.Thickness && polyLine.FillColor == previousPolyLine.FillColor
                && polyLine.StrokeColor == previousPolyLine.StrokeColor)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes five decimals with a dot separator in any culture, so 1.25 becomes 120.00000.
        /// </summary>
        private string FormatNumber(double number)
        {
            // SVG does not automatically scale inches to 96 dpi. 
            return String.Format(CultureInfo.InvariantCulture, "{0:0.00000}", number * 96);
        }
    }
}
