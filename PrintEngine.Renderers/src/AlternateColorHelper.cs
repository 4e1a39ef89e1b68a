using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// A set of inks that an inkjet cartridge holds instead of the four process colours (for
    /// example red, yellow and black). A design made for the set may use only the colours the
    /// set can print; each ink has the colour it is shown in on screen.
    /// </summary>
    public class AlternateColorSet
    {
        private readonly List<Color> _displayColors;

        public AlternateColorSet(Guid id, string name, IEnumerable<Color> displayColors)
        {
            Id = id;
            Name = name;
            _displayColors = displayColors.ToList();
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>The screen colours of the set's inks, in ink order.</summary>
        public List<Color> GetAllDisplayColors()
        {
            return new List<Color>(_displayColors);
        }
    }

    /// <summary>
    /// The alternate colour sets that the cartridges come in, by ID.
    /// </summary>
    public static class AlternateColorHelper
    {
        /// <summary>The four process colours (cyan, magenta, yellow, black).</summary>
        public static readonly Guid FULLCOLOR_ID = new Guid("5b0f6d2e-8a3c-4e61-9d47-2c1f0a9e7b31");

        /// <summary>Red, yellow and black.</summary>
        public static readonly Guid SKITTLESRYK_ID = new Guid("c7e2a914-3f5d-4b08-a6c2-91d4e8f05a67");

        private static readonly AlternateColorSet[] Sets =
        {
            new AlternateColorSet(FULLCOLOR_ID, "CMYK", new[] { Colors.Cyan, Colors.Magenta, Colors.Yellow, Colors.Black }),
            new AlternateColorSet(SKITTLESRYK_ID, "RYK", new[] { Colors.Red, Colors.Yellow, Colors.Black })
        };

        /// <summary>
        /// True for the printers whose cartridges come in alternate colour sets: the Caltenor
        /// (J2000), the one printer that the print page maps a cartridge to a set for.
        /// </summary>
        public static bool PrinterSupportsAlternateColorSets(string printerDriverName)
        {
            return !string.IsNullOrEmpty(printerDriverName) && printerDriverName.IndexOf("J2000", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// True when a design of the colour type prints with the alternate colour set of the ID
        /// its file names: the type is the alternate colour and the ID is a Guid.
        /// </summary>
        public static bool UseAlternateColorSet(PrintEngine.Common.ColorType colorType, string alternateColorSetId)
        {
            return colorType == PrintEngine.Common.ColorType.AlternateColor && Guid.TryParse(alternateColorSetId, out _);
        }

        /// <summary>
        /// True when the entity shows a colour that the set cannot print: a pixel of an image, or
        /// the fore or back colour of any other entity. Transparent parts, white and the region's
        /// background count as unprinted. With fuzzy matching a colour within a small distance of
        /// an ink counts as that ink.
        /// </summary>
        public static bool EntityContainsUnsupportedColors(PrintEngine.UDF.Region region, PrintEngine.UDF.EntityBase entity, List<Color> alternateColors, Guid alternateColorSetId, bool useFuzzyMatching)
        {
            var inks = alternateColors ?? GetAlternateColorSetById(alternateColorSetId)?.GetAllDisplayColors() ?? new List<Color>();
            var background = region?.BackColor ?? Colors.White;
            Func<Color, bool> unsupported = color =>
                color.A >= 128 && !SameColor(color, Colors.White, false) && !SameColor(color, background, false)
                && !inks.Any(ink => SameColor(color, ink, useFuzzyMatching));

            if (entity is PrintEngine.UDF.ImageEntity image)
            {
                var bitmap = image.GetBitmapImage();
                if (bitmap == null)
                {
                    return false;
                }

                var pixels = new System.Windows.Media.Imaging.FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0);
                int stride = pixels.PixelWidth * 4;
                var data = new byte[stride * pixels.PixelHeight];
                pixels.CopyPixels(data, stride, 0);
                var seen = new HashSet<int>();
                for (int i = 0; i < data.Length; i += 4)
                {
                    var color = Color.FromArgb(data[i + 3], data[i + 2], data[i + 1], data[i]);
                    if (seen.Add(BitConverter.ToInt32(data, i)) && unsupported(color))
                    {
                        return true;
                    }
                }

                return false;
            }

            return entity != null && (unsupported(entity.ForeColor) || unsupported(entity.BackColor));
        }

        private static bool SameColor(Color a, Color b, bool fuzzy)
        {
            int dr = a.R - b.R, dg = a.G - b.G, db = a.B - b.B;
            return fuzzy ? dr * dr + dg * dg + db * db <= 48 * 48 : dr == 0 && dg == 0 && db == 0;
        }

        /// <summary>The set with the ID, or null when there is none.</summary>
        public static AlternateColorSet GetAlternateColorSetById(Guid id)
        {
            return Sets.FirstOrDefault(set => set.Id == id);
        }
    }
}
