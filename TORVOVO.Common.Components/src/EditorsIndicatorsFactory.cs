/*
 * Supplies the icon bytes and three button colors that mark an editor, keyed by editor id.
 * GetWellKnownAppsIndicator matches a fixed set of ids, loads a PNG packed in this assembly and
 * picks colors; any other id yields null there. When that happens, both public methods fall back
 * to the icon the host registered for that id. CreateBoundObjectIndicator returns the full
 * indicator info, while CreateIconForEditorId returns only image bytes, framing a well-known icon
 * in its background color.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Link360.Common;
using TORVOVO.Core;
using TORVOVO.Presentation;
using TORVOVO.ShellAppCommunication.AddInView;
using PrintEngine.Printing;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.DataAdapters.CommonDataAdapters.SerializedCounterAdapter;
using Color = System.Windows.Media.Color;

namespace TORVOVO.Common.Components
{
    public static class EditorsIndicatorsFactory
    {
        /// <summary>
        /// Returns the well-known indicator when the id matches one. Otherwise it returns a new
        /// info whose Icon comes from the host and whose colors are fixed; that Icon is null when
        /// the host has no icon for the id, so callers must handle a missing image.
        /// </summary>
        public static EditorIndicatorInfo CreateBoundObjectIndicator(
            string editorId,
            string subType = null,
            UdfDataScheme dataScheme = null)
        {
            var info = GetWellKnownAppsIndicator(editorId, subType, dataScheme);

            if (info == null)
            {
                // The fallback background has the same value as HOVER_EFFECT_BLUE, and the over
                // and pressed values match those the AssetApp case uses.
                info = new EditorIndicatorInfo
                {
                    Icon = GetHostIcon(editorId),
                    ButtonBackground = Color.FromArgb(255, 0, 39, 118),
                    ButtonOverBackground = Color.FromArgb(255, 239, 189, 37),
                    ButtonPressedBackground = Color.FromArgb(255, 219, 169, 26)
                };
            }

            return info;
        }

        /// <summary>
        /// Unlike CreateBoundObjectIndicator, this returns image bytes only. For an unknown id
        /// these are the host's bytes unchanged, or null if it has none; a well-known icon is
        /// re-encoded as a PNG framed in its button background.
        /// </summary>
        public static byte[] CreateIconForEditorId(
            string editorId,
            string subType = null,
            UdfDataScheme dataScheme = null)
        {
            var info = GetWellKnownAppsIndicator(editorId, subType, dataScheme);
                        
            if (info == null)
            {
                return GetHostIcon(editorId);
            }

            // Decodes the packed PNG into a GDI+ bitmap and allocates a canvas 4 pixels wider and
            // taller; for example, a 24×24 icon gives a 28×28 result.
            using (var bitmap = new Bitmap(info.Icon.ToMemoryStream()))
            using (var bitmapA = new Bitmap(bitmap.Width + 4, bitmap.Height + 4))
            {
                // Matching the source DPI matters because DrawImageUnscaled keeps the image's
                // physical size; with differing resolutions the icon would not be drawn one pixel
                // to one pixel.
                bitmapA.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
                using (var graphics = System.Drawing.Graphics.FromImage(bitmapA))
                {
                    // Filling the whole canvas first makes the 2-pixel border and any transparent
                    // icon pixels show the background. For RFIDEncoder no color is assigned in
                    // GetWellKnownAppsIndicator, so whatever a new EditorIndicatorInfo holds is
                    // used.
                    graphics.Clear(info.ButtonBackground.ToGdiColor());
                    // The offset (2, 2) centres the original inside the canvas, which is 4 pixels
                    // larger in each dimension.
                    graphics.DrawImageUnscaled(bitmap, 2, 2);
                }

                using (var stream = new MemoryStream())
                {
                    bitmapA.Save(stream, ImageFormat.Png);
                    // MemoryStream.ToArray still returns the written bytes after the stream is
                    // closed.
                    stream.Close();
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// The icon the host registered for the editor id; null when it registered none.
        /// </summary>
        private static byte[] GetHostIcon(string editorId)
        {
            byte[] icon;
            // Resolves the host through the service locator on each call, so it must be registered
            // before any icon is requested. A missed lookup leaves icon null through TryGetValue's
            // out parameter.
            BWServiceLocator.Current.GetInstance<IHost>()
                            .GetIApplicationManagementService()
                            .GetApplicationsIcons()
                            .TryGetValue(editorId, out icon);
            return icon;
        }

        /// <summary>
        /// Matches the editor id ordinally and case-sensitively, as a switch on string does; a null
        /// or unmatched id returns null. Each call decodes its image again, since nothing is
        /// cached.
        /// </summary>
        private static EditorIndicatorInfo GetWellKnownAppsIndicator(
            string editorId,
            string subType,
            UdfDataScheme dataScheme)
        {
            var info = new EditorIndicatorInfo();

            switch (editorId)
            {
                case "ExcelImport":
                    info.Icon =
                        new BitmapImage(
                            new Uri(
                                "pack://application:,,,/TORVOVO.Common.Components;component/Images/ic_spc_excel.png",
                                UriKind.Absolute)).ToPngBytes();
                    // Most well-known ids give all three states the same color, so their buttons
                    // look the same at rest, on hover and when pressed.
                    info.ButtonBackground = HOVER_EFFECT;
                    info.ButtonOverBackground = HOVER_EFFECT;
                    info.ButtonPressedBackground = HOVER_EFFECT;
                    break;
                case "Sequence":
                    // An explicit subType wins. Only a blank one is inferred from the data scheme;
                    // with no scheme it stays blank and falls to the else branch below.
                    if (string.IsNullOrWhiteSpace(subType) && dataScheme != null)
                    {
                        // A scheme whose adapter type id equals the serialized-counter constant
                        // becomes Counter, and any other adapter id becomes Sequence.
                        subType = dataScheme.DataAdapter?.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId ? "Counter" : "Sequence";
                    }

                    // Only the exact string Counter selects this icon. Sequence, a blank subType
                    // or any other text uses the advanced sequence image, the same one the
                    // AdvancedSequence id gets.
                    if (subType == "Counter")
                    {
                        info.Icon =
                            new BitmapImage(
                                new Uri(
                                    "pack://application:,,,/TORVOVO.Common.Components;component/Images/ic_spc_sequence.png",
                                    UriKind.Absolute)).ToPngBytes();
                    }
                    else
                    {
                        info.Icon =
                            new BitmapImage(
                                new Uri(
                                    "pack://application:,,,/TORVOVO.Common.Components;component/Images/ic_spc_advancedsequence.png",
                                    UriKind.Absolute)).ToPngBytes();
                    }

                    info.ButtonBackground = HOVER_EFFECT;
                    info.ButtonOverBackground = HOVER_EFFECT;
                    info.ButtonPressedBackground = HOVER_EFFECT;
                    break;
                case "AdvancedImport":
                    info.Icon =
                        new BitmapImage(
                            new Uri(
                                "pack://application:,,,/TORVOVO.Common.Components;component/Images/ic_spc_advanced_import.png",
                                UriKind.Absolute)).ToPngBytes();
                    info.ButtonBackground = HOVER_EFFECT;
                    info.ButtonOverBackground = HOVER_EFFECT;
                    info.ButtonPressedBackground = HOVER_EFFECT;
                    break;
                case "Custom":
                    info.Icon =
                        new BitmapImage(
                            new Uri(
                                "pack://application:,,,/TORVOVO.Common.Components;component/Images/ic_spc_linkedobject.png",
                                UriKind.Absolute)).ToPngBytes();
                    info.ButtonBackground = HOVER_EFFECT;
                    info.ButtonOverBackground = HOVER_EFFECT;
                    info.ButtonPressedBackground = HOVER_EFFECT;
                    break;
                case "TemplateEditor":
                    info.Icon =
                        new BitmapImage(
                            new Uri(
                                "pack://application:,,,/TORVOVO.Common.Components;component/Images/ic_spc_templateeditor.png",
                                UriKind.Absolute)).ToPngBytes();
                    info.ButtonBackground = HOVER_EFFECT;
                    info.ButtonOverBackground = HOVER_EFFECT;
                    info.ButtonPressedBackground = HOVER_EFFECT;
                    break;
                case  "FlipFlop":
                    info.Icon =
                        new BitmapImage(
                            new Uri(
                                "pack://application:,,,/TORVOVO.Common.Components;component/Images/ic_spc_flipflop.png",
                                UriKind.Absolute)).ToPngBytes();
                    info.ButtonBackground = HOVER_EFFECT;
                    info.ButtonOverBackground = HOVER_EFFECT;
                    info.ButtonPressedBackground = HOVER_EFFECT;
                    break;
                case "AdvancedSequence":
                    info.Icon =
                        new BitmapImage(
                            new Uri(
                                "pack://application:,,,/TORVOVO.Common.Components;component/Images/ic_spc_advancedsequence.png",
                                UriKind.Absolute)).ToPngBytes();
                    info.ButtonBackground = HOVER_EFFECT;
                    info.ButtonOverBackground = HOVER_EFFECT;
                    info.ButtonPressedBackground = HOVER_EFFECT;
                    break;
                case "CombineFields":
                    info.Icon =
                        new BitmapImage(
                            new Uri(
                                "pack://application:,,,/TORVOVO.Common.Components;component/Images/ic_concatenation_blue.png",
                                UriKind.Absolute)).ToPngBytes();
                    // CombineFields is the one entry using HOVER_EFFECT_BLUE for all three states.
                    info.ButtonBackground = HOVER_EFFECT_BLUE;
                    info.ButtonOverBackground = HOVER_EFFECT_BLUE;
                    info.ButtonPressedBackground = HOVER_EFFECT_BLUE;
                    break;
                case "RFIDEncoder":
                    // Only the icon is set here; the three colors keep whatever value a new
                    // EditorIndicatorInfo has.
                    info.Icon =
                        new BitmapImage(
                            new Uri(
                                "pack://application:,,,/TORVOVO.Common.Components;component/Images/ic_rfid_logo.png",
                                UriKind.Absolute)).ToPngBytes();
                    break;
                case "AssetApp":
                    info.Icon =
                        new BitmapImage(
                            new Uri(
                                "pack://application:,,,/TORVOVO.Common.Components;component/Images/ic_spc_bradyworks.png",
                                UriKind.Absolute)).ToPngBytes();
                    // AssetApp is the only entry with distinct over and pressed colors, on an
                    // opaque white base.
                    info.ButtonBackground = Color.FromArgb(255, 255, 255, 255);
                    info.ButtonOverBackground = Color.FromArgb(255, 239, 189, 37);
                    info.ButtonPressedBackground = Color.FromArgb(255, 219, 169, 26);

                    break;
                case "CustomTemplateEditor":
                    info.Icon =
                        new BitmapImage(
                            new Uri(
                                "pack://application:,,,/TORVOVO.Common.Components;component/Images/ic_spc_templateeditor.png",
                                UriKind.Absolute)).ToPngBytes();
                    info.ButtonBackground = HOVER_EFFECT;
                    info.ButtonOverBackground = HOVER_EFFECT;
                    info.ButtonPressedBackground = HOVER_EFFECT;
                    break;
                default:
                    // Null tells both public methods to fall back to the host icon.
                    info = null;
                    break;
            }

            return info;
        }

        /// <summary>
        /// These static, mutable fields are read by every call, so assigning them at run time would
        /// change the colors of all later indicators.
        /// </summary>
        private static Color HOVER_EFFECT = Color.FromArgb(255, 0, 150, 184);
        private static Color HOVER_EFFECT_BLUE = Color.FromArgb(255, 0, 39, 118);
    }
}
