using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;

using PrintEngine.LabelProperties;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Static helpers that build label designs, their regions and the image, text and line objects
    /// placed on them.
    /// </summary>
    public class UdfObjectCreationHelper
    {
        #region Public Methods

        /// <summary>
        /// Adds one region, and a second for a double-sided part; each gets its own template region
        /// when the background file exists.
        /// </summary>
        public static UDF.Design CreateNewDesign( LabelPartInfo labelPart, string backgroundImage )
        {
            UDF.Design design = new UDF.Design();

            CreateRegionAndAddToDesign( design, labelPart, backgroundImage );

            if ( labelPart.IsDoubleSided ) CreateRegionAndAddToDesign( design, labelPart, backgroundImage );

            return design;
        }

        /// <summary>
        /// Same as the two-argument overload, but every region then gets labelBackColor as its back
        /// color.
        /// </summary>
        public static UDF.Design CreateNewDesign(LabelPartInfo labelPart, string backgroundImage, Color labelBackColor )
        {
            UDF.Design design = new UDF.Design();

            CreateRegionAndAddToDesign(design, labelPart, backgroundImage);

            if ( labelPart.IsDoubleSided )
            {
                // For this one part the second region is built without a background, so it gets no
                // template region.
                if(Guid.Equals(labelPart.Id, new Guid("{acfcaf6d-f180-4b0b-84b7-93a62f9be284}")))
                {
                    //I couldn't figure out what is causing problems when used on BCN 3/4" OD. (acfcaf6d-f180-4b0b-84b7-93a62f9be284)
                    //I can't create a template on that label or if the back and front are the same design, it doesn't let me modify the front.
                    //You can't select anything on it so we just wont add the background to the 2nd region.
                    CreateRegionAndAddToDesign(design, labelPart, null);
                }
                else
                {
                    CreateRegionAndAddToDesign(design, labelPart, backgroundImage);
                }      
            }

            // Runs after both regions exist so the back color covers the second side too.
            foreach ( var region in design.Regions )
            {
                region.BackColor = labelBackColor;
            }

            return design;
        }

        /// <summary>
        /// Builds a fixed guide line: it cannot be moved or selected and is locked.
        /// </summary>
        public static LineEntity CreateLine(Point point1, Point point2, DefaultProperties defaultProperties, double lineThickness)
        {
            LineEntity line = (LineEntity)EntityFactory.GetLabelObject(LineTool.ToolGuid);
            line.Initialize();

            // Defaults go first so the thickness and end points set below win over them.
            defaultProperties.Apply(line);
            line.LineThickness = lineThickness;
            line.Point1 = point1;
            line.Point2 = point2;

            line.CanMove = false;
            line.CanSelect = false;
            line.IsLocked = true;

            return line;
        }

        public static ImageEntity CreateImageObject( UDF.Region region, string filePath )
        {
            // Try to detect if this is a vector file based on extension
            // There are quite a few more vector file extensions, but it seems
            // to be complicated to try to find all of them
            string extension = System.IO.Path.GetExtension( filePath );
            // Only .wmf and .emf count as metafiles, case-insensitively; every other extension is
            // loaded as a raster image.
            bool isMetafile = string.Compare( extension, ".wmf", StringComparison.OrdinalIgnoreCase ) == 0 ||
                              string.Compare( extension, ".emf", StringComparison.OrdinalIgnoreCase ) == 0;

            byte[] label;

            // Make sure we can load it into memory and close the handle in case the true type is a UDF
            using ( FileStream stream = new FileStream( filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read ) )
            {
                // The whole file is read into memory so the stream is closed before the image is
                // loaded.
                label = new byte[stream.Length];

                int cur = 0, count = 0;

                // Read may return fewer bytes than asked, so it loops until Read returns 0; cur is
                // the next write offset in the buffer.
                while ( ( count = stream.Read( label, cur, (int)Math.Min( stream.Length, stream.Length - cur ) ) ) > 0 )
                    cur += count;
            }

            return CreateImageObject( region, label, filePath, isMetafile );
        }

        public static ImageEntity CreateImageObject( UDF.Region region, byte[] imageData )
        {
            return CreateImageObject( region, imageData, String.Empty, false );
        }

        public static ImageEntity CreateImageObject(Region region, BitmapImage image)
        {
            return CreateImageObject(region, image, string.Empty, false);
        }

        public static RichTextEntity CreateTextObject( UDF.Region region, UdfFont font )
        {
            // ParentRegion is set before Initialize, as in the other factory methods.
            RichTextEntity label = (RichTextEntity)EntityFactory.GetLabelObject( FreeFormRichTextTool.ToolGuid );
            label.ParentRegion = region;
            label.Initialize();

            RichTextDocument doc = new RichTextDocument();
            doc.Font = font;

            // Starts the document with no paragraphs; only the font is carried over.
            doc.Paragraphs.Clear();

            label.Value = doc;

            return label;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Adds the region to the design first; a template region is added only for a non-empty
        /// path to a file that exists.
        /// </summary>
        internal static Region CreateRegionAndAddToDesign( Design parentDesign, LabelPartInfo labelPart, string backgroundImage )
        {
            Region region = labelPart.CreateRegion( parentDesign, false );

            parentDesign.Regions.Add( region );

            //Create the Template Region for the Label
            if (backgroundImage != null &&
                backgroundImage != string.Empty &&
                File.Exists(backgroundImage))
            {
                // The template region is a clone of the design region, so both keep the same size
                // and position in their lists.
                var templateRegion = region.Clone( false );

                //Create a parallel Region in the TemplateRegions
                parentDesign.TemplateRegions.Add( templateRegion );
                // The template holds only the background, so no empty label contents are generated
                // for it.
                templateRegion.GenerateEmptyLabelContents = false;

                UdfObjectOperations.AddBackgroundImageToTemplate( templateRegion, backgroundImage );
            }

            return region;
        }

        /// <summary>
        /// Shared by the public overloads; filePath may be empty and isMetafile picks how the bytes
        /// are loaded.
        /// </summary>
        internal static ImageEntity CreateImageObject( UDF.Region region, byte[] imageData, string filePath, bool isMetafile )
        {
            ImageEntity label = (ImageEntity)EntityFactory.GetLabelObject( ImageTool.ToolGuid );
            label.ParentRegion = region;
            label.Initialize();

            label.Load( imageData, filePath, isMetafile );

            return label;
        }

        /// <summary>
        /// isMetafile is not passed on; the bitmap is loaded as given.
        /// </summary>
        internal static ImageEntity CreateImageObject(Region region, BitmapImage image, string filePath, bool isMetafile)
        {
            ImageEntity label = (ImageEntity)EntityFactory.GetLabelObject(ImageTool.ToolGuid);
            label.ParentRegion = region;
            label.Initialize();

            label.Load(image, filePath);

            return label;
        }

        internal static LineEntity CreateLineObject(Region region)
        {
            LineEntity label = (LineEntity)EntityFactory.GetLabelObject(LineTool.ToolGuid);
            label.ParentRegion = region;
            label.Initialize();

            return label;
        }

        #endregion

        #region Public Static Methods


        //Calculate some size options based on the partInfo.  
        public static void CalculateSize(LabelPartInfo partInfo, double continousPartHeight, out double width, out double height)
        {
            // Part sizes are stored in ten-thousandths; a Width of 20000 gives 2.0.
            double labelWidth = partInfo.Width / 10000.0;
             double labelHeight = partInfo.Height / 10000.0;

            if (partInfo.IsContinuous)
            {
                // Continuous parts take their height from the caller, not from the part.
                labelHeight = continousPartHeight;

                //We need to "swap" the height and width if the label is Width based OR Roll to Roll if the 
                //"Output" zones for the label are vertical. Some labels "read" the Zone as the right height, but
                //also the label part Width somehow represents the zone height? 
                if (partInfo.OutputOrientation == LabelOutputOrientation.OutputWidth)
                {
                    double workingWidth = labelWidth;
                    labelWidth = labelHeight;
                    labelHeight = workingWidth;
                }
            }

            //The label strip width label in the printer is set based off of the zone, so we need to adjust our labels to be more in line with this, for page length, have to go off zone height,
            //the zone height is the same whether in continuous or not.  If not continuous, don't consider the bleed, that can be added for each to get it to the final height
            bool isContinuous = (partInfo.OutputOrientation == LabelOutputOrientation.OutputWidth);
            // Without zones, the page height falls back to the label size on the strip axis.
            double labelWidthTotal = isContinuous ? labelHeight : labelWidth;
            if (partInfo.Zones.Count > 0)
            {
                LabelZoneInfo zone = partInfo.Zones[0];
                // The first zone, when present, sets the page height, e.g. a zone Height of 7500
                // gives 0.75 for OutputWidth.
                labelWidthTotal = isContinuous ? zone.Height / 10000.0 : zone.Width / 10000.0;
            }

            //For width, if continuous, switch width to height.  If not continuous, layout is as-is
            double labelHeightTotal = partInfo.OutputOrientation == LabelOutputOrientation.OutputWidth ? labelWidth : labelHeight;

            // The results cross over: width comes from labelHeightTotal and height from
            // labelWidthTotal.
            width = labelHeightTotal;
            height = labelWidthTotal;
        }

        #endregion
    }
}
