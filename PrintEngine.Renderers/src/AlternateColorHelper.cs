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

        /// <summary>The set with the ID, or null when there is none.</summary>
        public static AlternateColorSet GetAlternateColorSetById(Guid id)
        {
            return Sets.FirstOrDefault(set => set.Id == id);
        }
    }
}
