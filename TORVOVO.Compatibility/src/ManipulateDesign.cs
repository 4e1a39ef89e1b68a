/*
 * Adjusts a loaded Design in place so that legacy label files fit the model, and pads each
 * region's label contents so repeated printing lines up. ManipulateDesignToModelAssumptions picks
 * a conversion path from header values. For legacy template formats it also calls
 * ManipulateEntityPropertiesForTemplates, which turns editable text and barcode entities into
 * empty placeholders. The two VerifyAndGenerateEndOfLabelContents methods split by mode: each
 * returns at once for the other mode, a null design or a design with no regions.
 */
using PrintEngine.Common;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System.Collections.Generic;

using PrintEngine.LabelPartsDB;
using System.Linq;

namespace TORVOVO.Compatibility
{
    public static class ManipulateDesign
    {
        /// <summary>
        /// Calling this method to handle exceptions (entites) for the transition from legacy format to TORVOVO designs 
        /// </summary>
        /// <param name="design"></param>
        public static void ManipulateDesignToModelAssumptions(Design design, Dictionary<string, string> header, LabelPartInfo partInfo)
        {

            // VELMENIX headers are checked first. The FileFormat branch below only runs for headers
            // that are not VELMENIX.
            if (Helper.IsVELMENIXFileOrTemplate(header))
            {
                // Check for IsAutoSize attribute at file level - if present, we have to skip the check of attribute DynamicPropertyConstants.PerformAutoAdjustOnData change.
                UpdateZoneContainerEntitiesHelper.UpdateZoneContainerEntitiesForVELMENIX(design, partInfo, Helper.GetIsAutoSize(header) , false);
                UpdateObjectCopiesGraphicsMode.ManipulateObjectCopiesEntitiesForVELMENIX(design);
            }

            else if ((header.ContainsKey(Constants.HeaderKeyFileFormat)
                && Constants.LabelMarkFileFormats.Contains(header[Constants.HeaderKeyFileFormat])))
            {
                // A header in LabelMarkFileFormats may match neither LM6 nor LM5; then only the
                // template step and the colour change below run.
                if (Helper.IsLM6FileOrTemplate(header))
                {
                    UpdateZoneContainerEntitiesHelper.UpdateZoneContainerEntitiesForLM6(design, partInfo, Helper.GetIsAutoSize(header), false);
                    UpdateObjectCopiesGraphicsMode.ManipulateObjectCopiesEntitiesForLM6(design);
                }
                else if (Helper.IsLM5FileOrTemplate(header))
                {
                    UpdateZoneContainerEntitiesHelper.UpdateZoneContainerEntitiesForLM5(design, partInfo, Helper.GetIsAutoSize(header), false);
                    UpdateObjectCopiesGraphicsMode.ManipulateObjectCopiesEntitiesForLM5(design);
                }

                /*Legacy template files: Placeholder property of Entities will be set as true if text is present in it*/
                if (Constants.LabelMarkTemplateFormats.Contains(header[Constants.HeaderKeyFileFormat]))
                {
                    ManipulateEntityPropertiesForTemplates(design);
                }
                // Every header whose file format is in LabelMarkFileFormats gets FullColor,
                // whichever sub-branch ran; VELMENIX and other headers leave ColorType unchanged.
                partInfo.ColorType = ColorType.FullColor;
            }            
        }

        /// <summary>
        /// Contents are there till the last print label nbr, so no problem while repeating
        /// </summary>
        /// <param name="design"></param>
        public static void VerifyAndGenerateEndOfLabelContentsGraphicsMode(Design design)
        {

            if (design == null || design.IsLineMode() || !design.Regions.Any())
                return;

            foreach (Region r in design.Regions)
            {
                // Padding applies only to regions where every content is printable and the region
                // asks for empty contents to be generated.
                if (r.LabelContents.GetPrintableLabelQty() == r.LabelContents.Count && r.GenerateEmptyLabelContents)
                {
                    int nLabelCount = r.LabelContents.Count;
                    // The sheet width always comes from the first region, even while another
                    // region is being padded.
                    int nLabelPerCompleteSheet = design.Regions[0].PageProperties.ColumnsPerSheet;

                    int noOfLabelsToRepeat = 0;

                    if (nLabelCount >= nLabelPerCompleteSheet)
                    {
                        // Pads up to the next full sheet. With 7 contents and 3 per sheet, 3 - 7 %
                        // 3 = 2 are added, giving 9. With exactly 6, 3 - 0 = 3, so a whole extra
                        // sheet is still added.
                        noOfLabelsToRepeat = nLabelPerCompleteSheet - (nLabelCount % nLabelPerCompleteSheet);
                    }
                    else
                    {
                        // With fewer contents than one sheet holds, a full sheet is added, e.g. 2
                        // contents and 3 per sheet gives 5.
                        noOfLabelsToRepeat = nLabelPerCompleteSheet;
                    }
                    for (int i = 0; i < noOfLabelsToRepeat; i++)
                    {
                        // Passing the current Count as the index appends each new content at the
                        // end.
                        r.LabelContents.CreateLabelContent(r.LabelContents.Count);
                    }

                }
            }
        }

        public static void VerifyAndGenerateEndOfLabelContentsLineMode(Design design)
        {
            if (design == null || !design.IsLineMode() || !design.Regions.Any())
                return;

            // -1 means no count is recorded yet. If the first region preserves trailing content,
            // its count is never taken and later regions skip the padding step.
            int originalLabelCount = -1;
            int regionLabelCount = -1;
            foreach (Region r in design.Regions)
            {
                if (!r.LabelContents.PreserveTrailingContent)
                {
                    if (design.Regions.IndexOf(r) == 0)
                        originalLabelCount = r.LabelContents.Count;
                    else
                    {
                        regionLabelCount = r.LabelContents.Count;

                        if (originalLabelCount != -1 && regionLabelCount != -1)
                        {
                            if (originalLabelCount > regionLabelCount)
                            {
                                //To Add the Repeat in data region items
                                do
                                {
                                    // Repeats the current last content until this region matches
                                    // the first region's count. For example, 5 against 3 runs two
                                    // duplications. The outer check ensures at least one
                                    // duplication is needed, so the do-while never overshoots on
                                    // entry.
                                    r.DuplicateLineModeLabel(r.LabelContents.Count - 1, r.LabelContents.Count, true);

                                } while (r.LabelContents.Count < originalLabelCount);
                            }
                        }
                    }

                    //Removeing the Extra repate
                    for (int i = r.LabelContents.Count - 1; i > 0; i--)
                    {
                        if (r.LabelContents[i].LabelNumber <= design.Regions[0].LabelContents.GetSerializedLastPrintableLabelNbr)
                        {
                            break;
                        }
                        else
                        {
                            r.LabelContents.Remove(r.LabelContents[i]);
                        }
                    }

                    // After trimming, the last content is duplicated with the next label number,
                    // so every processed region, the first included, ends with one extra trailing
                    // content.
                    LabelContent lastLabel = r.LabelContents[r.LabelContents.Count() - 1];
                    r.DuplicateLineModeLabel(lastLabel.LabelNumber, lastLabel.LabelNumber + 1, true);
                }
            }
        }

        /// <summary>
        /// This method is used for manipulate all Label Entities
        /// </summary>
        /// <param name="design"></param>
        public static void ManipulateEntityPropertiesForTemplates(Design design)
        {
            foreach (Region r in design.Regions)
            {
                foreach (RichTextEntity eb in r.LabelEntities.GetNonContainerEntities<RichTextEntity>())
                {
                    // Only selectable, unlocked, printable text with non-blank content that is not
                    // a date/time entity becomes a placeholder.
                    if (eb.CanSelect &&
                        !eb.IsLocked &&
                        eb.CanPrint &&
                        !string.IsNullOrWhiteSpace(eb.Value.Text) &&
                        !eb.IsDateTimeEntity(design)
                        )
                    {
                        if (eb is EntityWithDynamicProperties edp)
                        {
                            edp.SetProperty(DynamicPropertyConstants.Placeholder, true);
                            // The prompt is taken from the text before the runs are emptied below;
                            // reversing this order would store an empty prompt.
                            PrintEngine.BuildUDF.TemplateObjectHelper.SetTemplatePrompt(eb, eb.Value.Text);
                        }

                        // Fixed size is set even when the entity has no dynamic properties.
                        eb.IsFixedSize = true;

                        foreach (RichTextParagraph rtp in eb.Value.Paragraphs)
                        {
                            // Only the first run of each paragraph is kept, and it is emptied, so
                            // its formatting survives while the text is cleared; a paragraph with
                            // no runs is left as is.
                            while (rtp.Runs.Count > 1)
                            {
                                rtp.Runs.RemoveAt(1);
                            }

                            if (rtp.Runs.Count == 1)
                                rtp.Runs[0].Text = string.Empty;
                        }
                    }
                }

                foreach (BarcodeEntity eb in r.LabelEntities.GetNonContainerEntities<BarcodeEntity>())
                {
                    if (eb.CanSelect &&
                            !eb.IsLocked &&
                            eb.CanPrint
                            )
                    {
                        // Barcodes are only flagged as placeholders; their value is not cleared
                        // and there is no blank or date/time check.
                        if (eb is EntityWithDynamicProperties edp)
                        {
                            edp.SetProperty(DynamicPropertyConstants.Placeholder, true);
                        }
                    }
                }
            }
        }
    }
}
