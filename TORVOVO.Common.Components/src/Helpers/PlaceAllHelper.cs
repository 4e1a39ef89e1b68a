using TORVOVO.Core;
using TORVOVO.Core.Services;
using TORVOVO.MEF.Contracts;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.ExtensionMethods;
using PrintEngine.LabelPartsDB;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Extensions;
using System;
using System.Linq;
using System.Windows;

namespace TORVOVO.Common.Components.Helpers
{
    /// <summary>
    /// Layout helpers for placing text lines into a zone container, plus bulk start and stop of
    /// wire marking on the labels a data scheme affects.
    /// </summary>
    public static class PlaceAllHelper
    {
        private const Int32 MAX_COLUMNS = 10;
        private const Int32 MIN_FONTSZIE = 4;

        /// <summary>
        /// Gets the label size to use for layout in "line mode". It calculates the corresponding sizes depending on how many columns are being used. It also changes the font size if needed
        /// in order to make the richTextEntity fit the whole label space.
        /// </summary>
        /// <param name="design">a Design object</param>
        /// <param name="columnCount">The column count (used to calculate the line heights)</param>
        /// <param name="editorStateDto">State being used in the editor</param>
        /// <param name="sizeCalculated">On return it indicates if the total space in <see cref="ZoneContainerEntity"/> has been changed</param>
        /// <param name="minFontSizeIsReached">this is set to <c>true</c> if the computed space is too big and the font size went to <see cref="MIN_FONTSZIE"/></param>
        /// <returns>a <see cref="Rect"/></returns>
        public static Rect GetEntitySizeForLineMode(Design design, int columnCount, EditorStateDto editorStateDto,
            out bool sizeCalculated, out bool minFontSizeIsReached)
        {
            IRenderer renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
            Rect textBlock = new Rect(new Size(0.5, 0.5));
            // Caps the line count at MAX_COLUMNS, so asking for 14 columns lays out 10 lines.
            var columnTotal = columnCount > MAX_COLUMNS ? MAX_COLUMNS : columnCount;

            // A null font size becomes 0, which is already at or below MIN_FONTSZIE, so the loop
            // below makes no shrink attempt and only reports the minimum.
            var fontsize = editorStateDto.CurrentEditorProperties.FontProperties.FontSize ?? 0;

            var labelContent = design.Regions[0].LabelContents.Find(0);
            LabelContent labelContent2 = design.Regions[0].LabelContents.Find(1);

            ZoneContainerEntity zoneContainer = labelContent.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault();
            ZoneContainerEntity zoneContainer2 = labelContent2?.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault();
            // Assumes label content 0 exists and its zone container's first entity is a
            // RichTextEntity; otherwise the later property reads throw.
            RichTextEntity labelEntity = zoneContainer.LabelEntities.FirstOrDefault() as RichTextEntity;

            editorStateDto.CurrentEditorProperties.Apply(labelEntity);

            textBlock = renderer.CalculateBounds(labelEntity).DotsToInches();

            // A container with a fixed line count never gets more lines than that count, even if
            // more columns were requested.
            if (zoneContainer.FixedLineCount != ZoneContainerEntity.LINECOUNT_VARIES && columnTotal > zoneContainer.FixedLineCount)
            {
                columnTotal = zoneContainer.FixedLineCount;
            }

            //we take advantage of the extended method for the ZoneContainerEntity to get the bounds
            //associated with the SIDE we are dealing with (also taking into account the whole region)
            Rect zoneRect = zoneContainer.RotatedBoundsInInches();
            var labelhHeight = zoneRect.Height;
            // Height the stacked lines need, e.g. 0.3 in per line times 4 lines is 1.2 in,
            // compared against the zone height.
            var fontSizeHeightTotal = labelEntity.Height * columnTotal;
            minFontSizeIsReached = false;

            // The comparison is >=, so lines that fill the zone exactly still shrink by one more
            // step.
            while (fontSizeHeightTotal >= labelhHeight)
            {
                //if it's already in the minimum, exit the loop
                if (fontsize <= MIN_FONTSZIE)
                {
                    minFontSizeIsReached = true;
                    break;
                }
                // Steps down one point at a time and clamps to MIN_FONTSZIE so the size never goes
                // below it.
                fontsize--;
                if (fontsize <= MIN_FONTSZIE)
                {
                    fontsize = MIN_FONTSZIE;
                }

                editorStateDto.CurrentEditorProperties.FontProperties.FontSize = fontsize;
                editorStateDto.CurrentEditorProperties.Apply(labelEntity);
                // Width is reset before measuring, since the bounds depend on it.
                labelEntity.SetRichTextWidthForZoneContainer();
                textBlock = renderer.CalculateBounds(labelEntity).DotsToInches();
                fontSizeHeightTotal = labelEntity.Height * columnTotal;
            }

            // Existing lines take the measured height before padding, so old and new lines match
            // in size.
            if (zoneContainer.LabelEntities.Count < columnTotal)
            {
                foreach (var labelInZone in zoneContainer.LabelEntities)
                {
                    labelInZone.Height = textBlock.Height;
                }

                zoneContainer.AddLines(columnTotal - zoneContainer.LabelEntities.Count, false);
            }

            // The second side is padded only when label content 1 exists, using the height
            // measured on the first side.
            if (zoneContainer2 != null && zoneContainer2.LabelEntities.Count < columnTotal)
            {
                foreach (var labelInZone in zoneContainer2.LabelEntities)
                {
                    labelInZone.Height = textBlock.Height;
                }

                zoneContainer2.AddLines(columnTotal - zoneContainer2.LabelEntities.Count, false);
            }

            // Always true on return; callers cannot use it to tell whether the size changed.
            sizeCalculated = true;
            return textBlock;
        }

        /// <summary>
        /// Warns with the current line count of the first zone container; quietly does nothing for
        /// null content or no container.
        /// </summary>
        public static void ShowMinSizeWarning(LabelContent labelContent, IUserInteractionService userInteraction)
        {
            if (labelContent == null)
            {
                return;
            }

            var zoneContainer = labelContent.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault();
            if (zoneContainer == null)
            {
                return;
            }

            Int32 linesMax = zoneContainer.LabelEntities.Count;

            userInteraction.ShowWarning(string.Format(Properties.Resources.PlaceAll_MinimumFontSizeMsg, linesMax));
        }

        /// <summary>
        /// Stop the wire marking for all entities that are affected by the data scheme.
        /// </summary>
        /// <param name="design">The design containing the entities to modify</param>
        /// <param name="udfDataScheme">The affected data scheme</param>
        /// <param name="editorPartInfo">Layout information</param>
        /// <returns>
        /// True if anything was changed, false otherwise.
        /// </returns>
        public static bool StopWireMark(Design design, UdfDataScheme udfDataScheme, LabelPartInfo editorPartInfo)
        {
            bool somethingChanged = false;
            int columnsPerPage = editorPartInfo.ColumnsPerSheet;

            // Only the label numbers the scheme reports for this column count are touched; missing
            // labels and containers are skipped.
            int[] labelsToModify = udfDataScheme.BuildListOfAffectedLabelNumbers(columnsPerPage);

            Region region = design.Regions[0];

            foreach (int labelNumber in labelsToModify)
            {
                LabelContent labelContent = region.LabelContents.Find(labelNumber);

                ZoneContainerEntity zoneContainer = labelContent?.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault();

                // Checking IsWiremarked first means only real changes set the result.
                if (zoneContainer != null && zoneContainer.IsWiremarked)
                {
                    zoneContainer.StopWireMark();
                    somethingChanged = true;
                }
            }

            return somethingChanged;
        }
        /// <summary>
        /// Start the wire marking for all entities that are affected by the data scheme.
        /// </summary>
        /// <param name="design">The design containing the entities to modify</param>
        /// <param name="udfDataScheme">The affected data scheme</param>
        /// <param name="editorPartInfo">Layout information</param>
        public static void StartWireMark(Design design, UdfDataScheme udfDataScheme, LabelPartInfo editorPartInfo)
        {
            int columnsPerPage = editorPartInfo.ColumnsPerSheet;
            int[] labelsToModify = udfDataScheme.BuildListOfAffectedLabelNumbers(columnsPerPage);
            Region region = design.Regions[0];
            foreach (int labelNumber in labelsToModify)
            {
                LabelContent labelContent = region.LabelContents.Find(labelNumber);
                ZoneContainerEntity zoneContainer =
                    labelContent?.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault();
                // Already wire-marked containers are left alone, so calling this twice has no
                // further effect.
                if (zoneContainer != null && !zoneContainer.IsWiremarked)
                {
                    zoneContainer.StartWireMark();
                }
            }
        }
    }
}
