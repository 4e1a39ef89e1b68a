/*
 * Renders label content to WPF bitmaps and encodes them as BMP, JPEG or PNG streams or files. A
 * single entity is drawn into its own visual, then cropped to its drawn content plus a margin over
 * a background rectangle. Region and design exports go through AddLabelToBitmaps, which draws one
 * label's entities over the region's back colour and appends one bitmap to a caller's list. Every
 * JPEG and PNG path first produces a rewound BMP stream and decodes it again with
 * BitmapFrame.Create before re-encoding, and every SaveAs method wraps an Export method and hands
 * its result to ExportUtils. A DPI outside 1–600, an out-of-range index, an undeserializable
 * source or a JPEG quality outside 1–100 comes back as null, or as false from SaveAs, and the
 * static RenderOutline and RenderNotPrintable flags change how every label (not entity) export
 * draws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.Renderers;
using PrintEngine.UDF;

namespace ExportUDF
{
    /// <summary>
    /// Holds no state apart from the three static properties, which every caller shares;
    /// RenderOutline and RenderNotPrintable must be set before a label export because
    /// AddLabelToBitmaps reads them while drawing.
    /// </summary>
    public static class BitmapExporter
    {
        /// <summary>
        /// Applied on every side, so an entity bitmap's content area is 2 × EntityMargin wider and
        /// taller than what the entity draws.
        /// </summary>
        private const double EntityMargin = 5; //Number of pixels margin to use around an entity when producing a bitmap of the entity only
        /// <summary>
        /// Divisor that turns the filled visual's content origin into EntityBitmapPosition; the
        /// output resolution comes from the dpi argument instead.
        /// </summary>
        private const int BitmapCaptureDPI = 96;
        private const string ExtensionJPG = ".jpg";
        private const string ExtensionBMP = ".bmp";
        private const string ExtensionPNG = ".png";
        /// <summary>
        /// Inclusive lower bound of the dpi range; a dpi outside MinAllowedDPI–MaxAllowedDPI makes
        /// an export return null rather than throw.
        /// </summary>
        private const int MinAllowedDPI = 1;
        private const int MaxAllowedDPI = 600;

        /// <summary>
        /// Used whenever a caller passes no RenderOverride, and always by entity exports: image
        /// placeholders are switched off and the cut outline is hidden in the bitmap.
        /// </summary>
        private static readonly RenderOverride DefaultRenderOverride = new RenderOverride
            {ImagePlaceholderMode = ImagePlaceholderMode.None, HideCutOutline = true};

        /// <summary>
        /// When true, label exports draw each entity through an outline renderer instead of its
        /// normal bitmap renderer; entity exports ignore it.
        /// </summary>
        public static bool RenderOutline { get; set; }

        /// <summary>
        /// When true, label exports also draw entities whose CanPrint is false.
        /// </summary>
        public static bool RenderNotPrintable { get; set; }

        /// <summary>
        /// Top-left of the last padded entity bitmap, set by the entity ExportToBitmap overload
        /// only after it finds non-empty content, so an export that returns null early leaves the
        /// previous value in place.
        /// </summary>
        public static Point EntityBitmapPosition { get; set; }

        /// <summary>
        /// Draws one label into a DrawingVisual and appends one RenderTargetBitmap to bitmaps;
        /// single-label callers read element 0 of a fresh list, design callers let the list grow.
        /// With bounds null the label is drawn at its own size, otherwise it is scaled uniformly to
        /// cover bounds, which is in the same units as the page size.
        /// </summary>
        private static void AddLabelToBitmaps(List<BitmapSource> bitmaps, PageProperties pageProperties, Size? bounds,
            int dpi, Color backColor, LabelContent labelContent, int labelIndex, RenderOverride renderOverride,
            bool useLengthOverride = false)
        {
            double width = pageProperties.SubLabelWidth;
            double length = pageProperties.SubLabelHeight;

            if (useLengthOverride)
            {
                // If the label overrides the height dimension, use the  override height dimension
                if (labelContent.OverrideLabelLength.HasValue)
                {
                    // The override is divided by 10000 before it replaces the page height; without
                    // useLengthOverride, or when the label has no override, SubLabelHeight is
                    // kept.
                    length = labelContent.OverrideLabelLength.Value / 10000.0;
                }
            }

            // Landscape keeps width across and length down; any other orientation swaps them, so a
            // 4 × 2 sub-label gives w = 2 and h = 4 in portrait.
            double w = pageProperties.PageOrientation == PageOrientation.Landscape ? width : length;
            double h = pageProperties.PageOrientation == PageOrientation.Landscape ? length : width;

            // The larger ratio makes the scaled label cover both requested dimensions, so one side
            // can exceed bounds: a 4 × 2 label with bounds 8 × 2 gives scale = max(2, 1) = 2 and
            // an 8 × 4 result.
            double scale = bounds == null ? 1.0 : Math.Max(bounds.Value.Width/w, bounds.Value.Height/h);

            DrawingVisual dv = new DrawingVisual();
            RenderTargetBitmap rtb;

            // The context is disposed at the end of this block, before the bitmap is created and
            // rtb.Render reads the visual, so all drawing is finished by then.
            using (
                SyranexDrawingContext dc =
                    SyranexDrawingContext.Create(dv.RenderOpen(), SyranexDrawingContext.AutoClose.RenderOpen,
                        SyranexDrawingContext.MonochromizeMode.DefaultValue, null, null, false))
                {

                    if (bounds != null)
                    {
                        // Everything drawn below, background included, is scaled by the same
                        // factor; the matching Pop follows the entity loop.
                        dc.PushTransform(new ScaleTransform(scale, scale));
                    }

                    SolidColorBrush bgColor = new SolidColorBrush(backColor);
                    // The background is drawn first so entities paint over it; it is sized from
                    // the unscaled label size, which the pushed transform then scales.
                    dc.DrawRectangle(bgColor, new Pen(bgColor, 0), new Rect(new Size(w.InchesToDots(), h.InchesToDots())));

                    // Only the entities returned by GetNonContainerEntities are visited; container
                    // entities are not drawn themselves.
                    foreach (EntityBase entity in labelContent.LabelEntities.GetNonContainerEntities())
                    {
                        if (entity.CanPrint || RenderNotPrintable)
                        {
                            // Called with this label's index before any renderer runs, so drawing
                            // sees the state set for this particular label.
                            entity.UpdateEntityState(labelIndex);

                            if (RenderOutline)
                            {
                                // The shape type id is tried first and the entity type id only
                                // when that gives no outline renderer; if neither has one the
                                // entity is skipped without error.
                                IBitmapOutlineRenderer renderer =
                                    BitmapOutlineRendererFactory.GetRenderer(entity.ShapeTypeId);

                                if (renderer == null)
                                {
                                    renderer = BitmapOutlineRendererFactory.GetRenderer(entity.TypeId);
                                }

                                renderer?.Render(dc, entity);
                            }
                            else
                            {
                                // An entity with no bitmap renderer is skipped, and a null
                                // renderOverride falls back to DefaultRenderOverride.
                                IBitmapRenderer renderer = BitmapRendererFactory.GetRenderer(entity);
                                renderer?.Render(dc, entity, renderOverride ?? DefaultRenderOverride, false);
                            }
                        }
                    }

                    if (bounds != null)
                    {
                        // Balances the PushTransform above; the transform is pushed, and so
                        // popped, only when bounds was given.
                        dc.Pop();
                    }
                }

            // Pixel size is the scaled size times dpi, rounded by Convert.ToInt32: w = 4, h = 2,
            // scale = 1 at 203 dpi gives 812 × 406 pixels.
            rtb = new RenderTargetBitmap(Convert.ToInt32(w*scale*dpi), Convert.ToInt32(h*scale*dpi), 
                dpi, dpi, PixelFormats.Pbgra32);
            rtb.Render(dv);

            // Appended at the end, so the list order is the order of calls, which design exports
            // rely on to keep region then label order.
            bitmaps.Add(rtb);
        }

        /// <summary>
        /// Renders the entity on a white background without rounding its bounds; the four-argument
        /// overload holds all the rules.
        /// </summary>
        public static BitmapSource ExportToBitmap(EntityBase entity, int dpi)
        {
            return ExportToBitmap(entity, Brushes.White, dpi, false);
        }

        /// <summary>
        /// Renders one entity cropped to its drawn content plus EntityMargin on every side, over a
        /// rectangle painted with solidColorBrush, and records its position in
        /// EntityBitmapPosition. Returns null for a dpi outside 1–600, for an entity whose Width
        /// and Height are both 0, or when the renderer draws nothing.
        /// </summary>
        public static BitmapSource ExportToBitmap(EntityBase entity, SolidColorBrush solidColorBrush, int dpi, bool roundBounds)
        {
            if (dpi < MinAllowedDPI || dpi > MaxAllowedDPI)
            {
                return null;
            }
            
            // Validate input
            if (entity.Height == 0 && entity.Width == 0)
            {
                // Only both sizes being zero is rejected here; an entity with one zero dimension
                // goes on and can still be rejected by the empty-bounds check below.
                return null;
            }

            DrawingVisual dvEntity = new DrawingVisual();
            using (
                SyranexDrawingContext dcEntity =
                    SyranexDrawingContext.Create(dvEntity.RenderOpen(), SyranexDrawingContext.AutoClose.RenderOpen,
                        SyranexDrawingContext.MonochromizeMode.DefaultValue, null, null, false))
            {
                // Drawn first into its own visual so that its ContentBounds gives the exact area
                // the entity covers; a missing renderer leaves the visual empty and the method
                // returns null below.
                IBitmapRenderer renderer = BitmapRendererFactory.GetRenderer(entity);
                renderer?.Render(dcEntity, entity, DefaultRenderOverride, true);
            }

            if (dvEntity.ContentBounds.IsEmpty)
            {
                return null;
            }

            Rect backgroundBounds = Rect.Empty;

            // With roundBounds, Left, Top, Width and Height are each rounded up before the margin
            // is applied: Left 10.3 and Width 20.2 give a background starting at 11 − 5 = 6 and 21
            // + 10 = 31 wide.
            if (roundBounds)
            {
                backgroundBounds = new Rect(
                                            new Point(Math.Ceiling(dvEntity.ContentBounds.Left) - EntityMargin,
                                                Math.Ceiling(dvEntity.ContentBounds.Top) - EntityMargin),
                                            new Size(Math.Ceiling(dvEntity.ContentBounds.Width) + (EntityMargin * 2),
                                                Math.Ceiling(dvEntity.ContentBounds.Height) + (EntityMargin * 2)));
            }
            else
            {
                // Without rounding the background is the content rectangle grown by EntityMargin
                // on each side: Left 10.3 and Width 20.2 give 5.3 and 30.2.
                backgroundBounds = new Rect(
                                            new Point(dvEntity.ContentBounds.Left - EntityMargin,
                                                dvEntity.ContentBounds.Top - EntityMargin),
                                            new Size(dvEntity.ContentBounds.Width + (EntityMargin * 2),
                                                dvEntity.ContentBounds.Height + (EntityMargin * 2)));
            }

            DrawingVisual dvFill = new DrawingVisual();
            using (
                SyranexDrawingContext dcFill =
                    SyranexDrawingContext.Create(dvFill.RenderOpen(), SyranexDrawingContext.AutoClose.RenderOpen,
                        SyranexDrawingContext.MonochromizeMode.DefaultValue, null, null, false))
            {
                SolidColorBrush backgroundBrush = solidColorBrush;
                // The rectangle is drawn before the entity; drawing it second would paint over the
                // entity.
                dcFill.DrawRectangle(backgroundBrush, new Pen(backgroundBrush, 0),
                    backgroundBounds);

                // The entity's recorded drawing is replayed into the fill visual, so the renderer
                // is not called a second time.
                dcFill.DrawDrawing(dvEntity.Drawing);
            }

            // Shifting the visual by minus its content origin puts the background's top-left at
            // the bitmap's origin; without it content away from the origin would be cut off or sit
            // offset in the output.
            dvFill.Offset = new Vector(-dvFill.ContentBounds.Left, -dvFill.ContentBounds.Top);

            // ContentBounds is in the visual's own coordinates, so the Offset set above does not
            // change it; the position is the background's top-left divided by BitmapCaptureDPI, so
            // Left 6 gives 0.0625.
            EntityBitmapPosition = new Point(dvFill.ContentBounds.Left/BitmapCaptureDPI,
                                             dvFill.ContentBounds.Top/BitmapCaptureDPI);
            
            // Pixel height, and the width below, are the padded content size divided by
            // UnitConvert.DefaultDpi and multiplied by dpi, then rounded by Convert.ToInt32; both
            // use the unrounded content size whatever roundBounds is.
            double bitmapHeight = (dvEntity.ContentBounds.Height + (EntityMargin * 2))/UnitConvert.DefaultDpi*dpi;
            RenderTargetBitmap rtb = new RenderTargetBitmap(
                                                            Convert.ToInt32(
                                                                            (dvEntity.ContentBounds.Width +
                                                                             (EntityMargin * 2))/UnitConvert.DefaultDpi*dpi),
                                                            Convert.ToInt32(bitmapHeight),
                                                            dpi, dpi, PixelFormats.Pbgra32);
            rtb.Render(dvFill);

            return rtb;
        }

        /// <summary>
        /// Wraps the white-background entity bitmap in a BMP-encoded MemoryStream; null whenever
        /// the bitmap export returns null.
        /// </summary>
        public static Stream ExportToBMP(EntityBase entity, int dpi)
        {
            BitmapSource rtb = ExportToBitmap(entity, dpi);
            if (rtb == null)
            {
                return null;
            }

            BmpBitmapEncoder bmp = new BmpBitmapEncoder();
            bmp.Frames.Add(BitmapFrame.Create(rtb));

            Stream result = new MemoryStream();
            bmp.Save(result);

            // Rewound because the JPEG and PNG exports hand this stream straight to
            // BitmapFrame.Create to decode it.
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Quality must be 1–100 and is checked before any rendering; the entity is rendered to BMP
        /// first and that stream is decoded and re-encoded as JPEG at this quality level.
        /// </summary>
        public static Stream ExportToJPG(EntityBase entity, int dpi, int quality)
        {
            if (quality < 1 || quality > 100)
                return null;

            Stream result = ExportToBMP(entity, dpi);
            if (result == null)
                return null;

            JpegBitmapEncoder jpg = new JpegBitmapEncoder();
            jpg.QualityLevel = quality;
            jpg.Frames.Add(BitmapFrame.Create(result));

            Stream jpgStream = new MemoryStream();
            jpg.Save(jpgStream);

            return jpgStream;
        }

        /// <summary>
        /// Decodes the BMP stream from ExportToBMP and re-encodes it as PNG, so the background is
        /// the white one from the two-argument ExportToBitmap.
        /// </summary>
        public static Stream ExportToPNG(EntityBase entity, int dpi)
        {
            Stream result = ExportToBMP(entity, dpi);
            if (result == null)
                return null;

            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(result));

            Stream pngStream = new MemoryStream();
            png.Save(pngStream);

            return pngStream;
        }

        /// <summary>
        /// Returns false when the export gave null, otherwise whatever ExportUtils.SaveToFile
        /// reports for the stream, path and extension; the other SaveAs methods follow the same
        /// pattern.
        /// </summary>
        public static bool SaveAsJPG(EntityBase entity, int dpi, int quality, string path)
        {
            Stream bmp = ExportToJPG(entity, dpi, quality);
            if (bmp == null)
                return false;

            return ExportUtils.SaveToFile(bmp, path, ExtensionJPG);
        }

        public static bool SaveAsBMP(EntityBase entity, int dpi, string path)
        {
            Stream bmp = ExportToBMP(entity, dpi);
            if (bmp == null)
                return false;

            return ExportUtils.SaveToFile(bmp, path, ExtensionBMP);
        }

        public static bool SaveAsPNG(EntityBase entity, int dpi, string path)
        {
            Stream bmp = ExportToPNG(entity, dpi);
            if (bmp == null)
                return false;

            return ExportUtils.SaveToFile(bmp, path, ExtensionPNG);
        }
        #region Region Export Methods

        /// <summary>
        /// Renders one label of a region at its natural size.
        /// </summary>
        public static BitmapSource ExportToBitmap(Region region, int labelIndex, int dpi, bool useLengthOverride = false)
        {
            // No bounds are passed below, so AddLabelToBitmaps uses scale 1 and the bitmap is the
            // label's own size times dpi; dpi is checked before the label index.
            if (dpi < MinAllowedDPI || dpi > MaxAllowedDPI)
            {
                return null;
            }

            if (labelIndex > region.LabelContents.Count - 1 || labelIndex < 0)
            {
                return null;
            }

            List<BitmapSource> renderedRegions = new List<BitmapSource>();
            // The label is picked by position from a list copy of LabelContents, the region's back
            // colour fills the background, and the null renderOverride means DefaultRenderOverride
            // applies.
            AddLabelToBitmaps(renderedRegions, region.PageProperties, null, dpi, region.BackColor,region.LabelContents.ToList()[labelIndex],
                labelIndex, null, useLengthOverride);

            // AddLabelToBitmaps appends exactly one bitmap per call, so element 0 of this fresh
            // list is the label's image.
            return renderedRegions[0];
        }

        /// <summary>
        /// Same as the natural-size overload but scaled to cover width × height, with the caller's
        /// renderOverride passed through; the index is checked before dpi here.
        /// </summary>
        public static BitmapSource ExportToBitmap(Region region, int labelIndex, int dpi, double width, double height, RenderOverride renderOverride = null, bool useLengthOverride = false)
        {
            if (labelIndex > region.LabelContents.Count - 1 || labelIndex < 0)
            {
                return null;
            }

            if (dpi < MinAllowedDPI || dpi > MaxAllowedDPI)
            {
                return null;
            }

            List<BitmapSource> renderedRegions = new List<BitmapSource>();
            AddLabelToBitmaps(renderedRegions, region.PageProperties, new Size(width, height), dpi,
                region.BackColor, region.LabelContents.ToList()[labelIndex], labelIndex, renderOverride, useLengthOverride);

            return renderedRegions[0];
        }

        /// <summary>
        /// Deserializes a design from source and renders one label of one region scaled to cover
        /// width × height.
        /// </summary>
        public static BitmapSource ExportToBitmap(Stream source, int regionIndex, int labelIndex, int dpi, double width, double height)
        {
            Design design;
            try
            {
                // Rewound first so a stream that has already been written or read is deserialized
                // from its start.
                source.Position = 0;
                Dictionary<string, string> variableMap;
                // The variable map produced by deserialization is not used by this method.
                design = new UdfSerializer().Deserialize(source, out variableMap);
            }
            catch (System.Exception ex)
            {
                // Any deserialization exception is logged and turned into null, the same result a
                // bad index or dpi gives.
                PrintEngine.Logging.ProxyLogger.Instance.Error(ex);
                return null;
            }

            // Only the region index is checked here; the label index and dpi are checked by the
            // region overload called below.
            if (regionIndex > design.Regions.Count - 1 || regionIndex < 0)
                return null;

            // No RenderOverride or length override is passed, so both defaults apply.
            return ExportToBitmap(design.Regions[regionIndex], labelIndex, dpi, width, height);
        }

        /// <summary>
        /// Renders every label of every region scaled to cover width × height, in region order then
        /// label order; a design with no labels gives an empty list, and only an out-of-range dpi
        /// gives null.
        /// </summary>
        public static List<BitmapSource> ExportToBitmap(Design design, int dpi, double width, double height)
        {
            if (dpi < MinAllowedDPI || dpi > MaxAllowedDPI)
                return null;

            var renderedRegions = new List<BitmapSource>();

            foreach (var region in design.Regions)
            {
                // The label index restarts at 0 for each region, so it is the label's position
                // within its own region.
                var labelIndex = 0;

                foreach (var label in region.LabelContents)
                {
                    // This overload has no length-override or blank-label options: blank labels
                    // are rendered and the length override stays off.
                    AddLabelToBitmaps(renderedRegions, region.PageProperties, new Size(width, height), dpi,
                        region.BackColor, label, labelIndex++, null);
                }
            }

            return renderedRegions;
        }

        /// <summary>
        /// Natural-size counterpart of the overload above, with options to apply each label's
        /// length override and to leave out labels that have no entities.
        /// </summary>
        public static List<BitmapSource> ExportToBitmap(Design design, int dpi, bool useLengthOverride = false, bool renderBlankLabels = true)
        {
            if (dpi < MinAllowedDPI || dpi > MaxAllowedDPI)
            {
                return null;
            }

            var renderedRegions = new List<BitmapSource>();

            foreach (Region region in design.Regions)
            {
                int labelIndex = 0;

                foreach (LabelContent label in region.LabelContents)
                {
                    // A skipped blank label still advances labelIndex, so each rendered label keeps
                    // its own index.
                    if (label.LabelEntities.Count == 0 && !renderBlankLabels) { labelIndex++; continue; } // Do not render blank labels
                    
                    AddLabelToBitmaps(renderedRegions, region.PageProperties, null, dpi, region.BackColor, label,
                        labelIndex++, null, useLengthOverride);
                }
            }

            return renderedRegions;
        }

        /// <summary>
        /// BMP stream of one region label at its natural size, rewound to 0; null whenever the
        /// bitmap export returns null.
        /// </summary>
        public static Stream ExportToBMP(Region region, int labelIndex, int dpi)
        {
            BitmapSource rtb = ExportToBitmap(region, labelIndex, dpi);
            if (rtb == null)
            {
                return null;
            }

            BmpBitmapEncoder bmp = new BmpBitmapEncoder();
            bmp.Frames.Add(BitmapFrame.Create(rtb));

            Stream result = new MemoryStream();
            bmp.Save(result);

            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Sized BMP stream of one label; renderOverride and useLengthOverride are forwarded
        /// unchanged to the bitmap export.
        /// </summary>
        public static Stream ExportToBMP(Region region, int labelIndex, int dpi, double width, double height, RenderOverride renderOverride = null, bool useLengthOverride = false)
        {
            BitmapSource rtb = ExportToBitmap(region, labelIndex, dpi, width, height, renderOverride, useLengthOverride);
            if (rtb == null)
            {
                return null;
            }

            BmpBitmapEncoder bmp = new BmpBitmapEncoder();
            bmp.Frames.Add(BitmapFrame.Create(rtb));

            Stream result = new MemoryStream();
            bmp.Save(result);

            result.Position = 0;
            return result;
        }

        /// <summary>
        /// The source stream goes to the deserializing ExportToBitmap overload, which rewinds it
        /// before reading.
        /// </summary>
        public static Stream ExportToBMP(Stream source, int regionIndex, int labelIndex, int dpi, double width, double height)
        {
            BitmapSource rtb = ExportToBitmap(source, regionIndex, labelIndex, dpi, width, height);
            if (rtb == null)
                return null;

            BmpBitmapEncoder bmp = new BmpBitmapEncoder();
            bmp.Frames.Add(BitmapFrame.Create(rtb));

            Stream result = new MemoryStream();
            bmp.Save(result);

            result.Position = 0;
            return result;
        }

        /// <summary>
        /// One BMP stream per rendered label, each rewound, in the same order as the bitmap list;
        /// the result is null only when the bitmap export returned null.
        /// </summary>
        public static List<Stream> ExportToBMP(Design design, int dpi, bool useLengthOverride = false, bool renderBlankLabels = true)
        {
            List<BitmapSource> rtb = ExportToBitmap(design, dpi, useLengthOverride, renderBlankLabels);
            if (rtb == null)
            {
                return null;
            }

            List<Stream> result = new List<Stream>();
            foreach (BitmapSource bitmap in rtb)
            {
                BmpBitmapEncoder bmp = new BmpBitmapEncoder();
                bmp.Frames.Add(BitmapFrame.Create(bitmap));

                Stream stream = new MemoryStream();
                bmp.Save(stream);

                stream.Position = 0;

                result.Add(stream);
            }
            return result;
        }

        /// <summary>
        /// Sized counterpart of the design BMP export: every label, blank ones included, scaled to
        /// cover width × height.
        /// </summary>
        public static List<Stream> ExportToBMP(Design design, int dpi, double width, double height)
        {
            List<BitmapSource> rtb = ExportToBitmap(design, dpi, width, height);

            if (rtb == null)
                return null;

            var result = new List<Stream>();

            foreach (var bitmap in rtb)
            {
                var bmp = new BmpBitmapEncoder();
                bmp.Frames.Add(BitmapFrame.Create(bitmap));

                Stream stream = new MemoryStream();
                bmp.Save(stream);

                stream.Position = 0;

                result.Add(stream);
            }

            return result;
        }

        /// <summary>
        /// JPEG of one label at natural size; the quality range is checked before anything is
        /// rendered.
        /// </summary>
        public static Stream ExportToJPG(Region region, int labelIndex, int dpi, int quality)
        {
            if (quality < 1 || quality > 100)
                return null;

            Stream result = ExportToBMP(region, labelIndex, dpi);
            if (result == null)
                return null;

            JpegBitmapEncoder jpg = new JpegBitmapEncoder();
            jpg.QualityLevel = quality;
            jpg.Frames.Add(BitmapFrame.Create(result));

            Stream jpgStream = new MemoryStream();
            jpg.Save(jpgStream);

            return jpgStream;
        }

        /// <summary>
        /// No renderOverride is passed, so the sized BMP export uses DefaultRenderOverride.
        /// </summary>
        public static Stream ExportToJPG(Region region, int labelIndex, int dpi, int quality, double width, double height)
        {
            if (quality < 1 || quality > 100)
                return null;

            Stream result = ExportToBMP(region, labelIndex, dpi, width, height);
            if (result == null)
            {
                return null;
            }

            JpegBitmapEncoder jpg = new JpegBitmapEncoder();
            jpg.QualityLevel = quality;
            jpg.Frames.Add(BitmapFrame.Create(result));

            Stream jpgStream = new MemoryStream();
            jpg.Save(jpgStream);

            return jpgStream;
        }

        /// <summary>
        /// Calls ExportToBMP(design, dpi) with its defaults, so the length override is off and
        /// blank labels are included; each JPEG stream is rewound before being added.
        /// </summary>
        public static List<Stream> ExportToJPG(Design design, int dpi, int quality)
        {
            if (quality < 1 || quality > 100)
                return null;

            List<Stream> regionAsStreams = ExportToBMP(design, dpi);
            if (regionAsStreams == null)
                return null;

            List<Stream> jpgStreams = new List<Stream>();

            foreach (Stream result in regionAsStreams)
            {
                JpegBitmapEncoder jpg = new JpegBitmapEncoder();
                jpg.QualityLevel = quality;
                jpg.Frames.Add(BitmapFrame.Create(result));

                Stream jpgStream = new MemoryStream();
                jpg.Save(jpgStream);
                jpgStream.Position = 0;

                jpgStreams.Add(jpgStream);
            }

            return jpgStreams;
        }

        /// <summary>
        /// Same as the design JPEG export above but with every label scaled to cover width ×
        /// height.
        /// </summary>
        public static List<Stream> ExportToJPG(Design design, int dpi, int quality, double width, double height)
        {
            if (quality < 1 || quality > 100)
                return null;

            List<Stream> regionAsStreams = ExportToBMP(design, dpi, width, height);
            if (regionAsStreams == null)
                return null;

            List<Stream> jpgStreams = new List<Stream>();

            foreach (Stream result in regionAsStreams)
            {
                JpegBitmapEncoder jpg = new JpegBitmapEncoder();
                jpg.QualityLevel = quality;
                jpg.Frames.Add(BitmapFrame.Create(result));

                Stream jpgStream = new MemoryStream();
                jpg.Save(jpgStream);
                jpgStream.Position = 0;

                jpgStreams.Add(jpgStream);
            }

            return jpgStreams;
        }

        /// <summary>
        /// PNG of one label at natural size, decoded from the rewound BMP stream and re-encoded;
        /// the result is rewound.
        /// </summary>
        public static Stream ExportToPNG(Region region, int labelIndex, int dpi)
        {
            Stream result = ExportToBMP(region, labelIndex, dpi);
            if (result == null)
                return null;

            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(result));

            Stream pngStream = new MemoryStream();
            png.Save(pngStream);
            pngStream.Position = 0;

            return pngStream;
        }

        /// <summary>
        /// renderOverride is forwarded to the sized BMP export, while the length override stays
        /// off.
        /// </summary>
        public static Stream ExportToPNG(Region region, int labelIndex, int dpi, double width, double height, RenderOverride renderOverride = null)
        {
            Stream result = ExportToBMP(region, labelIndex, dpi, width, height, renderOverride);
            if (result == null)
            {
                return null;
            }

            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(result));

            Stream pngStream = new MemoryStream();
            png.Save(pngStream);
            pngStream.Position = 0;

            return pngStream;
        }

        /// <summary>
        /// PNG of one label from a serialized design; every failure of the deserializing bitmap
        /// export, including a bad stream, comes back as null.
        /// </summary>
        public static Stream ExportToPNG(Stream source, int regionIndex, int labelIndex, int dpi, double width,
            double height)
        {
            Stream result = ExportToBMP(source, regionIndex, labelIndex, dpi, width, height);
            if (result == null)
                return null;

            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(result));

            Stream pngStream = new MemoryStream();
            png.Save(pngStream);
            pngStream.Position = 0;

            return pngStream;
        }

        /// <summary>
        /// Both options are forwarded through ExportToBMP to the natural-size design render, so the
        /// PNG list matches the BMP list one for one.
        /// </summary>
        public static List<Stream> ExportToPNG(Design design, int dpi, bool useLengthOverride = false, bool renderBlankLabels = true)
        {
            List<Stream> regionAsStreams = ExportToBMP(design, dpi, useLengthOverride, renderBlankLabels);
            if (regionAsStreams == null)
            {
                return null;
            }

            List<Stream> pngStreams = new List<Stream>();

            foreach (Stream result in regionAsStreams)
            {
                PngBitmapEncoder png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(result));

                Stream pngStream = new MemoryStream();
                png.Save(pngStream);
                pngStream.Position = 0;

                pngStreams.Add(pngStream);
            }

            return pngStreams;
        }

        /// <summary>
        /// Sized design PNG export; the list order is region order then label order, as produced by
        /// the bitmap export.
        /// </summary>
        public static List<Stream> ExportToPNG(Design design, int dpi, double width, double height)
        {
            List<Stream> regionAsStreams = ExportToBMP(design, dpi, width, height);

            if (regionAsStreams == null)
                return null;

            List<Stream> pngStreams = new List<Stream>();

            foreach (Stream result in regionAsStreams)
            {
                PngBitmapEncoder png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(result));

                Stream pngStream = new MemoryStream();
                png.Save(pngStream);
                pngStream.Position = 0;

                pngStreams.Add(pngStream);
            }

            return pngStreams;
        }

        /// <summary>
        /// Saves one natural-size label as JPEG; a bad quality, dpi or index all end as false.
        /// </summary>
        public static bool SaveAsJPG(Region region, int labelIndex, int dpi, int quality, string path)
        {
            Stream bmp = ExportToJPG(region, labelIndex, dpi, quality);
            if (bmp == null)
                return false;

            return ExportUtils.SaveToFile(bmp, path, ExtensionJPG);
        }

        public static bool SaveAsJPG(Region region, int labelIndex, int dpi, int quality, double width, double height, string path)
        {
            Stream jpg = ExportToJPG(region, labelIndex, dpi, quality, width, height);

            if (jpg == null)
                return false;

            return ExportUtils.SaveToFile(jpg, path, ExtensionJPG);
        }

        /// <summary>
        /// An empty list is treated as failure alongside null; otherwise ExportUtils.SaveToFiles
        /// receives all streams with the one path and the extension.
        /// </summary>
        public static bool SaveAsJPG(Design design, int dpi, int quality, string path)
        {
            var regionsAsJpgStreams = ExportToJPG(design, dpi, quality);

            if (regionsAsJpgStreams == null || regionsAsJpgStreams.Count == 0)
                return false;

            return ExportUtils.SaveToFiles(regionsAsJpgStreams, path, ExtensionJPG);
        }

        public static bool SaveAsJPG(Design design, int dpi, int quality, double width, double height, string path)
        {
            var regionsAsJpgStreams = ExportToJPG(design, dpi, quality, width, height);

            if (regionsAsJpgStreams == null || regionsAsJpgStreams.Count == 0)
                return false;

            return ExportUtils.SaveToFiles(regionsAsJpgStreams, path, ExtensionJPG);
        }

        /// <summary>
        /// Saves one natural-size label as BMP, returning false if the export gave null.
        /// </summary>
        public static bool SaveAsBMP(Region region, int labelIndex, int dpi, string path)
        {
            Stream bmp = ExportToBMP(region, labelIndex, dpi);
            if (bmp == null)
                return false;

            return ExportUtils.SaveToFile(bmp, path, ExtensionBMP);
        }

        /// <summary>
        /// No renderOverride is passed here, so the sized label is drawn with
        /// DefaultRenderOverride.
        /// </summary>
        public static bool SaveAsBMP(Region region, int labelIndex, int dpi, double width, double height, string path)
        {
            Stream bmp = ExportToBMP(region, labelIndex, dpi, width, height);

            if (bmp == null)
                return false;

            return ExportUtils.SaveToFile(bmp, path, ExtensionBMP);
        }

        /// <summary>
        /// Calls ExportToBMP(design, dpi) with its defaults: no length override and blank labels
        /// included.
        /// </summary>
        public static bool SaveAsBMP(Design design, int dpi, string path)
        {
            var regionsAsBmpStreams = ExportToBMP(design, dpi);

            if (regionsAsBmpStreams == null || regionsAsBmpStreams.Count == 0)
                return false;

            return ExportUtils.SaveToFiles(regionsAsBmpStreams, path, ExtensionBMP);
        }

        public static bool SaveAsBMP(Design design, int dpi, double width, double height, string path)
        {
            var regionsAsBmpStreams = ExportToBMP(design, dpi, width, height);

            if (regionsAsBmpStreams == null || regionsAsBmpStreams.Count == 0)
                return false;

            return ExportUtils.SaveToFiles(regionsAsBmpStreams, path, ExtensionBMP);
        }

        /// <summary>
        /// Saves one natural-size label as PNG, returning false if the export gave null.
        /// </summary>
        public static bool SaveAsPNG(Region region, int labelIndex, int dpi, string path)
        {
            Stream png = ExportToPNG(region, labelIndex, dpi);
            if (png == null)
                return false;

            return ExportUtils.SaveToFile(png, path, ExtensionPNG);
        }

        public static bool SaveAsPNG(Region region, int labelIndex, int dpi, double width, double height, string path)
        {
            Stream png = ExportToPNG(region, labelIndex, dpi, width, height);

            if (png == null)
                return false;

            return ExportUtils.SaveToFile(png, path, ExtensionPNG);
        }

        /// <summary>
        /// Calls ExportToPNG(design, dpi) with its defaults: no length override and blank labels
        /// included.
        /// </summary>
        public static bool SaveAsPNG(Design design, int dpi, string path)
        {
            var regionsAsPngStreams = ExportToPNG(design, dpi);

            if (regionsAsPngStreams == null || regionsAsPngStreams.Count == 0)
                return false;

            return ExportUtils.SaveToFiles(regionsAsPngStreams, path, ExtensionPNG);
        }

        /// <summary>
        /// Saves every label scaled to cover width × height; an empty list, as for a design with no
        /// labels, returns false.
        /// </summary>
        public static bool SaveAsPNG(Design design, int dpi, double width, double height, string path)
        {
            var regionsAsPngStreams = ExportToPNG(design, dpi, width, height);

            if (regionsAsPngStreams == null || regionsAsPngStreams.Count == 0)
                return false;

            return ExportUtils.SaveToFiles(regionsAsPngStreams, path, ExtensionPNG);
        }

        #endregion
    }
}
