using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using ExportUDF;
using PrintEngine.UDF;
using Xunit;

namespace Preview.Tests
{
    public class SvgExporterTests
    {
        [Fact]
        public void GroupRotationTurnsItsMembersAboutTheGroupCentreAndLeavesTheirOwnRotation()
        {
            var member = new PolyPolyLineEntity();
            member.AddPolyLineByPoints(new List<Point> { new Point(1, 1), new Point(2, 1), new Point(2, 2) });
            member.Rotation = 30;
            var other = new PolyPolyLineEntity();
            other.AddPolyLineByPoints(new List<Point> { new Point(3, 3), new Point(4, 3), new Point(4, 4) });
            var group = new GroupEntity();
            group.AddEntity(member);
            group.AddEntity(other);
            group.Rotation = 90;
            var region = new Region();
            region.AddLabelEntity(group);
            var design = new Design();
            design.AddRegion(region);

            var stream = new SvgExporter().ExportToSvg(design, 3, 3, "#FFFFFF", "Portrait", "label");
            stream.Position = 0;
            string svg = new StreamReader(stream).ReadToEnd();

            Assert.Equal(30, member.Rotation);
            Assert.Contains("rotate(90, 240, 240)", svg);
            Assert.Contains("rotate(30, 144, 144)", svg);
        }

        [Fact]
        public void RotatedTextArtWithPolylinesOfDifferentThicknessTurnsEveryPath()
        {
            var textArt = new PolyPolyLineEntity();
            textArt.AddPolyLine(new PolyLine { Thickness = 0.01, Points = new List<Point> { new Point(1, 1), new Point(2, 1), new Point(2, 2) } });
            textArt.AddPolyLine(new PolyLine { Thickness = 0.02, Points = new List<Point> { new Point(2, 2), new Point(3, 2), new Point(3, 3) } });
            textArt.SetProperty<string>("TextArtTextKey", "AB");
            textArt.SetProperty<string>("TextArtFontFamilyKey", "Arial");
            textArt.Rotation = 30;
            var region = new Region();
            region.AddLabelEntity(textArt);
            var design = new Design();
            design.AddRegion(region);

            var stream = new SvgExporter().ExportToSvg(design, 4, 4, "#FFFFFF", "Portrait", "label");
            stream.Position = 0;
            string svg = new StreamReader(stream).ReadToEnd();

            Assert.Equal(2, Regex.Matches(svg, @"<path [^>]*transform=""rotate\(30, 192, 192\)").Count);
        }

        [Fact]
        public void UnderACommaDecimalCultureNumbersAreWrittenWithDots()
        {
            var shape = new PolyPolyLineEntity();
            shape.AddPolyLineByPoints(new List<Point> { new Point(1.5, 1), new Point(2, 1), new Point(2, 2) });
            shape.Rotation = 22.5;
            var region = new Region();
            region.AddLabelEntity(shape);
            var design = new Design();
            design.AddRegion(region);
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string svg;
            try
            {
                var stream = new SvgExporter().ExportToSvg(design, 2, 1.55, "#FFFFFF", "Portrait", "label");
                stream.Position = 0;
                svg = new StreamReader(stream).ReadToEnd();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Contains("width=\"148.8px\"", svg);
            Assert.Contains("d=\"M 144.00000 96.00000 L 192.00000 96.00000", svg);
            Assert.Contains("rotate(22.5, 168, 144)", svg);
        }
    }
}
