/*
 * Turns vector drawings into UDF entities: XAML Path markup, DXF files and SVG documents each
 * become a GroupEntity whose children are PolyPolyLineEntity objects built from PolyLine point
 * lists. Each reader parses geometry and colours first, may then recolour a single-colour drawing
 * through ApplyForegroundColor while leaving label-coloured shapes alone, and last stretches every
 * point with InscribeIntoBoundingBox. Sizing relies on GetBoundingRect and
 * GetBoundingBoxOfGroupEntity, which measure extents from the origin to the largest coordinates.
 * The GetUdfEntityFromXamlPath overloads choose the reader: one parses XAML from a path, the other
 * picks DXF or SVG by the file path and then sizes and places the group, using for SVG the box
 * adjusted to the drawing's aspect ratio.
 */
using PrintEngine.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows;
using PrintEngine.Logging;
using System.Linq;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Static conversion helpers; apart from the constant below, no state is kept between calls.
    /// </summary>
    public class Wmf2UdfConvertor
    {
        /// <summary>
        /// Tolerance on width/height ratios: a box whose ratio is within 0.005 of the drawing's is
        /// left as it is, so a drawing ratio of 2.0 and a box ratio of 2.004 cause no adjustment.
        /// </summary>
        private const double RatioEquivalentDifference = 0.005;

        /// <summary>
        /// Builds one PolyPolyLineEntity per Path element from its Data, Fill, FillRule, Stroke and
        /// StrokeThickness, then recolours and stretches the group to boundingBox. The reader is
        /// cast with as, so it must actually be an XmlTextReader; colorSetResult is always false on
        /// return.
        /// </summary>
        public static GroupEntity GetUdfEntityFromAdobeIllustratorXaml(XmlReader xmlreader, Color foreGroundColor, out bool colorSetResult, Rect boundingBox, Color labelColor)
        {
            // Collects the distinct fill strings of all Path elements; ApplyForegroundColor
            // recolours only when it holds at most one.
            var newColorsList = new ColorsList();
            var entity = new GroupEntity();
            var rdr = xmlreader as XmlTextReader;
            // Walks the whole document node by node; only elements whose local name is Path are
            // converted, whatever their prefix or nesting depth.
            while (rdr.Read())
            {
                var nType = rdr.NodeType;
                if (nType == XmlNodeType.Element)
                {
                    if (rdr.LocalName == "Path")
                    {
                        rdr.ReadAttributeValue();
                        // Attributes are read while the reader sits on the Path element; a missing
                        // attribute gives null.
                        var Data = rdr.GetAttribute("Data");

                        var Fill = rdr.GetAttribute("Fill");
                        var FillRule = rdr.GetAttribute("FillRule");
                        var Stroke = rdr.GetAttribute("Stroke");
                        var StrokeThickness = rdr.GetAttribute("StrokeThickness");
                        var strokeThicknessResult = 0.0;
                        // A missing or non-numeric StrokeThickness leaves strokeThicknessResult at
                        // 0, which GenerateUdfByPathData turns into its 0.0001 minimum thickness.
                        double.TryParse(StrokeThickness, NumberStyles.Float, CultureInfo.InvariantCulture, out strokeThicknessResult);

                        // Child property elements are searched only when the Path has content; a
                        // self-closing Path keeps its attribute values.
                        if (!rdr.IsEmptyElement)
                        {
                            // Reads forward until the Path's end tag, looking for Path.Fill or
                            // Path.Stroke property elements whose brush colour overrides the
                            // attribute value.
                            while (rdr.Read())
                            {
                                nType = rdr.NodeType;
                                if ((nType == XmlNodeType.EndElement) && (rdr.LocalName == "Path"))
                                    break;

                                if ((nType == XmlNodeType.Element) && (rdr.LocalName == "Path.Fill"))
                                {
                                    // The two reads step two nodes past the property element; the
                                    // colour is taken only when the node reached then is named
                                    // SolidColorBrush, and it replaces the Fill attribute value.
                                    rdr.Read();
                                    rdr.Read();
                                    if ((nType == XmlNodeType.Element) && (rdr.LocalName == "SolidColorBrush"))
                                    {
                                        Fill = rdr.GetAttribute("Color");
                                        // Leaving the loop here means at most one brush colour is
                                        // taken from child elements per Path; the outer loop then
                                        // carries on reading from this position.
                                        break;
                                    }
                                }
                                else if ((nType == XmlNodeType.Element) && (rdr.LocalName == "Path.Stroke"))
                                {
                                    rdr.Read();
                                    rdr.Read();
                                    if ((nType == XmlNodeType.Element) && (rdr.LocalName == "SolidColorBrush"))
                                    {
                                        Stroke = rdr.GetAttribute("Color");
                                        break;
                                    }
                                }
                            }
                        }

                        // Only the fill string is counted; stroke colours have no say in whether
                        // recolouring happens.
                        newColorsList.AddColor(Fill);

                        var aPath = new PolyPolyLineEntity();
                        // Any FillRule other than NonZero, compared without case, including a
                        // missing attribute, gives EvenOdd.
                        if (string.Compare(FillRule, "NonZero", StringComparison.CurrentCultureIgnoreCase) == 0)
                            aPath.FillRule = System.Windows.Media.FillRule.Nonzero;
                        else
                            aPath.FillRule = System.Windows.Media.FillRule.EvenOdd;

                        // Missing or empty Fill and Stroke become Transparent before conversion;
                        // any other string must be one ColorConverter accepts or ConvertFromString
                        // throws. labelColor is what GenerateUdfByPathData substitutes for a white
                        // fill.
                        aPath.PolyLines.AddRange(GenerateUdfByPathData(Data,
                                                                      (Color)System.Windows.Media.ColorConverter.ConvertFromString(!string.IsNullOrEmpty(Fill) ? Fill : "Transparent"),
                                                                       (Color)System.Windows.Media.ColorConverter.ConvertFromString(!string.IsNullOrEmpty(Stroke) ? Stroke : "Transparent"),
                                                                       strokeThicknessResult,
                                                                       labelColor).PolyLines);

                        // Each Path becomes its own child entity, so the group has one
                        // PolyPolyLineEntity per Path element.
                        entity.AddEntity(aPath);
                    }

                }

            }
            // Recolouring happens before scaling, and ApplyForegroundColor skips polylines whose
            // fill equals labelColor.
            colorSetResult = ApplyForegroundColor(entity, foreGroundColor, newColorsList, labelColor);
            // Stretches the points so the combined extent, measured from the origin, fills
            // boundingBox; x and y are scaled separately, so the drawing's aspect ratio is not
            // kept here.
            InscribeIntoBoundingBox(entity, boundingBox);

            colorSetResult = false;
            return entity;
        }

        /// <summary>
        /// This function convert the .dxf file to UDF format
        /// </summary>
        /// <param name="imagepath">Path of the image file</param>
        /// <param name="foreGroundColor">color in which the image should be rendered</param>
        /// <param name="colorSetResult">This will be updated to false after the function is executed</param>
        /// <param name="boundingBox">Rect area of the contents</param>
        /// <param name="labelColor">color of the label otherthan the fill color of the image</param>
        /// <returns>UDF converted as a Group Entity</returns>
        public static GroupEntity GetUdfEntityFromDXFFile(string imagepath, Color foreGroundColor, out bool colorSetResult, Rect boundingBox, Color labelColor)
        {
            var newColorsList = new ColorsList();
            var entity = new GroupEntity();
            // DXFToUdf reads the file and exposes the parsed polylines through PolylineList.
            var dxfconv = new DXFToUdf();

            var aPath = new PolyPolyLineEntity();
            List<PolyLine> Points = new List<PolyLine>();
            List<Color> bgColorList = new List<Color>();
            List<Color> fgColorList = new List<Color>();
            List<Boolean> filled = new List<Boolean>();
            List<Double> thickness = new List<Double>();

            Random randomGen = new Random();

            // The drawing is read only from imagepath.
            dxfconv.ReadFromFile(imagepath);
            // All DXF polylines go into a single PolyPolyLineEntity, in the order PolylineList
            // gives them.
            for (int i = 0; i < dxfconv.PolylineList.Count; i++)
            {
                for (int j = 0; j < dxfconv.PolylineList[i].Points.Count(); j++)
                {
                    // One debug log call per point, formatted as polyline index, then x and y.
                    ProxyLogger.Instance.DebugFormat("{0}:{1},{2}", i, dxfconv.PolylineList[i].Points[j].X, dxfconv.PolylineList[i].Points[j].Y);

                }
                aPath.AddPolyLine(dxfconv.PolylineList[i]);

            }
            Color backgroundColor = Colors.Black;
            Color polyColor = backgroundColor;
            // Even-odd filling leaves a hole where closed polylines overlap an even number of
            // times.
            aPath.FillRule = FillRule.EvenOdd;

            entity.AddEntity(aPath);
            // The DXF drawing is stretched to boundingBox separately in x and y; this method does
            // no aspect ratio adjustment and no recolouring.
            InscribeIntoBoundingBox(entity, boundingBox);
            colorSetResult = false;
            return entity;
        }

        /// <summary>
        /// This function convert the .svg file to UDF format
        /// </summary>
        /// <param name="imageData">Binary format of the image file</param>
        /// <param name="imagepath">Path of the image file</param>
        /// <param name="foreGroundColor">color in which the image should be rendered</param>
        /// <param name="colorSetResult">This will be updated to false after the function is executed</param>
        /// <param name="boundingBox">Rect area of the contents</param>
        /// <param name="labelColor">color of the label otherthan the fill color of the image</param>
        /// <param name="aspectAdjustedBoundingBox">Rect area of the contents that will be adjusted to maintain the aspect ratio of the content that is within the rect given in boundingbox.</param>
        ///  <param name="centerImageInBoundingBox">Indicates whether Contents should be centered in boundingBox</param>
        ///  <param name="MaintainImageAspectRatioLoadingIntoBoundingBox">Indicates whether Contents should maintain aspect ratio from boundingBox</param>
        /// <returns>UDF converted as a Group Entity</returns>
        public static GroupEntity GetUdfEntityFromSVGFile(byte[] imageData, string imagepath, Color foreGroundColor, out bool colorSetResult, Rect boundingBox, Color labelColor, out Rect aspectAdjustedBoundingBox, bool centerImageInBoundingBox, bool MaintainImageAspectRatioLoadingIntoBoundingBox, bool preventRecoloring = false)
        {
            // Parses SVG polyline, polygon and path elements into filled shapes. It fits the
            // target box to the aspect ratio of the shapes kept, then recolours the result when
            // at most one non-label colour is present.
            var newColorsList = new ColorsList();
            var entity = new GroupEntity();
            var aPath = new PolyPolyLineEntity();
            // This one PolyPolyLineEntity will hold every kept shape of the document, and
            // IsInGroup marks it as part of the group.
            aPath.IsInGroup = true;
            // Points and the four lists after it grow together, one entry per parsed shape, so
            // index i refers to the same shape in each.
            List<PolyLine> Points = new List<PolyLine>();
            List<Color> bgColorList = new List<Color>();
            List<Color> fgColorList = new List<Color>();
            List<Boolean> filled = new List<Boolean>();
            List<Double> thickness = new List<Double>();

            var doc = new XDocument();
            // Bytes take precedence: imagepath is read only when imageData is null.
            if (imageData != null)
            {
                var ms = new MemoryStream(imageData);
                doc = XDocument.Load(ms);

            }
            else
            {
                doc = XDocument.Load(imagepath);
            }
            var ns = doc.Root.Name.Namespace;
            // Every element is visited in document order and matched by local name only, so
            // namespace prefixes do not matter and nested groups are flattened; no transform or
            // group styling is read, so each shape uses its own attributes alone.
            var descendants = from descendant in doc.Descendants()
                              select descendant;
            foreach (var e in descendants)
            {
                var e_name = e.Name;
                var e_name_str = e_name.ToString();
                var e_localName = e_name.LocalName;

                // Polyline and polygon elements are parsed the same way and both become filled
                // shapes.
                if (e_localName == "polyline")
                {
                    string fillrule = null;
                    string fill = null;
                    string stroke = null;
                    string strokewidth_str = null;
                    string strokelinecap = null;
                    string strokemiterlimit = null;
                    string cliprule = null;
                    // Defaults are black fill, black stroke and width 0; they remain when the
                    // attribute is missing or comes after points.
                    double strokewidth = 0;
                    var backgroundColor = Colors.Black;
                    var polyColor = Colors.Black;
                    var strokeColor = Colors.Black;


                    var attributes = from r in e.Attributes()
                                     select r;
                    foreach (var attrib in attributes)
                    {
                        if (attrib.Name == "fill-rule")
                        {
                            fillrule = attrib.Value;

                        }
                        else if (attrib.Name == "fill")
                        {
                            fill = attrib.Value;

                            if (fill == "none")
                            {
                                // fill="none" takes the label colour, which keeps such shapes out
                                // of recolouring and out of the colour count further down.
                                polyColor = labelColor;
                            }

                            else
                            {
                                // The fill is read with the WPF colour converter, so "#rrggbb",
                                // short "#abc" and named colours are accepted. For example
                                // "#1A2B3C" gives R=0x1A, G=0x2B, B=0x3C. rgb() forms throw here.
                                polyColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(fill);
                            }

                        }
                        else if (attrib.Name == "stroke")
                        {
                            // The stroke is read with the WPF colour converter; "none" keeps the
                            // default stroke colour.
                            stroke = attrib.Value;
                            // Handle stroke
                            if (stroke != "none")
                                strokeColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(stroke);

                        }
                        else if (attrib.Name == "stroke-width")
                        {
                            strokewidth_str = attrib.Value;
                            strokewidth = Convert.ToDouble(strokewidth_str, CultureInfo.InvariantCulture);
                        }
                        else if (attrib.Name == "stroke-linecap")
                        {
                            strokelinecap = attrib.Value;

                        }
                        else if (attrib.Name == "stroke-miterlimit")
                        {
                            strokemiterlimit = attrib.Value;
                        }
                        else if (attrib.Name == "clip-rule")
                        {
                            cliprule = attrib.Value;
                            // Handle clip-rule
                        }
                        else if (attrib.Name == "points")
                        {
                            // The numbers are regrouped into "x,y" pairs whether they are
                            // separated by commas, spaces or both; a trailing unpaired number is
                            // ignored.
                            string pointsString = JoinCoordinatePairs(attrib.Value);
                            // After JoinCoordinatePairs each token is one "x,y" pair; "10,20 30
                            // 40" has become "10,20 30,40" by now.
                            string[] tokens = pointsString.Split(new char[] { ' ' });
                            PolyLine polyLine = null;
                            for (int j = 0; j < tokens.Count(); j++)
                            {
                                // Handle each token as needed
                                string xCoord = null;
                                string yCoord = null;
                                // Only the first two comma parts are used; a token without both
                                // leaves the pair unparsed and skipped, as happens with the single
                                // empty token of an empty points string.
                                string[] coordinates = tokens[j].Split(new char[] { ',' });
                                for (int k = 0; k < coordinates.Count(); k++)
                                {
                                    switch (k)
                                    {
                                        case 0:
                                            xCoord = coordinates[k];
                                            break;
                                        case 1:
                                            yCoord = coordinates[k];
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                if ((xCoord != null) && (yCoord != null))
                                {
                                    if (polyLine == null)
                                    {
                                        polyLine = new PolyLine();
                                    }
                                    // Coordinates are read with the invariant culture, so '.' is
                                    // the decimal point.
                                    var xValue = Convert.ToDouble(xCoord, CultureInfo.InvariantCulture);
                                    var yValue = Convert.ToDouble(yCoord, CultureInfo.InvariantCulture);

                                    var point = new System.Windows.Point(xValue, yValue);
                                    polyLine.Points.Add(point);
                                }
                            }
                            // Colours and stroke width are applied only if they appear before
                            // "points" in the attribute order; later attributes do not reach this
                            // polyline. If no pair parsed, there is no polyline to add.
                            if (polyLine == null)
                                continue;
                            polyLine.FillColor = polyColor;
                            polyLine.StrokeColor = strokeColor;
                            // Every polyline is marked filled even for fill="none"; its fill is
                            // then the label colour.
                            polyLine.Filled = true;
                            polyLine.Thickness = strokewidth;
                            // Appends to all five parallel lists in one step so their indexes stay
                            // aligned.
                            Points.Add(polyLine);
                            fgColorList.Add(polyColor);
                            bgColorList.Add(strokeColor);
                            filled.Add(true);
                            thickness.Add(strokewidth);
                            polyLine = null;
                        }
                    }
                }
                else if (e_localName == "polygon")
                {
                    // Same parsing as the polyline branch, giving identical shape settings.
                    string fillrule = null;
                    string fill = null;
                    string stroke = null;
                    string strokewidth_str = null;
                    string strokelinecap = null;
                    string strokemiterlimit = null;
                    string cliprule = null;
                    double strokewidth = 0;
                    var backgroundColor = Colors.Black;
                    var polyColor = Colors.Black;
                    var strokeColor = Colors.Black;


                    var attributes = from r in e.Attributes()
                                     select r;
                    foreach (var attrib in attributes)
                    {
                        if (attrib.Name == "fill-rule")
                        {
                            fillrule = attrib.Value;
                        }
                        else if (attrib.Name == "fill")
                        {
                            fill = attrib.Value;

                            if (fill == "none")
                            {
                                polyColor = labelColor;
                            }

                            else
                            {
                                polyColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(fill);
                            }

                        }
                        else if (attrib.Name == "stroke")
                        {
                            stroke = attrib.Value;

                            if (stroke != "none")
                                strokeColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(stroke);
                        }
                        else if (attrib.Name == "stroke-width")
                        {
                            strokewidth_str = attrib.Value;
                            strokewidth = Convert.ToDouble(strokewidth_str, CultureInfo.InvariantCulture);
                        }
                        else if (attrib.Name == "stroke-linecap")
                        {
                            strokelinecap = attrib.Value;

                        }
                        else if (attrib.Name == "stroke-miterlimit")
                        {
                            strokemiterlimit = attrib.Value;
                        }
                        else if (attrib.Name == "clip-rule")
                        {
                            cliprule = attrib.Value;
                            // Handle clip-rule
                        }
                        else if (attrib.Name == "points")
                        {
                            // As in the polyline branch, the numbers are regrouped into "x,y"
                            // pairs before they are parsed.
                            string pointsString = JoinCoordinatePairs(attrib.Value);
                            string[] tokens = pointsString.Split(new char[] { ' ' });

                            PolyLine polyLine = null;
                            for (int j = 0; j < tokens.Count(); j++)
                            {
                                // Handle each token as needed
                                string xCoord = null;
                                string yCoord = null;

                                string[] coordinates = tokens[j].Split(new char[] { ',' });
                                for (int k = 0; k < coordinates.Count(); k++)
                                {
                                    switch (k)
                                    {
                                        case 0:
                                            xCoord = coordinates[k];
                                            break;
                                        case 1:
                                            yCoord = coordinates[k];
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                if ((xCoord != null) && (yCoord != null))
                                {
                                    if (polyLine == null)
                                    {
                                        polyLine = new PolyLine();
                                    }
                                    var xValue = Convert.ToDouble(xCoord, CultureInfo.InvariantCulture);
                                    var yValue = Convert.ToDouble(yCoord, CultureInfo.InvariantCulture);

                                    var point = new System.Windows.Point(xValue, yValue);

                                    polyLine.Points.Add(point);

                                }
                            }
                            if (polyLine == null)
                                continue;
                            // Only colours and width from attributes that came before points reach
                            // this shape, as in the polyline branch.
                            polyLine.FillColor = polyColor;
                            polyLine.StrokeColor = strokeColor;
                            polyLine.Filled = true;
                            polyLine.Thickness = strokewidth;
                            Points.Add(polyLine);
                            fgColorList.Add(polyColor);
                            bgColorList.Add(strokeColor);
                            filled.Add(true);
                            thickness.Add(strokewidth);
                            polyLine = null;
                        }
                    }
                }
                else if (e_localName == "path")
                {

                    // Of this element's attributes, only d and fill change the result.
                    string fillRule = null;
                    string fill = null;
                    string stroke = null;
                    string strokeWidth = null;
                    string strokeLineCap = null;
                    string strokeMiterLimit = null;
                    string clipRule = null;
                    string d = null;
                    double strokeWidth_double = 0;
                    var backgroundColor = Colors.Black;
                    var polyColor = Colors.Black;
                    var strokeColor = Colors.Black;
                    bool newPolyLine = true;


                    var attributes = from r in e.Attributes()
                                     select r;
                    foreach (var attrib in attributes)
                    {
                        // newPolyLine is reset for every attribute, so in the filled list only the
                        // first subpath of a d attribute records true and later ones record false;
                        // every polyline still has Filled set to true.
                        newPolyLine = true;
                        if (attrib.Name == "d")
                        {


                            PolyLine polyLine = null;


                            // d is scanned character by character: each command branch moves i
                            // past what it consumed, and c remembers the last M, L, m or l letter.
                            d = attrib.Value;
                            bool equal_sign_read = false;
                            int number_chars = d.Count();
                            int i;
                            char c = ' ';
                            double x = 0;
                            double y = 0;
                            double x2 = 0;
                            double y2 = 0;
                            double startX = 0;
                            double startY = 0;
                            double cubic_bez_ctrl1_x = 0;
                            double cubic_bez_ctrl1_y = 0;
                            double cubic_bez_ctrl2_x = 0;
                            double cubic_bez_ctrl2_y = 0;
                            char k = ' ';
                            x = 0;
                            y = 0;
                            for (i = 0; i < number_chars; )
                            {
                                // k is the character at the scan position, expected to be a
                                // command letter, a space or a '-'.
                                k = d[i];
                                int commandCharIndex = i;
                                if (k == '-') // '-' means 'the previous command type with relative coordinates'
                                {
                                    // c starts as ' ', so a '-' before any M or L command is
                                    // handled like a space.
                                    k = c;
                                }
                                double thisnum = 0;
                                double thisnumy = 0;
                                switch (k)
                                {
                                    case 'L':
                                    case 'M':
                                    case 'l':
                                    case 'm':
                                        {
                                            // Spaces after the letter are skipped, so "M 10,20"
                                            // and "M10,20" read the same.
                                            int xStart = i + 1;
                                            while ((xStart < number_chars) && (d[xStart] == ' '))
                                                xStart++;
                                            int xEnd = xStart;
                                            // The x value ends at a comma, a space or a '-' that is
                                            // not its leading sign, for example "M10-5" gives x=10.
                                            // A path that ends straight after the x value is
                                            // treated as if a space followed it.
                                            while ((xEnd < number_chars) && (d[xEnd] != ',') && (d[xEnd] != ' ') && ((d[xEnd] != '-') || (xEnd == xStart)))
                                                xEnd++;
                                            // terminator is the character that ended x; past the
                                            // end of d it counts as a space.
                                            var terminator = xEnd < number_chars ? d[xEnd] : ' ';
                                            // xEnd is moved back onto the last character of x so
                                            // Substring covers xStart to xEnd inclusive; for
                                            // "M10,20" that is "10" at indexes 1 to 2.
                                            if (xEnd > xStart)
                                                xEnd--;
                                            var subString = d.Substring(xStart, xEnd - xStart + 1);
                                            thisnum = Convert.ToDouble(subString, CultureInfo.InvariantCulture);
                                            // y begins two characters after x's last character,
                                            // skipping one separator, or one after it when the
                                            // separator is the '-' that starts y: "M10,20" gives
                                            // yStart 4, and "M10-5" gives yStart 3 and y = -5.
                                            int yStart = xEnd + 2;
                                            if (terminator == '-')
                                            {
                                                // Strangely, the API doc for Substring says if startIndex = length, an exception will be raised, but if startIndex > length then  an empty string is returned
                                                yStart = xEnd + 1;
                                            }
                                            else
                                            {
                                                yStart = xEnd + 2;
                                            }
                                            int yEnd = yStart;
                                            if (yEnd < number_chars)
                                            {
                                                // y stops at the first character that is not a
                                                // digit, '.' or leading '-', so a following command
                                                // letter ends it; "L5,7H9" gives x = 5, y = 7 and
                                                // leaves i on the 'H'.
                                                while ((yEnd < number_chars) && (((d[yEnd] >= '0') && (d[yEnd] <= '9')) || (d[yEnd] == '.') || ((d[yEnd] == '-') && (yStart == yEnd))))
                                                    yEnd++;
                                                if (yEnd > yStart)
                                                    yEnd--;
                                            }
                                            else
                                            {
                                                // When no character is left for y, the last
                                                // character of d is read as y instead.
                                                yStart = number_chars - 1;
                                                yEnd = yStart;
                                            }
                                            subString = d.Substring(yStart, yEnd - yStart + 1);
                                            thisnumy = Convert.ToDouble(subString, CultureInfo.InvariantCulture);
                                            // Scanning resumes just after y, and c records this
                                            // command for later '-' repeats.
                                            i = yEnd + 1;
                                            c = k;
                                            break;
                                        }

                                    case 'H':
                                    case 'V':
                                    case 'h':
                                    case 'v':
                                        {
                                            // H and V take one number that begins right after the
                                            // letter, with no spaces skipped; "H25" gives 25.
                                            int valueStart = i + 1;
                                            int valueEnd = valueStart;
                                            while (valueEnd < number_chars)
                                            {
                                                if ((((d[valueEnd] >= '0') && (d[valueEnd] <= '9')) || (d[valueEnd] == '.') || ((d[valueEnd] == '-') && (valueStart == valueEnd))))
                                                    valueEnd++;
                                                else
                                                    break;
                                            }
                                            if (valueEnd > valueStart)
                                                valueEnd--;
                                            var subString = d.Substring(valueStart, valueEnd - valueStart + 1);
                                            thisnum = Convert.ToDouble(subString, CultureInfo.InvariantCulture);
                                            i = valueEnd + 1;
                                            break;
                                        }
                                    // Z consumes nothing in this switch; i is advanced in the next
                                    // one.
                                    case 'Z':
                                    case 'z':
                                        {
                                            break;
                                        }
                                    default:
                                        {
                                            // Any other letter, such as C, Q or A, is skipped with
                                            // the digits, '.', '-', ',' and repeats of itself that
                                            // follow, so curves add no points and leave the
                                            // position unchanged; numbers met without a letter are
                                            // skipped the same way.
                                            if (k != ' ')
                                            {
                                                while ((i < number_chars) && (((d[i] <= '9') && (d[i] >= '0')) || (d[i] == '.') || (d[i] == '-') || (d[i] == ',') || (d[i] == k)))
                                                    i++;
                                            }
                                            break;
                                        }
                                }
                                x2 = x;
                                y2 = y;



                                // Updates the current position: upper-case letters set it,
                                // lower-case ones add to it, so "M10,10 l5,0" ends at (15,10), and
                                // Z returns to the start of the current subpath.
                                switch (k)
                                {
                                    case 'M':
                                        x = thisnum; y = thisnumy; break;
                                    case 'm':
                                        x = x + thisnum; y = y + thisnumy; break;
                                    case 'L':
                                        x = thisnum; y = thisnumy; break;
                                    case 'l':
                                        x = x + thisnum; y = y + thisnumy; break;
                                    case 'V':
                                        y = thisnum; break;
                                    case 'v':
                                        y = y + thisnum; break; // setting or adjusting the y-coordinate
                                    case 'H':
                                        x = thisnum; break; // setting or adjusting the x-coordinate
                                    case 'h':
                                        x = x + thisnum; break;
                                    case 'Z':  // a moveto that closes the polygon
                                    case 'z':
                                        x = startX; y = startY; i++; break; // since this is no numbers involved in 'z',we increment i
                                    case ' ':
                                        i++; break;
                                    default:
                                        i++; break;
                                }
                                // Turns the new position into geometry: M or m starts a polyline,
                                // and the other drawing commands add a point to the current one.
                                switch (k)
                                {
                                    case 'M':
                                    case 'm':
                                        {
                                            // A move first closes off the previous subpath into
                                            // the parallel lists; fill and stroke both take
                                            // polyColor as it stands now, so a fill attribute
                                            // placed after d does not reach these shapes and they
                                            // stay black.
                                            if (polyLine != null)
                                            {
                                                polyLine.FillColor = polyColor;
                                                polyLine.StrokeColor = polyColor;
                                                polyLine.Filled = true;
                                                polyLine.Thickness = 0;
                                                Points.Add(polyLine);
                                                fgColorList.Add(polyColor);
                                                bgColorList.Add(polyColor);
                                                filled.Add(newPolyLine);
                                                newPolyLine = false;
                                                thickness.Add(1);
                                            }
                                        }
                                        {
                                            polyLine = new PolyLine();
                                            var point = new System.Windows.Point(x, y);

                                            polyLine.Points.Add(point);

                                            // The subpath start is remembered so that a later Z or
                                            // z can return to it.
                                            startX = x;
                                            startY = y;
                                        }
                                        break;


                                    case 'H':
                                    case 'L':
                                    case 'V':
                                    case 'Z':
                                    case 'h':
                                    case 'l':
                                    case 'v':
                                    case 'z':
                                        {
                                            // An L, H, V or Z before any M starts a polyline at
                                            // that point.
                                            if (polyLine == null)
                                            {
                                                polyLine = new PolyLine();
                                            }
                                            var point = new System.Windows.Point(x, y);

                                            // Z adds the start point again, so a closed subpath
                                            // ends where it began: "M0,0L10,0L10,10Z" gives (0,0),
                                            // (10,0), (10,10), (0,0).
                                            polyLine.Points.Add(point);
                                        }
                                        break;
                                    case ' ':
                                        break;

                                }


                            }
                            // The last subpath of d is flushed here, since no further M comes to
                            // flush it.
                            if (polyLine != null)
                            {
                                polyLine.FillColor = polyColor;
                                polyLine.StrokeColor = polyColor;
                                polyLine.Filled = true;
                                polyLine.Thickness = 0;
                                Points.Add(polyLine);
                                fgColorList.Add(polyColor);
                                bgColorList.Add(polyColor);
                                filled.Add(newPolyLine);
                                newPolyLine = false;
                                thickness.Add(1);
                                polyLine = null;

                            }

                        }
                        else if (attrib.Name == "fill")
                        {
                            fill = attrib.Value;

                            if (fill == "none")
                            {
                                polyColor = labelColor;
                            }

                            else
                            {
                                polyColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(fill);
                            }
                        }
                    }
                }
        }
            var fgColor = Colors.Black;
            var bgColor = Colors.Black;
            var phase = Colors.Black;

            // Shapes are kept only when their points vary in both x and y, which drops single
            // points and purely horizontal or vertical lines. Each parsed shape was created
            // together with its first point, so Points[i].Points[0] always exists.
            var scanLength = Points.Count();
            aPath.FillRule = FillRule.EvenOdd;
            for (int i = 0; i < scanLength; i++)
            {
                // If Polyline contains more than a single point, there is no way it is a silver dot
                var xCheck = Points[i].Points[0].X;
                var yCheck = Points[i].Points[0].Y;
                var xVaries = false;
                var yVaries = false;
                // The scan stops once both coordinates have been seen to change: (0,0),(5,0),(5,3)
                // is kept, while (0,0),(5,0),(9,0) is not.
                for (int j = 1; j < Points[i].Points.Count; j++)
                {
                    if (Points[i].Points[j].X != xCheck)
                    {
                        xVaries = true;
                        if (yVaries)
                            break;
                    }
                    if (Points[i].Points[j].Y != yCheck)
                    {
                        yVaries = true;
                        if (xVaries)
                            break;
                    }
                }
                if (xVaries && yVaries)
                {
                    // Kept shapes share aPath and therefore its even-odd fill rule.
                    aPath.AddPolyLine(Points[i]);
                }
            }
            // The group holds only this child, so the extent measured below is aPath's extent.
            entity.AddEntity(aPath);


            // The extent of the shapes kept, which InscribeIntoBoundingBox scales by, gives the
            // width/height ratio. For example a 200x100 drawing gives 2.0, and a 300x300 box
            // (ratio 1.0) then becomes 300x150 when the aspect ratio is kept.
            var keptExtent = GetBoundingBoxOfGroupEntity(entity);
            var w = keptExtent.Width;
            var h = keptExtent.Height;
            var boundingBoxRatio = w / h;
            var boundingBoxWidth = boundingBox.Width;
            var boundingBoxHeight = boundingBox.Height;

            // boundingBoxInverseRatio is the box's own width/height; the two ratios are compared
            // using the 0.005 tolerance.
            var boundingBoxInverseRatio = boundingBoxWidth / boundingBoxHeight;

            // Box wider than the drawing: the width shrinks to height times the drawing ratio. A
            // 400x100 box at left 0 with ratio 2.0 becomes 200 wide, and centring moves its left
            // edge to 200 - 100 = 100.
            if (boundingBoxInverseRatio > boundingBoxRatio + RatioEquivalentDifference)//w/h
            {
                // The box as given is kept so the adjusted one can be centred within it.
                var unAdjustedBoundingBox = boundingBox;
                if (MaintainImageAspectRatioLoadingIntoBoundingBox)
                {
                    boundingBox.Width = boundingBox.Height * boundingBoxRatio;
                    if (centerImageInBoundingBox)
                    {
                        boundingBox.Location = new System.Windows.Point(
                            (unAdjustedBoundingBox.Left + unAdjustedBoundingBox.Right) / 2 - boundingBox.Width / 2,
                            boundingBox.Top);

                    }

                }
            }
            else if (boundingBoxInverseRatio + RatioEquivalentDifference < boundingBoxRatio)
            {
                var unAdjustedBoundingBox = boundingBox;
                if (MaintainImageAspectRatioLoadingIntoBoundingBox)
                {
                    boundingBox.Height = boundingBox.Width / boundingBoxRatio;
                    if (centerImageInBoundingBox)
                    {
                        boundingBox.Location = new System.Windows.Point(
                            boundingBox.Left,
                            (unAdjustedBoundingBox.Top + unAdjustedBoundingBox.Bottom) / 2 - boundingBox.Height / 2);

                    }

                }
            }

            // Returned whether or not it changed: with
            // MaintainImageAspectRatioLoadingIntoBoundingBox false it equals the box passed in,
            // and centring applies only when the ratio is also kept.
            aspectAdjustedBoundingBox = boundingBox;


            // Distinct fills of every parsed shape, including shapes the filter above dropped,
            // counted without the label colour; fills red, red and label give a count of 1, so
            // recolouring can run.
            var colorList = new HashSet<Color>(fgColorList);
            var count = colorList.Count();
            if (colorList.Contains(labelColor))
                count--;
            // Recolouring needs zero or one non-label fill and preventRecoloring false.
            if (!preventRecoloring && count < 2)
            {

                // Any colour other than the two fully transparent values tested here is used
                // directly. newColorsList receives no entries in this method, so
                // ApplyForegroundColor's count check lets the recolouring run.
                if (foreGroundColor != System.Windows.Media.Color.FromScRgb(0, 0, 0, 0) && foreGroundColor != Colors.Transparent)
                    colorSetResult = ApplyForegroundColor(entity, foreGroundColor, newColorsList, labelColor);
                else
                {
                    // Defaults to the first shape's fill, then prefers a non-label colour so the
                    // label-coloured parts are not taken as the foreground. If no shape was
                    // parsed, the requested colour is kept.
                    foreGroundColor = fgColorList.Count > 0 ? fgColorList[0] : foreGroundColor;
                    // for sanitizing color in the image.
                    if (colorList.Count > 1)
                    {
                        if (colorList.Contains(labelColor))
                        {
                            // First cannot fail here: the set has more than one colour, contains
                            // the label colour, and holds fewer than two others, so exactly one
                            // non-label colour exists.
                            foreGroundColor = colorList.First(c => c != labelColor);
                        }
                    }
                    colorSetResult = ApplyForegroundColor(entity, foreGroundColor, newColorsList, labelColor);
                }
            }
            // Scaling comes after recolouring and uses the adjusted box; only its size matters
            // here, as InscribeIntoBoundingBox does not read the box position.
            InscribeIntoBoundingBox(entity, boundingBox);
            colorSetResult = false;
            return entity;
        }

        /// <summary>
        /// Regroups the numbers of a points list into "x,y" pairs separated by single spaces.
        /// </summary>
        private static string JoinCoordinatePairs(string points)
        {
            // Any mix of spaces, commas, tabs and line breaks separates numbers, and empty entries
            // vanish: "1,2  3\n4 5" gives "1,2 3,4", with the odd 5 dropped, and empty input gives
            // an empty string.
            var numbers = points.Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var pairs = new List<string>();
            for (int n = 0; n + 1 < numbers.Length; n += 2)
                pairs.Add(numbers[n] + "," + numbers[n + 1]);
            return string.Join(" ", pairs);
        }

        /// <summary>
        /// Counts distinct colour strings by their exact text, ignoring null, empty and "#ffffffff"
        /// in any case; two spellings of one colour, such as "#FF0000" and "#ff0000", count twice.
        /// </summary>
        class ColorsList
        {
            List<string> _colors = new List<string>();
            public void AddColor(string newColor)
            {
                if (String.IsNullOrEmpty(newColor))
                    return;

                if (string.Compare(newColor, "#ffffffff", StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    if (!_colors.Contains(newColor))
                        _colors.Add(newColor);
                }
            }
            public int Count
            {
                get
                {
                    return _colors.Count;
                }
            }

        }


        /// <summary>
        /// This function creates the redered UDF image by applying the foreground and background which is passed as Color format
        /// </summary>
        /// <param name="groupEntity"></param>
        /// <param name="foreGroundColor">color in which the image should be rendered</param>
        /// <param name="listOfColors"></param>
        /// <param name="labelColor">color of the label otherthan the fill color of the image</param>
        /// <returns>UDF converted as a Polypoly Line Entity</returns>
        static bool ApplyForegroundColor(GroupEntity groupEntity, Color foreGroundColor, ColorsList listOfColors, Color labelColor)
        {
            // More than one counted colour means a multi-colour drawing: nothing changes and false
            // is returned.
            if (listOfColors.Count > 1)
                return false;
            else
            {
                // Each child is treated as a PolyPolyLineEntity; fill and stroke both take the
                // foreground, and the label test is exact ARGB equality.
                foreach (var item in groupEntity.EntityList)
                {
                    PolyPolyLineEntity pItem = item as PolyPolyLineEntity;
                    foreach (var pItemPolyLine in pItem.PolyLines)
                    {
                        if (pItemPolyLine.FillColor != labelColor) // These geometry belongs to label
                        {
                            pItemPolyLine.FillColor = foreGroundColor;
                            pItemPolyLine.StrokeColor = foreGroundColor;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Applies the label specified by labelColor over areas on the image
        /// that have a pure white color i.e. FF FF FF.  
        /// </summary>
        /// <param name="groupEntity"></param>
        /// <param name="labelColor">color of the label otherthan the fill color of the image</param>
        /// <returns>UDF converted as a Polypoly Line Entity</returns>
        static bool ApplyLabelColorToWhite(GroupEntity groupEntity, Color labelColor) //pass the label color
        {
            // Only fills that are exactly opaque white match; the entity's BackColor is set once
            // any of its polylines matched, and true is returned in every case.
            foreach (var item in groupEntity.EntityList)
            {
                var pItem = item as PolyPolyLineEntity;
                foreach (var pItemPolyLine in pItem.PolyLines)
                {
                    if (pItemPolyLine.FillColor == Color.FromArgb(0xff, 0xff, 0xff, 0xff))
                    {
                        pItemPolyLine.FillColor = labelColor;
                        pItemPolyLine.StrokeColor = labelColor;
                        pItem.BackColor = Color.FromArgb(0xff, 0x00, 0x00, 0x00);  // Forcing to black
                    }
                }
            }

            return true;
        }

        static void InscribeIntoBoundingBox(GroupEntity groupEntity, Rect boundingBox)
        {
            // The extent comes from GetBoundingRect, which measures from the origin; the shapes'
            // points are stored relative to their top-left, so this is the drawing's own extent.
            var aRect = GetBoundingBoxOfGroupEntity(groupEntity);
            // Per-axis scale factors: a 200x100 extent into a 300x300 box gives 1.5 and 3.0, so
            // the point (200,100) becomes (300,300).
            var ratioX = boundingBox.Width / aRect.Width;
            var ratioy = boundingBox.Height / aRect.Height;

            foreach (var item in groupEntity.EntityList)
            {
                var pItem = item as PolyPolyLineEntity;
                foreach (var polyLine in pItem.PolyLines)
                {
                    for (int i = 0; i < polyLine.Points.Count; i++)
                    {
                        // System.Windows.Point is a struct, so each point is replaced with a
                        // scaled copy rather than changed in place.
                        polyLine.Points[i] = new System.Windows.Point(polyLine.Points[i].X * ratioX, polyLine.Points[i].Y * ratioy);
                    }
                }
                // Width and Height are recomputed from the scaled points as the largest x and y.
                var res = GetBoundingRect(pItem);
                pItem.Width = res.Width;
                pItem.Height = res.Height;
                // Position is scaled by the same factors but not moved into the box; boundingBox's
                // location is not used here.
                pItem.Position = new System.Windows.Point(pItem.Position.X * ratioX, pItem.Position.Y * ratioy);
            }
        }

        public static Rect GetBoundingBoxOfGroupEntity(GroupEntity groupEntity)
        {
            // Needs at least one child, since allBounds[0] is read unconditionally.
            var allBounds = new List<Rect>();
            foreach (var item in groupEntity.EntityList)
            {
                var pItem = item as PolyPolyLineEntity;
                allBounds.Add(GetBoundingRect(pItem));
            }
            var leftBoundary = allBounds[0].Left;
            var rightBoundary = allBounds[0].Right;
            var topBoundary = allBounds[0].Top;
            var bottomBoundary = allBounds[0].Bottom;
            // Union of the children's rects; each rect from GetBoundingRect starts at the origin,
            // so the result runs from (0,0) to the largest width and height.
            foreach (var bound in allBounds)
            {
                if (bound.Left < leftBoundary)
                    leftBoundary = bound.Left;
                if (bound.Right > rightBoundary)
                    rightBoundary = bound.Right;
                if (bound.Top < topBoundary)
                    topBoundary = bound.Top;
                if (bound.Bottom > bottomBoundary)
                    bottomBoundary = bound.Bottom;
            }
            return new Rect(leftBoundary, topBoundary, rightBoundary - leftBoundary, bottomBoundary - topBoundary);
        }

        static Rect GetBoundingRect(PolyPolyLineEntity polyPolyLineEntity)
        {
            Rect rectResult = new Rect();
            List<double> lstAllX = new List<double>();
            List<double> lstAllY = new List<double>();
            foreach (var item in polyPolyLineEntity.PolyLines)
            {
                for (int i = 0; i < item.Points.Count; i++)
                {
                    lstAllX.Add(item.Points[i].X);
                    lstAllY.Add(item.Points[i].Y);
                }
            }
            // Sorting puts the maximum last and only that maximum is used, so the rect sits at
            // (0,0) with size max x by max y; the smallest coordinates are not subtracted.
            lstAllX.Sort();
            lstAllY.Sort();
            // With no points the rect stays 0x0; a negative maximum would be refused by Rect's
            // Width and Height setters, which throw.
            if (lstAllX.Count >= 1)
                rectResult.Width = lstAllX[lstAllX.Count - 1];
            if (lstAllY.Count >= 1)
                rectResult.Height = lstAllY[lstAllY.Count - 1];

            return rectResult;
        }

        /// <summary>
        /// Builds one closed, filled polyline from space-separated "x,y" tokens; a token without a
        /// comma makes the index [1] throw.
        /// </summary>
        static PolyLine GenerateUdfByPolygonData(string data, Color fillColor, Color strokeColor)
        {
            PolyLine polyLine = new PolyLine();
            // The fixed 0.0001 thickness is the same minimum GenerateUdfByPathData uses when no
            // stroke thickness is given.
            polyLine.Thickness = 0.0001;
            polyLine.Filled = true;
            polyLine.Closed = true;
            polyLine.FillColor = fillColor;
            polyLine.StrokeColor = strokeColor;

            string[] dataValues = data.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Point point;
            PolyLine currentPolyLine = new PolyLine();
            for (int i = 0; i < dataValues.Length; i++)
            {
                string[] pointValues = dataValues[i].Split(',');
                point = new Point(Convert.ToDouble(pointValues[0], CultureInfo.InvariantCulture), Convert.ToDouble(pointValues[1], CultureInfo.InvariantCulture));
                polyLine.Points.Add(point);
            }
            return polyLine;
        }

        /// <summary>
        /// Same parsing, but each coordinate is divided by 3 and then by 96, so 576 becomes 2; no
        /// stroke colour is set.
        /// </summary>
        static PolyLine GenerateUdfByPolygonData(string data, Color fillColor, Rect boundingRect)
        {
            PolyLine polyLine = new PolyLine();
            polyLine.Thickness = 0.0001;
            polyLine.Filled = true;
            polyLine.Closed = true;
            polyLine.FillColor = fillColor;

            string[] dataValues = data.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Point point;
            PolyLine currentPolyLine = new PolyLine();
            for (int i = 0; i < dataValues.Length; i++)
            {
                string[] pointValues = dataValues[i].Split(',');
                point = new Point(Convert.ToDouble(pointValues[0], CultureInfo.InvariantCulture) / 3 / 96, Convert.ToDouble(pointValues[1], CultureInfo.InvariantCulture) / 3 / 96);
                polyLine.Points.Add(point);
            }
            return polyLine;
        }

        /// <summary>
        /// Generates polypolylineentity from datapath
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fillColor"></param>
        /// <param name="strokeColor"></param>
        /// <param name="strokeThickness"></param>
        /// <param name="backgroundColor"></param>
        /// <returns></returns>
        static PolyPolyLineEntity GenerateUdfByPathData(string data, Color fillColor, Color strokeColor, double strokeThickness, Color backgroundColor)
        {
            PolyPolyLineEntity polyPolyLineEntity = new PolyPolyLineEntity();
            // Tokens are split on spaces, commas and line breaks, and commands must stand alone as
            // upper-case M, L or Z. "M 96,192 L 192,192 Z" gives one closed polyline with points
            // (1,2) and (2,2), as each coordinate is divided by 96; a letter joined to its number,
            // such as "M96", is skipped as an unknown token.
            string[] dataValues = data.Split(new[] { ' ', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries);
            Point point;
            // Points from an L before the first M go into this initial polyline, which is not
            // added to the result.
            PolyLine currentPolyLine = new PolyLine();
            int i = 0;
            while (i < dataValues.Length)
            {
                if (dataValues[i] == "M")
                {
                    currentPolyLine = new PolyLine();
                    // A white fill is swapped for backgroundColor on both fill and stroke; the
                    // XAML reader passes its label colour here.
                    if (fillColor != Colors.White)
                    {
                        currentPolyLine.FillColor = fillColor;
                        currentPolyLine.StrokeColor = strokeColor;
                    }
                    else
                    {
                        currentPolyLine.FillColor = backgroundColor;
                        currentPolyLine.StrokeColor = backgroundColor;
                    }
                    // A transparent fill gives an outline-only, unfilled polyline.
                    currentPolyLine.Filled = currentPolyLine.FillColor != Colors.Transparent;

                    // M needs two numeric tokens after it; a short or non-numeric tail throws.
                    point = new Point(Convert.ToDouble(dataValues[i + 1], CultureInfo.InvariantCulture) / 96, Convert.ToDouble(dataValues[i + 2], CultureInfo.InvariantCulture) / 96);
                    currentPolyLine.Points.Add(point);
                    // Stroke thickness is divided by 95, so 1.9 gives 0.02; zero gives the 0.0001
                    // minimum.
                    currentPolyLine.Thickness = strokeThickness != 0 ? (strokeThickness / 95) : 0.0001;
                    // The polyline is added as soon as its M is read, so points from later L
                    // tokens still reach it.
                    polyPolyLineEntity.PolyLines.Add(currentPolyLine);


                    i += 3;
                }

                else if (dataValues[i] == "L")
                {
                    point = new Point(Convert.ToDouble(dataValues[i + 1], CultureInfo.InvariantCulture) / 96, Convert.ToDouble(dataValues[i + 2], CultureInfo.InvariantCulture) / 96);
                    currentPolyLine.Points.Add(point);

                    i += 3;
                }
                else if (dataValues[i] == "Z")
                {
                    // Z only marks the polyline closed; no point is added.
                    currentPolyLine.Closed = true;
                    i++;
                }
                else
                {
                    // Any other token, including lower-case commands and the numbers of
                    // unsupported commands, is skipped one at a time.
                    i++;
                }
            }
            return polyPolyLineEntity;
        }

        /// <summary>
        /// This function take cares of converting any type of vector image (.dxf or .svg) to UDF
        /// </summary>
        /// <param name="imageData">Binary format of the image file</param>
        /// <param name="imagePath">Path of the image file</param>
        /// <param name="foregroundColor">color in which the image should be rendered</param>
        /// <param name="backgroundColor">color of the label otherthan the fill color of the image</param>
        /// <param name="boundRect">Rect area of the contents that will be adjusted to maintain the aspect ratio of the content that is within the rect given in boundingbox.</param>
        ///  <param name="CenterImageInBoundingBox">Indicates whether Contents should be centered in boundingBox</param>
        ///  <param name="MaintainImageAspectRatioLoadingIntoBoundingBox">Indicates whether Contents should maintain aspect ratio from boundingBox</param>
        /// <returns>Returns the UDF converted as a Group Entity</returns>
        public static GroupEntity GetUdfEntityFromXamlPath(string imagePath, Color foregroundColor, Color backgroundColor, Rect boundRect)
        {
            // An Adobe Illustrator XAML file, read from its path.
            bool colorSetResult;
            // The reader is disposed when the using block ends, after the entity is built;
            // backgroundColor is passed on as the label colour.
            using (var xmlReader = XmlReader.Create(imagePath))
                return GetUdfEntityFromAdobeIllustratorXaml(xmlReader, foregroundColor, out colorSetResult, boundRect, backgroundColor);
        }

        public static GroupEntity GetUdfEntityFromXamlPath(byte[] imageData, string imagePath, Color foregroundColor, Color backgroundColor, Rect boundRect, bool CenterImageInBoundingBox, bool MaintainImageAspectRatioLoadingIntoBoundingBox, bool preventRecoloring = false)
        {
            bool aColorSetResult;
            // Any path containing the lower-case text "dxf" anywhere, such as in a folder name,
            // goes to the DXF reader, which reads the file from the path and not from imageData;
            // imagePath must therefore be non-null even when imageData is given.
            if (imagePath.Contains("dxf"))
            {
                var groupEntityFromXaml = GetUdfEntityFromDXFFile(imagePath, foregroundColor, out aColorSetResult, boundRect, backgroundColor);
                // IsChildDepended is cleared and the group takes the whole box's size; Position is
                // not set on this branch.
                groupEntityFromXaml.IsChildDepended = false;
                groupEntityFromXaml.Width = boundRect.Width;
                groupEntityFromXaml.Height = boundRect.Height;
                return groupEntityFromXaml;
            }
            else
            {
                Rect aspectAdjustedBoundingBox;
                var groupEntityFromXaml = GetUdfEntityFromSVGFile(imageData, imagePath, foregroundColor, out aColorSetResult, boundRect, backgroundColor, out aspectAdjustedBoundingBox,
                    CenterImageInBoundingBox, MaintainImageAspectRatioLoadingIntoBoundingBox, preventRecoloring);
                groupEntityFromXaml.IsChildDepended = false;
                // The group takes the size and top-left corner of the aspect-adjusted box, so a
                // centred drawing lands in the middle of boundRect.
                groupEntityFromXaml.Width = aspectAdjustedBoundingBox.Width;
                groupEntityFromXaml.Height = aspectAdjustedBoundingBox.Height;
                groupEntityFromXaml.Position = aspectAdjustedBoundingBox.TopLeft;
                return groupEntityFromXaml;
            }
        }
    }
}
