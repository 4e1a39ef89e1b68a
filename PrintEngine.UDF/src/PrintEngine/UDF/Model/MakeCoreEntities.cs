using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Creates the core label entities (text, image, barcode, group, polylines) through
    /// EntityFactory and places them; the grid builder and the label tools use it.
    /// </summary>
    public static class MakeCoreEntities
    {
        /// <summary>
        /// These are the type IDs EntityFactory is asked for; the Line and Rectangle IDs live on
        /// their own classes.
        /// </summary>
        public static readonly Guid RichTextTypeId = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66");
        public static readonly Guid ImageTypeId = new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E");
        public static readonly Guid BarcodeTypeId = new Guid("9CA4BBBE-7CF5-441b-984D-BF378F122262");
        public static readonly Guid PolyPolyLineTypeId = new Guid("3ED3AD31-8011-4d20-B127-51BC56A0BED3");

        /// <summary>Places the entity on the first label of the region.</summary>
        public static void AddEntityToRegion(EntityBase entity, Region region)
        {
            // The entity goes on label index 0 only.
            region.AddLabelEntity(entity, 0);
        }

        /// <summary>Places the entity on the labels the placement names.</summary>
        public static void AddEntityToRegion(EntityBase entity, Region region, LabelPlacementParam labelPlacement)
        {
            region.AddLabelEntity(entity, labelPlacement.StartLabelNumber, labelPlacement.EndLabelNumber,
                labelPlacement.EveryNLabels, labelPlacement.LabelProcessingDirection);
        }

        /// <summary>A line from the start to the end point (not yet placed on a label).</summary>
        public static LineEntity CreateLine(Region region, Point startPoint, Point endPoint)
        {
            // If the factory returns null or another type, a plain LineEntity is used.
            // ParentRegion is set before Initialize, so Initialize runs with the region set.
            var line = EntityFactory.GetLabelObject(LineEntity.LineTypeId) as LineEntity ?? new LineEntity();
            line.ParentRegion = region;
            line.Initialize();
            // This is set after Initialize, so 0.05 in wins over any thickness Initialize sets.
            line.LineThickness = 0.05;
            // Each point setter recomputes the bounds from the points.
            line.Point1 = startPoint;
            line.Point2 = endPoint;
            return line;
        }

        /// <summary>A rectangle over the bounds (not yet placed on a label).</summary>
        public static RectangleEntity CreateRectangle(Region region, Rect boundsRect)
        {
            var rectangle = EntityFactory.GetLabelObject(RectangleEntity.RectangleTypeId) as RectangleEntity ?? new RectangleEntity();
            rectangle.ParentRegion = region;
            rectangle.Initialize();
            rectangle.LineThickness = 0.05;
            rectangle.Position = boundsRect.TopLeft;
            rectangle.Width = boundsRect.Width;
            rectangle.Height = boundsRect.Height;
            return rectangle;
        }

        public static RichTextEntity CreateRichText(Region region, Point location)
        {
            return CreateRichText(region, location, string.Empty);
        }

        public static RichTextEntity CreateRichText(Region region, Point location, string text)
        {
            var richText = EntityFactory.GetLabelObject(RichTextTypeId) as RichTextEntity ?? new RichTextEntity();
            richText.ParentRegion = region;
            richText.Initialize();
            richText.Position = location;
            richText.Value.Text = text;
            return richText;
        }

        public static RichTextEntity CreateWrapRichText(Region region, Rect boundsRect)
        {
            var textEntity = EntityFactory.GetLabelObject(RichTextTypeId) as RichTextEntity ?? new RichTextEntity();
            textEntity.ParentRegion = region;
            textEntity.Initialize();
            textEntity.Position = boundsRect.TopLeft;
            textEntity.Width = boundsRect.Width;
            textEntity.Height = boundsRect.Height;
            textEntity.IsWrapText = true;
            return textEntity;
        }

        public static RichTextEntity CreateWrapRichText(Region region, Rect boundsRect, UdfFont font, string text)
        {
            var textEntity = CreateWrapRichText(region, boundsRect);
            // A new document replaces the one set up by Initialize. A null font leaves the new
            // document's own font in place.
            var doc = new RichTextDocument();
            if (font != null)
                doc.Font = font;
            doc.Text = text;
            textEntity.Value = doc;
            return textEntity;
        }

        public static BarcodeEntity CreateBarcode(Region region, Rect boundsRect)
        {
            var barcode = EntityFactory.GetLabelObject(BarcodeTypeId) as BarcodeEntity ?? new BarcodeEntity();
            barcode.ParentRegion = region;
            barcode.Initialize();
            barcode.Position = boundsRect.TopLeft;
            barcode.Width = boundsRect.Width;
            barcode.Height = boundsRect.Height;
            return barcode;
        }

        public static BarcodeEntity CreateBarcode(Region region, Rect boundsRect, string text, BarcodeType barcodeType, string fontFamily, double fontSize)
        {
            var barcode = CreateBarcode(region, boundsRect);
            barcode.BarcodeType = barcodeType;
            barcode.Font.FontFamily = fontFamily;
            barcode.Font.Size = fontSize;
            barcode.Value = text;
            return barcode;
        }

        /// <summary>Loads the image bytes of the stream; without stretching, the frame keeps the picture's aspect ratio.</summary>
        public static void LoadImage(ImageEntity imageEntity, Stream stream, bool isMetafile, bool stretchImage)
        {
            byte[] imageBytes;
            // The copy starts at the stream's current position. The stream is neither rewound nor
            // closed; the caller owns it.
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                imageBytes = copy.ToArray();
            }

            var fileStream = stream as FileStream;
            // A file name is known only for a FileStream; any other stream passes an empty name.
            imageEntity.Load(imageBytes, fileStream == null ? string.Empty : fileStream.Name, isMetafile);

            // The picture is fitted inside the frame, and the zero checks avoid a division by
            // zero. For a 1×1 frame and a 400×100 bitmap: height 1 gives width 4, which exceeds 1,
            // so width becomes 1 and height 0.25.
            if (!stretchImage && imageEntity.OriginalBitmapWidth > 0 && imageEntity.OriginalBitmapHeight > 0)
            {
                double height = imageEntity.Height;
                double width = height * imageEntity.OriginalBitmapWidth / imageEntity.OriginalBitmapHeight;
                if (width > imageEntity.Width)
                {
                    width = imageEntity.Width;
                    height = width * imageEntity.OriginalBitmapHeight / imageEntity.OriginalBitmapWidth;
                }
                imageEntity.Height = height;
                imageEntity.Width = width;
            }
        }

        public static ImageEntity CreateImage(Region region, Rect boundsRect, string imagePath, bool stretchImage)
        {
            var image = NewImage(region, boundsRect);
            // If the file is not valid, the image is returned empty at the bounds and no exception
            // is thrown.
            if (ImageEntity.IsValidFile(imagePath))
            {
                using (var fs = new FileStream(imagePath, FileMode.Open, FileAccess.Read))
                {
                    var fileExt = Path.GetExtension(imagePath);
                    // Metafiles are recognised by extension alone, in any letter case.
                    bool isMetafile = string.Equals(fileExt, ".wmf", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(fileExt, ".emf", StringComparison.OrdinalIgnoreCase);
                    LoadImage(image, fs, isMetafile, stretchImage);
                }
            }
            return image;
        }

        public static ImageEntity CreateImage(Region region, Rect boundsRect, Stream stream, bool isMetafile, bool stretchImage)
        {
            var image = NewImage(region, boundsRect);
            LoadImage(image, stream, isMetafile, stretchImage);
            return image;
        }

        /// <summary>An empty group with the bounds.</summary>
        public static GroupEntity CreateGroupEntity(Region region, Rect boundsRect, bool addToRegion)
        {
            // A group is built directly and not through EntityFactory.
            var group = new GroupEntity();
            group.ParentRegion = region;
            group.Initialize();
            group.Position = boundsRect.TopLeft;
            group.Width = boundsRect.Width;
            group.Height = boundsRect.Height;
            // This is the only Create method that places its result, and only on label 0 of a
            // non-null region.
            if (addToRegion && region != null)
                AddEntityToRegion(group, region);
            return group;
        }

        /// <summary>
        /// A group of the entities (its bounds follow them); not yet placed: the caller adds it
        /// to a label.
        /// </summary>
        public static GroupEntity CreateGroup(Region region, IEnumerable<EntityBase> entities)
        {
            var group = new GroupEntity();
            group.ParentRegion = region;
            group.Initialize();
            foreach (var entity in entities)
                group.AddEntity(entity);
            return group;
        }

        /// <summary>A poly-polyline made of the lines.</summary>
        public static PolyPolyLineEntity CreatePolyPoly(Region region, IEnumerable<PolyLine> polyLines)
        {
            var entity = EntityFactory.GetLabelObject(PolyPolyLineTypeId) as PolyPolyLineEntity ?? new PolyPolyLineEntity();
            entity.ParentRegion = region;
            entity.Initialize();
            foreach (var line in polyLines)
                entity.AddPolyLine(line);
            return entity;
        }

        /// <summary>
        /// A poly-polyline made of the lines; like the other Create methods it is not yet placed:
        /// the caller places it, with the placement or otherwise.
        /// </summary>
        public static PolyPolyLineEntity CreatePolyPoly(Region region, IEnumerable<PolyLine> polyLines, LabelPlacementParam labelPlacement)
        {
            return CreatePolyPoly(region, polyLines);
        }

        private static ImageEntity NewImage(Region region, Rect boundsRect)
        {
            var image = EntityFactory.GetLabelObject(ImageTypeId) as ImageEntity ?? new ImageEntity();
            image.ParentRegion = region;
            image.Initialize();
            image.Position = boundsRect.TopLeft;
            image.Width = boundsRect.Width;
            image.Height = boundsRect.Height;
            return image;
        }
    }
}
