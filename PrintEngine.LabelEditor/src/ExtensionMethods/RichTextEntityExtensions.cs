using System;
using System.Windows;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Renderers;
using PrintEngine.Renderers.AutoFit;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor.ExtensionMethods
{
    public static class RichTextEntityExtensions
    {
        /// <summary>
        /// Helper method which takes a rich text entity and sets the text width based
        /// off the parent container's settings.  If min label length is specified, the minimum
        /// text entity width will always be at least the minLabelLength.
        /// </summary>
        public static void SetRichTextWidthForZoneContainer(
            this RichTextEntity richTextEntity,
            double? minLabelLength = null,
            bool forceMeasure = false)
        {
            if (richTextEntity == null)
                throw new ArgumentNullException(nameof(richTextEntity));
            if (richTextEntity.ParentZoneContainer == null)
                throw new ArgumentException("Text entity does not have a parent zone container.", nameof(richTextEntity));

            var parentZc = richTextEntity.ParentZoneContainer;
            if (richTextEntity.AutoFit)
            {
                // The first run of the first paragraph stands for the whole text's font size;
                // empty text would make this index throw.
                var originalFontSize = richTextEntity.Value.Paragraphs[0].Runs[0].Font.Size;
                AutofitTextFontForLinemode(richTextEntity);

                // Wrapping is turned off while bounds are calculated so the single-line width is
                // measured.
                richTextEntity.IsWrapText = false;
                var renderer = RendererFactory.GetRenderer(richTextEntity.ShapeTypeId);
                var bounds = renderer.CalculateBounds(richTextEntity).DotsToInches();
                richTextEntity.RenderedWidthInLinemode = bounds.Width;

                if (!forceMeasure)
                {
                    // The size is re-measured only when autofit changed the font size, unless
                    // forceMeasure is set.
                    if (originalFontSize != richTextEntity.Value.Paragraphs[0].Runs[0].Font.Size)
                    {
                        Size sz = renderer.Measure(richTextEntity).DotsToInches();
                        if (parentZc.IsFixedSize)
                        {
                            // A clone is measured so that working out the maximum height does not
                            // change the live container.
                            var containerClone = (ZoneContainerEntity)parentZc.Clone(true);
                            var zcMaxHeight = containerClone.GetMaxHeight();
                            var zcBoundsInInches = containerClone.RotatedBoundsInInches();

                            // When the zone clone's maximum height exceeds the zone's bounds, the
                            // autofit size is undone and the original font size put back.
                            if (zcMaxHeight <= zcBoundsInInches.Height)
                            {
                                richTextEntity.Height = sz.Height;
                                richTextEntity.Width = Math.Max(sz.Width, parentZc.RotatedBoundsInInches().Width);
                            }
                            else
                            {
                                richTextEntity.Value.Paragraphs[0].Runs[0].Font.Size = originalFontSize;
                            }
                        }
                        else
                        {
                            richTextEntity.Width = sz.Width;
                        }

                        richTextEntity.IsWrapText = true;
                    }
                    else
                    {
                        richTextEntity.IsWrapText = true;
                    }
                }
                else
                {
                    Size sz = renderer.Measure(richTextEntity).DotsToInches();
                    if (parentZc.IsFixedSize)
                    {
                        var containerClone = (ZoneContainerEntity)parentZc.Clone(true);
                        var zcMaxHeight = containerClone.GetMaxHeight();
                        var zcBoundsInInches = containerClone.RotatedBoundsInInches();

                        if (zcMaxHeight <= zcBoundsInInches.Height)
                        {
                            richTextEntity.Height = sz.Height;
                            richTextEntity.Width = Math.Max(sz.Width, parentZc.RotatedBoundsInInches().Width);
                        }
                        else
                        {
                            richTextEntity.Value.Paragraphs[0].Runs[0].Font.Size = originalFontSize;
                        }
                    }
                    else
                    {
                        richTextEntity.Width = sz.Width;
                    }

                    richTextEntity.IsWrapText = true;
                }

                return;
            }

            // The fixed-size flag is lifted only while bounds are calculated, then restored.
            richTextEntity.IsWrapText = false;
            var isFixedSize = richTextEntity.IsFixedSize;
            richTextEntity.IsFixedSize = false;
            var lineBounds = RendererFactory.GetRenderer(richTextEntity.ShapeTypeId)
                .CalculateBounds(richTextEntity).DotsToInches();
            var width = lineBounds.Width;
            richTextEntity.RenderedWidthInLinemode = width;
            richTextEntity.Height = lineBounds.Height;
            richTextEntity.IsFixedSize = isFixedSize;
            if (parentZc.IsFixedSize)
            {
                richTextEntity.Width = Math.Max(width, parentZc.RotatedBoundsInInches().Width);
            }
            else
            {
                var maxWidthInInches = parentZc.GetMaxWidth();
                // In a zone that is not fixed size, the width is the largest of zone max width,
                // line width and minLabelLength; for example 2, 3.5 and 4 give 4.
                richTextEntity.Width = Math.Max(maxWidthInInches, Math.Max(width, minLabelLength ?? 0));
            }
            richTextEntity.IsWrapText = true;
        }

        /// <summary>
        /// This method, when supplied with a rich text entity, will attempt
        /// to find the best font size and width of the text entity to what is
        /// in the container.  If the parent container is fixed size, the maximum
        /// size of the text will only be 'double' the container's height.  Otherwise
        /// the size will be 'slightly' increased from the parent container directly.
        /// </summary>
        /// <param name="richTextEntity">The entity to try to autofit to the container length.</param>
        private static void AutofitTextFontForLinemode(RichTextEntity richTextEntity)
        {
            if (richTextEntity == null)
                throw new ArgumentNullException(nameof(richTextEntity));
            if (richTextEntity.ParentZoneContainer == null)
                throw new ArgumentException("Text entity does not have a parent zone container.", nameof(richTextEntity));

            if (!richTextEntity.AutoFit)
                return;

            richTextEntity.IsWrapText = false;
            var bounds = new Rect(
                richTextEntity.Position,
                new Size(richTextEntity.Width, richTextEntity.Height));
            var isFixedSize = richTextEntity.ParentZoneContainer.IsFixedSize;
            bounds.Width = richTextEntity.ParentZoneContainer.RotatedBoundsInInches().Width;

            //Set to near size of the parent container so the autofit will work within enough
            //height/width bounds.
            if (isFixedSize)
            {
                // In a fixed-size zone the fit box is twice the entity's height, for example 0.5
                // inches becomes 1.
                bounds.Height *= 2; //autofit to height of the entire zone.
            }
            else
            {
                bounds.Height *= 1.01; //autofit to within x percent size of zone
            }

            var im = AutoFitEngine.Instance;
            im.SingleLineAutoFitTextToBounds(
                richTextEntity,
                richTextEntity.Value,
                new Size(bounds.Width * 96, bounds.Height * 96), //inches to dots
                true);

            //If the auto-fit option is selected, the font should content do not exceed twice container’s height.
            //This is calculated when the linemode auto-size flag is initially selected.

            //Load the original font size from the anchored container's auto fit variable.
            //The auto-fit engine always places it where it fits better, so we want the zone
            //to override the autofits original size (since it's zone dependent).
            //Only consider original font size if it's fixed height.
            if (richTextEntity.OriginalFontSizeForLinemodeAutosizeFont > 0 & isFixedSize &&
                richTextEntity.Value.Paragraphs[0].Runs[0].Font.Size >
                richTextEntity.OriginalFontSizeForLinemodeAutosizeFont)
            {
                richTextEntity.Value.Paragraphs[0].Runs[0].Font.Size =
                    richTextEntity.OriginalFontSizeForLinemodeAutosizeFont;
            }
            richTextEntity.IsWrapText = true;
        }
    }
}
