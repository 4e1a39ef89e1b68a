/*
 * Helpers that build regions and label entities for callers. Each Create method asks EntityFactory
 * for an entity by a fixed type Guid, attaches it to the region and calls Initialize. Only then
 * does it apply position, size and content, so those values replace whatever Initialize set. The
 * image helpers read picture bytes through LoadImage, which can also shrink the entity to the
 * picture's proportions. The rich-text helpers build on one another, and AppendText extends an
 * existing document.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using DrawingSystem = System.Drawing;

namespace PrintEngine.UDF.Version1
{
  /// <summary>
  /// Contains syntax sugar for making Core Entities. 
  /// </summary>
  public static class MakeCoreEntities
  {
    private static LabelPlacementParam m_defaultlabelPlacement;

    /// <summary>
    /// Return global instance of default label placement parameter
    /// </summary>
    private static LabelPlacementParam DefaultLabelPlacement
    {
      get
      {
        // Created and given its defaults on first access. The same instance is then reused by
        // every AddEntityToRegion call that omits a placement.
        if (m_defaultlabelPlacement == null)
        {
          m_defaultlabelPlacement = new LabelPlacementParam();
          m_defaultlabelPlacement.SetDefaults();
        }
        return m_defaultlabelPlacement;
      }
    }

    public static Region CreateNewRegion()
    {
      return new Region { Name = "default" };
    }

    /// <summary>
    /// Makes the whole region one sub-label: a 1 by 1 grid with no margins or gaps, and a sub-label
    /// size equal to the region. For example, width 4 and height 2 give a single 4 by 2 label in
    /// portrait.
    /// </summary>
    public static void SetupDefaultRegion(double width, double height, Region region)
    {
      region.Width = width;
      region.Height = height;
      region.PageProperties.LeftMargin = 0;
      region.PageProperties.TopMargin = 0;
      region.PageProperties.SubLabelWidth = width;
      region.PageProperties.SubLabelHeight = height;
      region.PageProperties.HorizontalQty = 1;
      region.PageProperties.VerticalQty = 1;
      region.PageProperties.HorizontalGap = 0;
      region.PageProperties.VerticalGap = 0;
      region.PageProperties.PageOrientation = PageOrientation.Portrait;
    }

    /// <summary>
    /// Covenience method for Adding a label entity to a label for all labels
    /// </summary>
    public static void AddEntityToRegion(EntityBase entity, Region region)
    {
      AddEntityToRegion(entity, region, DefaultLabelPlacement);
    }

    /// <summary>
    /// Covenience method for Adding a label entity to a label
    /// </summary>
    public static void AddEntityToRegion(EntityBase entity, Region region, LabelPlacementParam labelPlacement)
    {
      // Unpacks the placement into the arguments Region.AddLabelEntity takes. The two-argument
      // overload supplies the shared default placement.
      region.AddLabelEntity(entity
          , labelPlacement.StartLabelNumber, labelPlacement.EndLabelNumber, labelPlacement.EveryNLabels
          , labelPlacement.LabelProcessingDirection
          , labelPlacement.StartLabelPos
          , labelPlacement.VerticalOverride);
    }


    public static LineEntity CreateLine(Region region, Point startPoint, Point endPoint)
    {
      // The as cast yields null if the factory returns nothing or another type. The method then
      // returns null without touching the region.
      LineEntity line = EntityFactory.GetLabelObject(new Guid("013E87E5-604E-4E45-A7A4-F12DCC08DCA3")) as LineEntity;
      if (line != null)
      {
        line.ParentRegion = region;
        line.Initialize();
        line.LineThickness = 0.05;
        line.Point1 = startPoint;
        line.Point2 = endPoint;
      }
      return line;
    }

    
    public static RectangleEntity CreateRectangle(Region region, Rect boundsRect)
    {
      RectangleEntity rectangle = EntityFactory.GetLabelObject(new Guid("2B0AA1D3-9929-4DCA-8D3D-278440B6CAD6")) as RectangleEntity;
      if (rectangle != null)
      {
        rectangle.ParentRegion = region;
        rectangle.Initialize();
        rectangle.LineThickness = 0.05;
        rectangle.Position = boundsRect.TopLeft;
        rectangle.Width = boundsRect.Width;
        rectangle.Height = boundsRect.Height;
      }
      return rectangle;
    }


    public static BarcodeEntity CreateBarcode(Region region, Rect boundsRect)
    {
      BarcodeEntity barcode = EntityFactory.GetLabelObject(new Guid("9CA4BBBE-7CF5-441b-984D-BF378F122262")) as BarcodeEntity;
      if (barcode != null)
      {
        barcode.ParentRegion = region;
        barcode.Initialize();
        barcode.Position = boundsRect.TopLeft;
        barcode.Width = boundsRect.Width;
        barcode.Height = boundsRect.Height;
      }
      return barcode;
    }

    /// <summary>
    /// Same setup as the bounds-only overload, then sets the barcode type, font and value.
    /// </summary>
    public static BarcodeEntity CreateBarcode(Region region, Rect boundsRect, string text, BarcodeType barcodeType, string fontFamily, double fontSize)
    {
      BarcodeEntity barcode = EntityFactory.GetLabelObject(new Guid("9CA4BBBE-7CF5-441b-984D-BF378F122262")) as BarcodeEntity;
      if (barcode != null)
      {
        barcode.ParentRegion = region;
        barcode.Initialize();
        barcode.Position = boundsRect.TopLeft;
        barcode.Width = boundsRect.Width;
        barcode.Height = boundsRect.Height;
        barcode.BarcodeType = barcodeType;
        barcode.Font.FontFamily = fontFamily;
        barcode.Font.Size = fontSize;
        barcode.Value = text;
      }
      return barcode;
    }

    public static void LoadImage(ImageEntity imageEntity, Stream stream, bool isMetafile, bool stretchImage)
    {
      byte[] imageBytes = null;
      // The buffer is sized to the whole stream, so the stream must support Length. Reading starts
      // from the stream's current position.
      imageBytes = new Byte[stream.Length];
      int startIndex = 0;
      int readLength = 0;
      // The requested count reduces to the bytes still unread. For example, a 10-byte stream read
      // as 6 then 4 next asks for 0; Read returns 0 and the loop ends. A stream that runs out
      // early also ends the loop when Read returns 0.
      while ((readLength = stream.Read(imageBytes, startIndex, (int)Math.Min(stream.Length, stream.Length - startIndex))) > 0)
      {
        startIndex += readLength;
      }
      var fs =  stream as System.IO.FileStream;
      // Only a FileStream carries a path; any other stream passes string.Empty to Load.
      var filePath = fs == null ? string.Empty : fs.Name;
      imageEntity.Load(imageBytes, filePath, isMetafile);

      if (!stretchImage)
      {
        // if the aspect ratio of design is ignored then
        // adjust the design to match the aspect ratio of image
        var loadedBitmap = imageEntity.GetBitmapImage();

        // Keeps the entity's height and derives the width from the picture's proportions. If that
        // width overflows the box, the width is capped and the height is derived instead. For
        // example, a 2 by 1 box and a 400 by 100 picture first give width 4, which exceeds 2, so
        // the result is 2 by 0.5.
        double height = imageEntity.Height, width = 0;
        width = height * imageEntity.OriginalBitmapWidth / imageEntity.OriginalBitmapHeight;
        // if after this the width spills over the container, then adjust
        // the height instead
        if (width > imageEntity.Width)
        {
          width = imageEntity.Width;
          height = width * imageEntity.OriginalBitmapHeight / imageEntity.OriginalBitmapWidth;
        }
        imageEntity.Height = height;
        imageEntity.Width = width;
      }
    }


    /// <summary>
    /// Returns either an image entity or, for a .xaml file, the entity produced by
    /// Wmf2UdfConvertor. If IsValidFile rejects the path, the factory's image entity is returned
    /// without a region, Initialize or bounds.
    /// </summary>
    public static EntityBase CreatePolyLineOrImage(Region region, Rect boundsRect, string imagePath, bool stretchImage, Color foregroundColor, Color backgroundColor)
    {

      var imageEntity = EntityFactory.GetLabelObject(new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E")) as ImageEntity;
      if (ImageEntity.IsValidFile(imagePath))
      {
        using (var fs = new FileStream(imagePath, FileMode.Open, FileAccess.Read))
        {
          var fileExt = Path.GetExtension(imagePath);

          // These extension checks use the current culture and ignore case. A .wmf or .emf file is
          // marked as a metafile for LoadImage.
          bool isXaml = string.Compare(fileExt, ".xaml", StringComparison.CurrentCultureIgnoreCase) == 0;
          bool isMetafile = string.Compare(fileExt, ".WMF", StringComparison.CurrentCultureIgnoreCase) == 0
              || string.Compare(fileExt, ".EMF", StringComparison.CurrentCultureIgnoreCase) == 0;
          if (!isXaml)
          {
            imageEntity.ParentRegion = region;
            imageEntity.Initialize();
            imageEntity.Position = boundsRect.TopLeft;
            imageEntity.Width = boundsRect.Width;
            imageEntity.Height = boundsRect.Height;

            LoadImage(imageEntity, fs, isMetafile, stretchImage);

            return imageEntity;
          }
          else
          {
            var polyLineEntity = Wmf2UdfConvertor.GetUdfEntityFromXamlPath(imagePath
              , foregroundColor, backgroundColor, boundsRect);


            polyLineEntity.ParentRegion = region;
            polyLineEntity.Position = boundsRect.TopLeft;

            // Scales the converted shape to the requested box. For example, a 1.5-wide shape in a
            // 3-wide box gets a width ratio of 2.
            var widthRatio = boundsRect.Width / polyLineEntity.Width;
            var heightRatio = boundsRect.Height / polyLineEntity.Height;

            polyLineEntity.Resize(widthRatio, heightRatio);
            return polyLineEntity;


          }
        }
      }

      return imageEntity;
    }


    public static ImageEntity CreateImage(Region region, Rect boundsRect, string imagePath, bool stretchImage)
    {
      // The entity is placed and sized before the file is checked, so an invalid path still
      // returns a positioned image with no picture loaded.
      var returnValue = EntityFactory.GetLabelObject(new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E")) as ImageEntity;
      returnValue.ParentRegion = region;
      returnValue.Initialize();
      returnValue.Position = boundsRect.TopLeft;
      returnValue.Width = boundsRect.Width;
      returnValue.Height = boundsRect.Height;
      if (ImageEntity.IsValidFile(imagePath))
      {
        using (var fs = new FileStream(imagePath, FileMode.Open, FileAccess.Read))
        {
          var fileExt = Path.GetExtension(imagePath);

          // Here the extension test is ordinal and case-insensitive.
          bool isMetafile = string.Compare(fileExt, ".wmf", StringComparison.OrdinalIgnoreCase) == 0
              || string.Compare(fileExt, ".emf", StringComparison.OrdinalIgnoreCase) == 0;

          LoadImage(returnValue, fs, isMetafile, stretchImage);
        }
      }
      return returnValue;
    }

    public static ImageEntity CreateImage(Region region, Rect boundsRect, Stream stream, bool isMetafile, bool stretchImage)
    {
      // This is a hard cast, so a factory result of another type throws instead of yielding null.
      // The given stream is read from its current position.
      var returnValue = (ImageEntity)EntityFactory.GetLabelObject(new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E"));
      returnValue.ParentRegion = region;
      returnValue.Initialize();
      returnValue.Position = boundsRect.TopLeft;
      returnValue.Width = boundsRect.Width;
      returnValue.Height = boundsRect.Height;

      LoadImage(returnValue, stream, isMetafile, stretchImage);
      return returnValue;
    }


    public static RichTextEntity CreateRichText(Region region, Point location)
    {
      return CreateRichText(region, location, string.Empty);
    }

    public static RichTextEntity CreateRichText(Region region, Point location, string text)
    {
      RichTextEntity richText = EntityFactory.GetLabelObject(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66")) as RichTextEntity;
      if (richText != null)
      {
        richText.ParentRegion = region;
        richText.Initialize();
        richText.Position = location;
        richText.Value.Text = text;
      }
      return richText;
    }

    /// <summary>
    /// Fixes the entity to the given bounds and turns on text wrapping.
    /// </summary>
    public static RichTextEntity CreateWrapRichText(Region region, Rect boundsRect)
    {
      RichTextEntity textEntity = EntityFactory.GetLabelObject(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66")) as RichTextEntity;
      if (textEntity != null)
      {
        textEntity.ParentRegion = region;
        textEntity.Initialize();
        textEntity.Position = boundsRect.TopLeft;
        textEntity.Width = boundsRect.Width;
        textEntity.Height = boundsRect.Height;
        textEntity.IsWrapText = true;
      }
      return textEntity;
    }

    public static RichTextEntity CreateWrapRichText(Region region, Rect boundsRect, UdfFont font, string text)
    {
      // Replaces the document that the wrap helper left on the entity with a new one carrying the
      // given font and text.
      RichTextEntity textEntity = CreateWrapRichText(region, boundsRect);
      RichTextDocument doc = new RichTextDocument();
      doc.Font = font;
      doc.Text = text;
      textEntity.Value = doc;
      return textEntity;
    }

    public static void AppendText(RichTextEntity textEntity, UdfFont font, string text, bool onNewLine)
    {
      // With onNewLine, a fresh empty paragraph is added first and receives the run. When
      // onNewLine is false, the document must already hold at least one paragraph, since the index
      // Count - 1 is used.
      if (onNewLine)
      {
        RichTextParagraph paragraph = new RichTextParagraph();
        textEntity.Value.Paragraphs.Add(paragraph);
      }

      // Appending to the last paragraph
      RichTextRun run = new RichTextRun();
      run.Font = font;
      run.Text = text;
      textEntity.Value.Paragraphs[textEntity.Value.Paragraphs.Count - 1].Runs.Add(run);
    }

  }
}
