// Written for the build: the installed ribbon as a printer's bidirectional data reports it (built by
// the printer services wrapper; read by the print page's ribbon mismatch checks).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using PrintEngine.PrinterServices;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// The ribbon installed in a printer.
    /// </summary>
    public class RibbonInfo
    {
        /// <summary>
        /// A ribbon whose panel lengths and colours are known.
        /// </summary>
        public RibbonInfo(IEnumerable<double> panelLengths, Collection<Color> panelColors, IBidirectionalInformation bidi)
            : this(bidi)
        {
            PanelLength = panelLengths.DefaultIfEmpty(PanelLength).First();
            RibbonColors = panelColors;
        }

        /// <summary>
        /// A ribbon known from its bidirectional data alone.
        /// </summary>
        public RibbonInfo(IBidirectionalInformation bidi)
        {
            Name = bidi.GetRibbonPartName();
            YNumber = bidi.GetRibbonYNumber();
            PanelLength = bidi.GetMultiColorRibbonPanelLength();
        }

        public string Name { get; private set; }

        public string YNumber { get; private set; }

        /// <summary>
        /// Length of one colour panel in inches: a label's content must fit in it.
        /// </summary>
        public double PanelLength { get; private set; }

        /// <summary>
        /// The panel colours, or null when unknown.
        /// </summary>
        public Collection<Color> RibbonColors { get; private set; }

        /// <summary>
        /// A ribbon with no more than one known panel colour.
        /// </summary>
        public bool IsMonochrome { get { return RibbonColors == null || RibbonColors.Count <= 1; } }
    }
}
