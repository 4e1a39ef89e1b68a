/*
 * Builds PDF documents from label designs with PDFsharp and returns them as memory streams or
 * saves them to files, one page per label. Each page walks the label's printable non-container
 * entities, updates each entity for the label index and passes it to a renderer found by shape
 * type id, then by type id. When RenderOutline is set, outline renderers are used instead, and
 * named group entities also get their name drawn centred in their bounds. Designs can be passed as
 * objects or as serialized streams, which are deserialized first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace ExportUDF
{
    public class PDFExporter
    {
        #region Private fields

        /// <summary>
        /// Guards the lazy creation of the shared Default instance.
        /// </summary>
        private static readonly object Locker = new object();

        private const string ExtensionPDF = ".pdf";

        #endregion
        #region Public properties

        private static PDFExporter _default;

        /// <summary>
        /// Double-checked creation: the outer null test skips the lock once the instance exists,
        /// and the inner test stops two threads that both saw null from creating two instances. The
        /// shared instance starts with RenderOutline false, and changing that setting affects every
        /// user of Default.
        /// </summary>
        public static PDFExporter Default
        {
            get
            {
                if (_default == null)
                {
                    lock (Locker)
                    {
                        if (_default == null)
                        {
                            _default = new PDFExporter();
                        }
                    }
                }

                return _default;
            }
        }

        /// <summary>
        /// Checked for each entity drawn to choose between the outline renderers and the normal PDF
        /// renderers.
        /// </summary>
        public bool RenderOutline { get; set; } 

        #endregion

        #region ctor

        public PDFExporter()
            : this(false)
        { }

        public PDFExporter(bool renderOutline)
        {
            RenderOutline = renderOutline;
        } 

        #endregion

        #region Add Label Methods

        private void AddLabelToPDF(PdfDocument document, double width, double height, LabelContent labelContent, int labelIndex)
        {
            var page = document.AddPage();
            page.Height = new XUnit(height, XGraphicsUnit.Inch);
            page.Width = new XUnit(width, XGraphicsUnit.Inch);

            // The page size is set in inches and the graphics unit is inches, so renderers draw
            // entity coordinates as inch values.
            using (XGraphics drawingContext = XGraphics.FromPdfPage(page, XGraphicsUnit.Inch))
            {
                foreach (EntityBase labelObject in labelContent.LabelEntities.GetNonContainerEntities())
                {
                    if (!labelObject.CanPrint)
                        continue;

                    // This runs before either renderer path, so both draw the entity as updated
                    // for this label index.
                    labelObject.UpdateEntityState(labelIndex);
                    if (RenderOutline)
                    {
                        // Shape type id is tried before type id, and an entity with neither
                        // registered is skipped without error.
                        IPDFOutlineRenderer renderer = PDFOutlineRendererFactory.GetRenderer(labelObject.ShapeTypeId) ??
                                                       PDFOutlineRendererFactory.GetRenderer(labelObject.TypeId);
                        if (renderer != null)
                        {
                            renderer.Render(drawingContext, labelObject);
                            // Only named group entities get text, and it is drawn after their
                            // outline so it lies on top.
                            if (!String.IsNullOrEmpty(labelObject.Name) && labelObject is GroupEntity)
                            {
                                ExportOutlineText(drawingContext, (GroupEntity)labelObject);
                            }
                        }
                    }
                    else
                    {
                        IPDFRenderer renderer = null;
                        // Group entities of this one shape type skip the shape-type lookup and go
                        // straight to the type-id renderer. All other entities try their shape
                        // type first.
                        if (!(labelObject is GroupEntity) || (labelObject.ShapeTypeId != Guid.Parse("006A4243-C44E-47D3-86E4-690ADD99A87E")))
                        {
                            renderer = PDFRendererFactory.GetRenderer(labelObject.ShapeTypeId);
                        }
                        if (renderer == null)
                        {
                            renderer = PDFRendererFactory.GetRenderer(labelObject.TypeId);
                        }
                        if (renderer != null) renderer.Render(drawingContext, labelObject);
                    }
                }
            }
        }

        private void AddLabelToPDF(PdfDocument document, PageProperties pageProperties, LabelContent labelContent, int labelIndex)
        {
            // Landscape uses the sub-label width and height as they are; any other orientation
            // swaps them. For example, a sub-label 4 wide and 2 high gives a portrait page 2 wide
            // and 4 high.
            var labelWidth = (pageProperties.PageOrientation == PageOrientation.Landscape) ?
                pageProperties.SubLabelWidth : pageProperties.SubLabelHeight;
            var labelHeight = (pageProperties.PageOrientation == PageOrientation.Landscape) ?
                pageProperties.SubLabelHeight : pageProperties.SubLabelWidth;
            AddLabelToPDF(document, labelWidth, labelHeight, labelContent, labelIndex);
        } 

        private Rect GetEntityBounds(GroupEntity entity)
        {
            // Bounds come only from the points of the group's direct poly-polyline children,
            // relative to the group. At least one point must exist, because Min and Max throw on
            // an empty sequence.
            var points = entity.EntityList.OfType<PolyPolyLineEntity>().SelectMany(lamItem => lamItem.PolyLines).SelectMany(lamItem => lamItem.Points);
            var bounds = new Rect(new Point(points.Min(lamItem => lamItem.X), points.Min(lamItem => lamItem.Y)), new Point(points.Max(lamItem => lamItem.X), points.Max(lamItem => lamItem.Y)));
            // The box is shifted by the group position. When the group is rotated, it is then
            // rotated about the group's centre and replaced by the axis-aligned box that encloses
            // the result.
            bounds.Offset(entity.Position.X, entity.Position.Y);
            if (entity.Rotation != 0)
            {
                var center = new Point(entity.Position.X + entity.Width / 2, entity.Position.Y + entity.Height / 2);
                bounds = new RotateTransform(entity.Rotation, center.X, center.Y).TransformBounds(bounds);
            }
            return bounds;
        }

        private void ExportOutlineText(XGraphics context, GroupEntity entity)
        {
            var entityBounds = GetEntityBounds(entity);
            double angle;
            // Rounding to two decimals keeps near-square shapes horizontal. A taller shape gets
            // 90-degree text, and its bounds are rotated by -90 about their centre so the text
            // box's width runs along the long side, for example a 1 x 3 box becomes 3 x 1.
            if (Math.Round(entityBounds.Height, 2) > Math.Round(entityBounds.Width, 2))
            {
                angle = 90;
                entityBounds = new RotateTransform(-angle, entityBounds.GetCenter().X, entityBounds.GetCenter().Y).TransformBounds(entityBounds);
            }
            else
                angle = 0;

            // The text entity comes from the entity factory and is initialised before any of its
            // properties are set.
            var textEntity = (RichTextEntity)EntityFactory.GetLabelObject(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
            textEntity.Initialize();

            textEntity.IsWrapText = true;
            textEntity.Width = entityBounds.Width;
            textEntity.Height = entityBounds.Height;
            textEntity.Position = entityBounds.TopLeft;
            textEntity.Rotation = angle;
            textEntity.Value.TextAlignment = TextAlignment.Center;
            textEntity.VerticalTextAlignment = VerticalAlignment.Center;
            textEntity.Value.Text = entity.Name;
            // The text is drawn by the normal PDF renderer for the text entity's shape type, even
            // in outline mode.
            PDFRendererFactory.GetRenderer(textEntity.ShapeTypeId).Render(context, textEntity);
        }

        #endregion

        #region Export to PDF

        public Stream ExportToPDF(Region region, int labelIndex)
        {
            // An index outside 0 to count-1 gives null, which SaveAsPDF turns into false.
            if (labelIndex > region.LabelContents.Count - 1 || labelIndex < 0) return null;
            var document = new PdfDocument();

            AddLabelToPDF(document, region.PageProperties, region.LabelContents.ToList()[labelIndex], labelIndex);
            var result = new MemoryStream();
            // Passing false keeps the memory stream open so it can be returned. It is left
            // positioned after the written data, and SaveToFile rewinds it.
            document.Save(result, false);
            return result;
        }

        public Stream ExportToPDF(Design design)
        {
            var document = new PdfDocument();

            foreach (var region in design.Regions)
            {
                // Labels numbered above the last printable label number are left out. labelIndex
                // counts only the labels added, so it has no gaps within a region and restarts at
                // 0 for each region.
                var lastPrintableLabelNbr = region.LabelContents.GetLastPrintableLabelNbr();
                int labelIndex = 0;
                foreach (var labelContent in region.LabelContents)
                {
                    if (labelContent.LabelNumber <= lastPrintableLabelNbr)
                        AddLabelToPDF(document, region.PageProperties, labelContent, labelIndex++);
                }
            }
            var result = new MemoryStream();
            document.Save(result, false);
            return result;
        }

        public Stream ExportToPDF(Design design, double width, double height)
        {
            var document = new PdfDocument();

            foreach (var region in design.Regions)
            {
                int labelIndex = 0;
                foreach (var labelContent in region.LabelContents)
                {
                    // Every label is added at the given size in inches, without the
                    // printable-label cutoff used by ExportToPDF(Design).
                    AddLabelToPDF(document, width, height, labelContent, labelIndex++);
                }
            }
            
            var result = new MemoryStream();
            document.Save(result, false);
            return result;
        }

        public Stream ExportToPDF(Stream stream)
        {
            // Deserialization always starts at position 0, whatever position the caller left. The
            // version map it returns is not used.
            stream.Position = 0;
            Dictionary<string, string> udfVersions;
            var serializer = new UdfSerializer();
            var design = serializer.Deserialize(stream, out udfVersions);
            return ExportToPDF(design);
        }

        public Stream ExportToPDF(Stream stream, double width, double height)
        {
            stream.Position = 0;
            Dictionary<string, string> udfVersions;
            var serializer = new UdfSerializer();
            var design = serializer.Deserialize(stream, out udfVersions);
            return ExportToPDF(design, width, height);
        }

        #endregion

        #region Save As PDF

        public bool SaveAsPDF(Region region, int labelIndex, string path)
        {
            Stream result = ExportToPDF(region, labelIndex);
            if (result == null) return false;
            return ExportUtils.SaveToFile(result, path, ExtensionPDF);
        }

        /// <summary>
        /// Deserialization and rendering errors propagate as exceptions; false comes only from a
        /// null export or a failed SaveToFile.
        /// </summary>
        public bool SaveAsPDF(Design design, string path)
        {
            Stream result = ExportToPDF(design);
            if (result == null) return false;
            return ExportUtils.SaveToFile(result, path, ExtensionPDF);
        }

        public bool SaveAsPDF(Stream stream, string path)
        {
            Stream result = ExportToPDF(stream);
            if (result == null) return false;
            return ExportUtils.SaveToFile(result, path, ExtensionPDF);
        } 

        #endregion
    }
}
