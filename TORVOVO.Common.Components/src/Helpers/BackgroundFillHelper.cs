using System;
using System.Linq;
using System.Windows.Media;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using ExtensionMethods = PrintEngine.Common.ExtensionMethods;

namespace TORVOVO.Common.Components.Helpers
{
    /// <summary>
    /// Helper class for managing background fill and zone colors during color payload operations.
    /// Handles temporary color resets for proper color management calculations.
    /// </summary>
    public class BackgroundFillHelper
    {
        /// <summary>
        /// Saves the current background and zone colors, then resets colors to proper defaults for inkjet printers.
        /// </summary>
        /// <param name="isInkjet">Whether the printer is an inkjet printer</param>
        /// <param name="editorSurface">The editor surface containing the current colors</param>
        /// <param name="prevBackgroundColor">Output: the saved background color</param>
        /// <param name="prevZone1Color">Output: the saved zone 1 color</param>
        /// <param name="prevZone2Color">Output: the saved zone 2 color</param>
        public static void SaveBackgroundColors(bool isInkjet, EditorSurface editorSurface, out Color prevBackgroundColor, out Color prevZone1Color, out Color prevZone2Color)
        {
            // Zone colours default to transparent so restore can tell they were never captured.
            prevZone1Color = Color.FromArgb(0, 0, 0, 0);
            prevZone2Color = Color.FromArgb(0, 0, 0, 0);

            if (isInkjet)
            {
                // Inkjet keeps the current colours; up to two zones are saved, and counts above
                // two save no zone colours.
                prevBackgroundColor = editorSurface.LabelDesign.Regions[0].BackColor;
                if (editorSurface.PartInfo.Zones.Count() == 1)
                {
                    prevZone1Color = editorSurface.PartInfo.Zones[0].BackColor;
                }
                else if (editorSurface.PartInfo.Zones.Count() == 2)
                {
                    prevZone1Color = editorSurface.PartInfo.Zones[0].BackColor;
                    prevZone2Color = editorSurface.PartInfo.Zones[1].BackColor;
                }
            }
            else
            {
                // Non-inkjet clears every zone to transparent and records white as the background,
                // without reading the current background.
                prevBackgroundColor = Colors.White;
                foreach (var zone in editorSurface.PartInfo.Zones)
                {
                    zone.BackColor = Color.FromArgb(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Restores the previously saved background and zone colors after calculation completes.
        /// </summary>
        /// <param name="editorSurface">The editor surface to restore colors to</param>
        /// <param name="prevZoneCount">The previous zone count</param>
        /// <param name="prevBackgroundColor">The saved background color</param>
        /// <param name="prevZone1Color">The saved zone 1 color</param>
        /// <param name="prevZone2Color">The saved zone 2 color</param>
        public static void RestoreBackgroundColors(EditorSurface editorSurface, int prevZoneCount, Color prevBackgroundColor, Color prevZone1Color, Color prevZone2Color)
        {
            int currentZoneCount = editorSurface.PartInfo.Zones.Count();

            // If previous color is transparent, set it to white to draw the zone backgrounds (and not transparent)
            prevZone1Color = prevZone1Color == Color.FromArgb(0, 0, 0, 0) ? Colors.White : prevZone1Color;
            prevZone2Color = prevZone2Color == Color.FromArgb(0, 0, 0, 0) ? Colors.White : prevZone2Color;

            // prevZoneCount is the zone count when the colours were saved; a count above two
            // restores no zones or region colour, though the surfaces are still recreated.
            switch (prevZoneCount)
            {
                case 0:
                    foreach (var zone in editorSurface.PartInfo.Zones)
                    {
                        zone.BackColor = prevBackgroundColor;
                    }

                    // The region background is only restored when there are no zones or every zone
                    // is printable.
                    if (currentZoneCount != 0 && editorSurface.PartInfo.Zones.Count(x => x.ZoneType == ZoneType.Printable) != currentZoneCount)
                    {
                        break;
                    }

                    editorSurface.LabelDesign.Regions[0].BackColor = prevBackgroundColor;
                    break;
                case 1:
                    foreach (var zone in editorSurface.PartInfo.Zones)
                    {
                        zone.BackColor = prevZone1Color;
                    }

                    if (currentZoneCount != 0 && editorSurface.PartInfo.Zones.Count(x => x.ZoneType == ZoneType.Printable) != currentZoneCount)
                    {
                        break;
                    }

                    editorSurface.LabelDesign.Regions[0].BackColor = prevZone1Color;
                    break;
                case 2:
                    if (currentZoneCount == 1)
                    {
                        editorSurface.PartInfo.Zones[0].BackColor = prevZone1Color;
                    }
                    else if (currentZoneCount == 2)
                    {
                        editorSurface.PartInfo.Zones[0].BackColor = prevZone1Color;
                        editorSurface.PartInfo.Zones[1].BackColor = prevZone2Color;
                    }

                    if (currentZoneCount != 0 && editorSurface.PartInfo.Zones.Count(x => x.ZoneType == ZoneType.Printable) != currentZoneCount)
                    {
                        break;
                    }

                    editorSurface.LabelDesign.Regions[0].BackColor = prevZone1Color;
                    break;
            }

            // Rebuilds the surfaces so the restored colours are drawn.
            editorSurface.RecreateLabelSurfaces();
        }
    }
}
