using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.LabelProperties;
using PrintEngine.LabelPartsDB;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Renderers.AutoFit;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Provides extension methods for working with line mode labels.
    /// </summary>
    public static class LineModeHelper
    {
        #region variables

        /// <summary>
        /// Used when the default properties carry no font size, both for the initial size and in
        /// the permitted-line-count calculation.
        /// </summary>
        private const double DefaultLineModeFontSize = 11;

        // All font sizes that the Syranex printers support.
        private static readonly List<double> FontSizesCollection = new List<double>
        {
            1, 2, 3, 4, 6, 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72, 100, 150, 200, 250,
            300, 350, 400, 500, 600, 700, 800
        };

        #endregion // variables

        public static FontProperties GetFontProperty(this RichTextEntity richText)
        {
            if (richText == null)
            {
                return null;
            }

            var fontProps = new FontPropertyHolder();
            fontProps.LoadFromEntities(new List<EntityBase> { richText });
            return fontProps.Original;
        }

        public static RichTextEntity GetFirstNonEmptyLine(this Design design)
        {
            if (design == null)
                return null;

            foreach (var region in design.Regions)
            {
                var richText = region.GetFirstNonEmptyLine();
                if (richText != null)
                {
                    return richText;
                }
            }

            return null;
        }

        public static RichTextEntity GetFirstNonEmptyLine(this Region region)
        {
            if (region == null)
                return null;

            foreach (var labelContent in region.LabelContents)
            {
                // Lines that are blank but are placeholders or have a pick list still count as
                // non-empty.
                var richText =
                    labelContent.LabelEntities.GetNonContainerEntities<RichTextEntity>()
                                .FirstOrDefault(
                                    t =>
                                    !string.IsNullOrWhiteSpace(t.Value.Text) || t.IsPlaceholderOrHasPickList());
                            
                if (richText != null)
                {
                    return richText;
                }
            }

            return null;            
        }

        public static DocumentZonePropertiesWrapper GetDocumentZoneProperties(this ZoneContainerEntity zoneContainer)
        {
            var parentRegion = zoneContainer.ParentRegion;

            // The first non-empty line in the region is preferred. If there is none, the
            // container's first entity is used, and only when it is a RichTextEntity.
            var initialText = parentRegion?.GetFirstNonEmptyLine() ?? zoneContainer.LabelEntities.FirstOrDefault() as RichTextEntity;

            if (initialText == null)
                return null;

            var defaultProperties = new DefaultProperties();
            initialText.GetFontProperty().CopyTo(defaultProperties.FontProperties);

            var zoneProps = defaultProperties.DocumentZonePropertiesWrapper();
            zoneProps.IsWireMarked = zoneContainer.IsWiremarked;
            zoneProps.Rotation = zoneContainer.Rotation;
            zoneProps.VerticalAlignment = zoneContainer.VerticalAlignment;
            zoneProps.IsAutoFit = initialText.AutoFit;
            zoneProps.FixedLineCount = zoneContainer.FixedLineCount;

            return zoneProps;
        }

        public static void CreateAndFillInitialTextForZoneContainer(int labelNumber, Region region, DefaultProperties defaultProperties,
            IEnumerable<ZoneInfo> zoneInfoInInches, LabelPartInfo partInfo, string textName="")
        {
            // labelNumber is a zero-based index into LabelContents.
            if (region.LabelContents.Count < labelNumber + 1)
            {
                throw new Exception("No label content exists for this label number");
            }

            var initialText = new RichTextEntity();
            initialText.Initialize();
            // "Tg" has both an ascender and a descender, so the measured height covers a full
            // line. The text is cleared again once it has been measured.
            initialText.Value.Text = "Tg";
            initialText.PreserveOnEmptyText = true;

            // Vertical input is switched off on the shared defaults before they are applied. This
            // change stays on the caller's object.
            if (defaultProperties.RichTextProperties != null && defaultProperties.RichTextProperties.IsVerticalInputEnabled == true)
            {
                defaultProperties.RichTextProperties.IsVerticalInputEnabled = null;
            }

            defaultProperties?.Apply(initialText);

            initialText.VerticalTextAlignment = defaultProperties.StackedTextProperties.VerticalAlignment == null
                                         ? VerticalAlignment.Top
                                         : defaultProperties.StackedTextProperties.VerticalAlignment.Value;

            var renderer = RendererFactory.GetRenderer(initialText.TypeId);
            var bounds = renderer.CalculateBounds(initialText);
            initialText.RenderedWidthInLinemode = bounds.Width.DotsToInches();
            var lineHeight = bounds.Height.DotsToInches();
            initialText.Value.Text = string.Empty;

            var fontSizeInInches = defaultProperties?.FontProperties?.FontSize == null ? DefaultLineModeFontSize : defaultProperties.FontProperties.FontSize.Value;

            double newFontSize = 0;
            var permittedLineCount = CalculatePermittedLineCountAndMaxFontSize(zoneInfoInInches, defaultProperties, initialText, out newFontSize);

            // If the fit step picked a different size, the line is measured again so the width and
            // line height match the new font.
            if (newFontSize != fontSizeInInches && defaultProperties != null)
            {
                defaultProperties.FontProperties.FontSize = newFontSize;
                defaultProperties?.Apply(initialText);
                initialText.Value.Text = "Tg";
                bounds = renderer.CalculateBounds(initialText);
                initialText.RenderedWidthInLinemode = bounds.Width.DotsToInches();
                lineHeight = bounds.Height.DotsToInches();
                initialText.Value.Text = string.Empty;
            }

            foreach (var zoneInfo in zoneInfoInInches)
            {
                var zoneContainer = new ZoneContainerEntity
                {
                    ZoneBounds = new Rect(zoneInfo.Bounds.TopLeft, zoneInfo.Bounds.BottomRight),
                    ZoneId = zoneInfo.ZoneID,
                    VerticalAlignment = defaultProperties?.StackedTextProperties.VerticalAlignment ?? VerticalAlignment.Top,
                };

                zoneContainer.Position = zoneInfo.Bounds.TopLeft;

                defaultProperties?.Apply(zoneContainer);
                zoneContainer.VerticalAlignment = initialText.VerticalTextAlignment;

                initialText.ParentRegion = region;
                initialText.IsWrapText = true;
                initialText.DisableMultiLine = true;
                // Every line fills the zone's rotated width, so wrapping happens at the zone edge.
                initialText.Width = zoneContainer.GetRotatedBounds().Width;
                initialText.Height = lineHeight;
                initialText.CanResize = false;
                // Slit sleeves with several zones get slightly narrower lines and a small shift to
                // the right below. This applies only to lines not starting at x = 0.
                if (partInfo.IsSlitSleeve && zoneInfoInInches.Count() > 1)
                {
                    initialText.Width -= 0.01;
                }

                for (int i = 0; i < permittedLineCount; i++)
                {
                    initialText.LineNumber = i;
                    initialText.Position = new Point(zoneContainer.GetRotatedBounds().Left, lineHeight*i + zoneContainer.ZoneBounds.Top);

                    if (partInfo.IsSlitSleeve && zoneInfoInInches.Count() > 1)
                    {
                        if (initialText.Position.X > 0)
                        {
                           initialText.Position = new Point(initialText.Position.X + 0.001, initialText.Position.Y);
                        }
                    }

                    // One template entity is reused for every line, so each line added is a clone
                    // taken after its position and line number are set.
                    var lineClone = (RichTextEntity)initialText.Clone();
                    lineClone.Name = textName;
                    lineClone.Parent = zoneContainer;
                    zoneContainer.AddLabelEntity(lineClone);
                }

                region.AddLabelEntity(zoneContainer, labelNumber);
            }

            // Now start wiremarking after all of the RichTextEntities (that hold the wiremark) have been added.
            foreach (var zoneContainer in region.LabelContents[labelNumber].LabelEntities.OfType<ZoneContainerEntity>())
            {
                if (zoneContainer.IsWiremarked)
                {
                    zoneContainer.StartWireMark();
                }
            }
        }
                
        public static ZoneContainerEntity CloneLineModeZoneContainerAndClearTextLines(ZoneContainerEntity zoneContainerEntity)
        {
            if (zoneContainerEntity == null)
                throw new ArgumentNullException(nameof(zoneContainerEntity));

            var clone = (ZoneContainerEntity)zoneContainerEntity.Clone();
            clone.LabelEntities.Clear();
            foreach (var line in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                // Lines are cloned through the source container and then renumbered, so the copy's
                // line numbers are contiguous from its own order.
                var lineClone = zoneContainerEntity.CloneTextLine(line);
                lineClone.Parent = clone;
                clone.AddLabelEntity(lineClone);
            }
            clone.RenumberLines();

            return clone;
        }

        /// <summary>
        /// Computes the font height required to fit the specified number of rows within the 
        /// given font name and height constraints.
        /// </summary>
        /// <param name="numberOfRows">Number of rows.</param>
        /// <param name="fontName">Name of the font.</param>
        /// <param name="heightInDots">Height in dots.</param>
        /// <returns>Font height</returns>
        public static double GetFontHeightForRowCount(int numberOfRows, string fontName, double heightInDots)
        {
            // This is a first guess: dots at 96 per inch, turned into hundredths of an inch and
            // split across the rows. The autofit call below settles the final size. For example,
            // 192 dots over 2 rows gives 100.
            double testFontHeightHundredthsInches = (((double)heightInDots / 96) * 100) / numberOfRows;
            double lineHeight = (double)heightInDots / numberOfRows;
            var textToRender = "Wg";
            RichTextEntity richTextEntity = MakeCoreEntities.CreateRichText(null, new Point(0, 0), textToRender);
            var font = new UdfFont { Size = testFontHeightHundredthsInches, FontFamily = fontName };
            richTextEntity.Value.Font = font;
            richTextEntity.Value.Paragraphs[0].Font = font;
            richTextEntity.Value.Paragraphs[0].Runs[0].Font = font;

            // The very wide box means only the line height limits the fit.
            Size testSize = new Size(10000, lineHeight);
            AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(richTextEntity, richTextEntity.Value, testSize, false);
            var fontSize = richTextEntity.Value.Paragraphs[0].Runs[0].Font.Size; // font size is in inches * 100.

            return fontSize;
        }

        
        /// <summary>
        /// Computes the number of rows required to fit the specified RichTextEntity within the 
        /// given height constraint.
        /// </summary>
        /// <param name="fontSize">Font size.</param>
        /// <param name="fontName">Font name.</param>
        /// <param name="heightInDots">Height in dots.</param>
        /// <returns>Number of rows</returns>
        public static int GetNumberOfRows(double fontSize, string fontName, double heightInDots)
        {
            string textToRender = "Wg";
            var textEntity = MakeCoreEntities.CreateRichText(null, new Point(0, 0), textToRender);
            var font = new UdfFont {Size = fontSize, FontFamily = fontName};
            textEntity.Value.Font = font;
            textEntity.Value.Paragraphs[0].Font = font;
            textEntity.Value.Paragraphs[0].Runs[0].Font = font;
            
            var renderer = RendererFactory.GetRenderer(textEntity.TypeId);
            var bounds = renderer.CalculateBounds(textEntity);
            var lineHeight = bounds.Height;

            // Truncated to whole rows, with at least 1 even when one line is taller than the
            // height.
            int numRows = (int) (heightInDots/lineHeight);
            return (numRows == 0) ? 1 : numRows;
        }

        public static void SetRichTextEntityToRenderedLength(RichTextEntity richTextEntity)
        {
            //if this richtext is empty... nothing to do;
            if (richTextEntity == null || richTextEntity.ParentZoneContainer == null)
                return;

            //if WrapText is on, we can't tell the width of the text because it will get wrapped.  
            //we need to turn off Wraptext, get the rendered width and set the renderedwidthinlinemode, then turn wraptext back on.
            var isWrapText = richTextEntity.IsWrapText;
            // Wrapping is turned off so the measured width is the text's full unwrapped length.
            // The earlier setting is restored at the end.
            richTextEntity.IsWrapText = false;

            var shape = RendererFactory.GetRenderer(richTextEntity.ShapeTypeId);

            var bounds = shape.CalculateBounds(richTextEntity).DotsToInches();

            richTextEntity.RenderedWidthInLinemode = bounds.Width;

            if (richTextEntity.ParentZoneContainer.IsFixedSize)
            {
                // Fixed-size zones never get narrower than the zone, but the line may grow past
                // it.
                richTextEntity.Width = Math.Max(bounds.Width, richTextEntity.ParentZoneContainer.RotatedBoundsInInches().Width); ;
            }
            else if (richTextEntity.ParentZoneContainer.GetMaxWidth() < bounds.Width)
            {
                //get the zone boundaries...
                //set our rendered width to make it longer
                //reset the values in the lines\
                foreach (var label in richTextEntity.ParentZoneContainer.LabelEntities)
                {
                    // Every sibling line is widened together with the container, so all lines stay
                    // the same width as the longest.
                    label.Width = bounds.Width;
                }
                richTextEntity.ParentZoneContainer.Width = bounds.Width;
            }
            richTextEntity.IsWrapText = isWrapText;
        }


        #region private methods

        /// <summary>        
        /// Calculate the number of lines of text that will fit across all zones 
        /// involved with having line mode at a particular font size. If a zone runs
        /// out of room for all lines, reduce the font size so that smaller lines
        /// fit in each zone. This gives the user a sane initial line mode setup.
        /// 
        /// </summary>
        /// <param name="zoneInfoInInches">
        /// ZoneInfo zone boundaries. Boundaries in inches.</param>
        /// <param name="defaultProperties">Default text style to apply.</param>
        /// <param name="richTextEntity">Initial text rendered so that we can measure length and height</param>
        /// <param name="newFontSize">the font size to use as calculated by this function</param>
        /// <returns>the max number of lines we can use when we have a label that uses multiple zones</returns>
        private static int CalculatePermittedLineCountAndMaxFontSize(IEnumerable<ZoneInfo> zoneInfoInInches
                                                                   , DefaultProperties defaultProperties
                                                                   , RichTextEntity richTextEntity
                                                                   , out double newFontSize)
        {
            // newFontSize is set before the early return, so callers always get a usable size even
            // when they get the fallback line count of 1.
            newFontSize = defaultProperties?.FontProperties?.FontSize == null ? DefaultLineModeFontSize : defaultProperties.FontProperties.FontSize.Value;
            if (defaultProperties == null || richTextEntity == null || zoneInfoInInches.Count() == 0)
                return 1; // no lines, if data is missing.

            var permittedLineCounts = new List<int>();

            // Fit each combination of zone boundaries, font size and line height, to see if they all work
            foreach (var zoneInfo in zoneInfoInInches)
            {
                var currentRichTextEntity = (RichTextEntity)richTextEntity.Clone();

                var zoneContainer = new ZoneContainerEntity
                {
                    ZoneBounds = new Rect(zoneInfo.Bounds.TopLeft, zoneInfo.Bounds.BottomRight),
                    ZoneId = zoneInfo.ZoneID,
                    VerticalAlignment = defaultProperties?.StackedTextProperties.VerticalAlignment ??
                                        VerticalAlignment.Top,
                };

                zoneContainer.Position = zoneInfo.Bounds.TopLeft;
                defaultProperties?.Apply(zoneContainer);

                zoneContainer.VerticalAlignment = currentRichTextEntity.VerticalTextAlignment;

                // The size returned for one zone becomes the starting size for the next. The final
                // size is therefore the smallest size any zone needed.
                newFontSize = CalculateMaxFontSizeForZoneContainer(zoneContainer, currentRichTextEntity, defaultProperties, newFontSize);

                // if no max lines has been applied, no line count needs to be checked
                if (Math.Max(1, defaultProperties.StackedTextProperties.FixedLineCount.GetValueOrDefault()) == 1)
                {
                    permittedLineCounts.Add(1);

                    continue;
                }

                var zoneContainerRotatedBounds = zoneContainer.GetRotatedBounds();

                // The result is truncated. For example, a 0.5 in zone with 0.12 in lines gives 4
                // lines.
                var maxNumberOfLinesForZone = (int)(zoneContainerRotatedBounds.Height / currentRichTextEntity.Height);

                permittedLineCounts.Add(zoneContainer.FixedLineCount > maxNumberOfLinesForZone ? maxNumberOfLinesForZone : zoneContainer.FixedLineCount);
            }

            // Return the minimum line count across the repeat boundary zones so all lines can render
            var minimumCount = permittedLineCounts.Min();

            // If we applied a new max line count, we need to update the minimum needed for all the lines
            if (defaultProperties.StackedTextProperties.FixedLineCount > 0)
            {
                // The stored line count is shrunk to what every zone can hold, and later callers
                // see this reduced value.
                defaultProperties.StackedTextProperties.FixedLineCount = minimumCount;
            }

            return minimumCount;
        }      
                        
        /// <summary>
        /// Takes a zone container and iterates through available font sizes until it fits into the boundaries defined for all the zones.
        /// </summary>
        /// <param name="zoneContainerEntity"></param>
        /// <param name="textEntity"></param>
        /// <param name="defaultProperties"></param>
        /// <param name="currentFontSize"></param>
        /// <returns>font that fits</returns>
        private static double CalculateMaxFontSizeForZoneContainer(ZoneContainerEntity zoneContainerEntity, 
                                                                   RichTextEntity textEntity, 
                                                                   DefaultProperties defaultProperties, 
                                                                   double currentFontSize)
        {
            // renderer controls what size we will be.
            var renderer = RendererFactory.GetRenderer(textEntity.TypeId);
            if (defaultProperties.FontProperties?.FontSize != null)
            {
                defaultProperties.Apply(textEntity);
            }
            var textBounds = renderer.CalculateBounds(textEntity);
            var textHeight = textBounds.Height.DotsToInches();

            // Starts from the largest supported size strictly below the current one, so the first
            // pass through the loop already steps down. If nothing is smaller, LastOrDefault gives
            // 0, IndexOf returns -1 and the loop never runs.
            var numberfontSize = FontSizesCollection.Where(s => s < currentFontSize).LastOrDefault();
            var indexOfFont = FontSizesCollection.IndexOf(numberfontSize);
            // Keeps shrinking while the measured line is taller than the zone. The loop stops when
            // the list runs out, so the final size may still not fit.
            while ((textHeight > zoneContainerEntity.GetRotatedBounds().Height) && (indexOfFont >= 0) )
            {
                // Each pass applies the size picked on the previous pass and then reads the next
                // smaller one. The size measured is therefore always one step behind
                // numberfontSize.
                defaultProperties.FontProperties.FontSize = numberfontSize;
                defaultProperties.Apply(textEntity);
                textBounds = renderer.CalculateBounds(textEntity);
                textHeight = textBounds.Height.DotsToInches();
                numberfontSize = FontSizesCollection[indexOfFont];
                indexOfFont--;
            }
            // This writes back into the caller's defaultProperties. If the loop never ran, the
            // size already stored there is kept.
            currentFontSize = defaultProperties.FontProperties?.FontSize ?? currentFontSize;
            // The measured line height is stored on the entity so the caller can divide the zone
            // height by it to count lines.
            textEntity.Height = textHeight;
            return currentFontSize;
        }

        #endregion // private methods
    }
}
