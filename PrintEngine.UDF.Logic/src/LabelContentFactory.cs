using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Renderers;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.UDF.Logic
{
    /// <summary>
    /// This class agregates the methods related to the generation of label content for
    /// the purpose of previewing a label design through a <c>PrintEngine.Editor.</c>RegionPreviewer control.
    /// </summary>
    public static class LabelContentFactory
    {
        private static Design _labelDesign { get; set; }
        private static Design _profileDesign { get; set; }
        private static DocumentLabelProperties _labelFileDocLabelProps { get; set; }
        private static DocumentLabelProperties _profileDocLabelProps { get; set; }

        private static bool _isProfileOverridden { get; set; }

        private static List<LabelToProfileZoneMap> _mappedZoneIDs { get; set; }
        private static bool _labelFileSupportsCut { get; set; }
        private static IEnumerable<Color> _supportedColors { get; set; }

        private static ColorType _profileColorType { get; set; }

        #region public static void UpdateLabelDesign(Design currentLabelDesign, bool supportsCut, IEnumerable<Color> colors)

        /// <summary>
        /// Allows a calling appliation to set the design used to generate content.
        /// </summary>
        /// <param name="currentLabelDesign">A <c>PrintEngine.UDF.</c>Design object that contains the label design to be used for previews.</param>
        /// <param name="supportsCut">Informs the factory whether to allow the text items contained in a zone to be cut off the label.</param>
        /// <param name="colors">Informs the method what colors are supported on the label stock, and thus which ink colors should be allowed for text.</param>
        public static void UpdateLabelDesign(Design currentLabelDesign, bool supportsCut, IEnumerable<Color> colors)
        {
            _labelDesign = currentLabelDesign;
            _labelFileSupportsCut = supportsCut;
            _supportedColors = colors;
        }

        #endregion

        /// <summary>
        /// Allows a calling application to set the design used to generate a profile.
        /// </summary>
        /// <param name="currentProfileDesign">A <c>PrintEngine.UDF.</c>Design object that contains the label design to be used as a profile for previews.</param>
        /// <param name="colorType"></param>
        public static void UpdateProfileDesign(Design currentProfileDesign, ColorType colorType)
        {
            _profileDesign = currentProfileDesign;
            _profileColorType = colorType;
        }

        #region public static void UpdateLabelFileDocumentLabelProperties(DocumentLabelProperties currentLabelProps)

        /// <summary>
        /// Call this method to update the current <c>PrintEngine.UDF.</c>DocumentLabelProperties used by the
        /// label being edited by the LMD.
        /// </summary>
        /// <param name="currentLabelProps">A <c>PrintEngine.UDF.</c>DocumentLabelProperties object containing properties read from a <c>PrintEngine.UDF.</c>Label file.</param>
        public static void UpdateLabelFileDocumentLabelProperties(DocumentLabelProperties currentLabelProps)
        {
            _labelFileDocLabelProps = currentLabelProps;
            CheckIfProfileLabelPropsOverridden();
        }

        #endregion

        #region public static void UpdateProfileDocumentLabelProperties(DocumentLabelProperties currentLabelProps)

        /// <summary>
        /// CAll this method to update the profile defined in the current application instance.
        /// </summary>
        /// <param name="currentLabelProps">A <c>PrintEngine.UDF.</c>DocumentLabelProperties object containing properties read from a profile <c>PrintEngine.UDF.</c>Label file.</param>
        public static void UpdateProfileDocumentLabelProperties(DocumentLabelProperties currentLabelProps)
        {
            _profileDocLabelProps = currentLabelProps;
            CheckIfProfileLabelPropsOverridden();
        }

        #endregion

        #region public static void UpdateMappedZoneIds(List<LabelToProfileZoneMap> zoneMaps)

        /// <summary>
        /// Call this method to update the mapped IDs of the zones from the label being edited and the profile assigned to this LMD instance.
        /// </summary>
        /// <param name="zoneMaps">A list of <see cref="LabelToProfileZoneMap" /> objects containing the proper ids mappings</param>
        public static void UpdateMappedZoneIds(List<LabelToProfileZoneMap> zoneMaps) { _mappedZoneIDs = zoneMaps; }

        #endregion

        #region public static bool IsProfileDefined()

        public static bool IsProfileDefined() { return _profileDesign != null; }

        #endregion

        /// <summary>
        /// Call this method to clear the internal properties maintained for a label file and a possible profile.
        /// </summary>
        public static void ClearAllProperties()
        {
            _profileDesign = null;
            _labelDesign = null;
            _labelFileDocLabelProps = null;
            _mappedZoneIDs = null;
            _supportedColors = null;
            _labelFileSupportsCut = false;
            _isProfileOverridden = false;
            _profileDocLabelProps = null;
            _profileColorType = ColorType.None;
        }

        #region public static Dictionary<Region, List<LabelContent>> GetSampleLabelContentCollection(int startingLabelIndex, int endingLabelIndex, LabelContentGenerationMode generationMode, int? fromLabelNumber)

        /// <summary>
        /// Gets the dictionary of all label contents that will be needed for previewing the last count number
        /// of label contents in the current label design.
        /// </summary>
        /// <param name="startingLabelIndex"></param>
        /// <param name="endingLabelIndex"></param>
        /// <param name="generationMode"></param>
        /// <param name="fromLabelNumber"></param>
        /// <returns></returns>
        public static Dictionary<Region, List<LabelContent>> GetSampleLabelContentCollection(int startingLabelIndex, int endingLabelIndex, LabelContentGenerationMode generationMode = LabelContentGenerationMode.Default, int? fromLabelNumber = null)
        {
            Dictionary<Region, List<LabelContent>> contentCollection = new Dictionary<Region, List<LabelContent>>();

            // The range is inclusive at both ends. If the start is greater than the end, the
            // result is an empty dictionary.
            for (int labelIndex = startingLabelIndex; labelIndex <= endingLabelIndex; labelIndex++)
            {
                foreach (var keyValue in GetSampleLabelContent(labelIndex, generationMode, fromLabelNumber))
                {
                    Guid regionID = keyValue.Key.ID;

                    // Regions are matched by ID rather than by dictionary key, so each region
                    // collects one content per label index even when different region instances
                    // share an ID.
                    KeyValuePair<Region, List<LabelContent>> contentValue = contentCollection.FirstOrDefault(kvp => kvp.Key.ID == regionID);
                    // A default KeyValuePair has a null Value, which means no entry for this
                    // region ID exists yet.
                    if (contentValue.Value == null)
                    {
                        contentCollection.Add(keyValue.Key, new List<LabelContent> { keyValue.Value });
                    }
                    else
                    {
                        contentValue.Value.Add(keyValue.Value);
                    }
                }
            }
            return contentCollection;
        }

        #endregion

        #region public static Dictionary<Region, LabelContent> GetSampleLabelContent(int labelIndexNeeded, LabelContentGenerationMode generationMode, int? fromLabelNumber)

        /// <summary>
        /// Gets the dictionary of label contents to use for displaying a preview of the label.
        /// </summary>
        /// <param name="labelIndexNeeded">The label index (or number) being generated for.</param>
        /// <param name="generationMode"></param>
        /// <param name="fromLabelNumber"></param>
        /// <returns>A hash table containing instances of all the label contents needed for preview.</returns>
        public static Dictionary<Region, LabelContent> GetSampleLabelContent(int labelIndexNeeded, LabelContentGenerationMode generationMode, int? fromLabelNumber)
        {
            Dictionary<Region, LabelContent> contentCollection = new Dictionary<Region, LabelContent>();

            if (_labelDesign == null)
            {
                throw new Exception("The label design cannot be null.");
            }

            foreach (Region region in _labelDesign.Regions)
            {
                LabelContent content = GetSampleLabelContent(region, labelIndexNeeded, generationMode, fromLabelNumber);
                contentCollection.Add(region, content);
            }

            return contentCollection;
        }

        #endregion

        #region public static LabelContent GetSampleLabelContent(Region region, int labelIndexNeeded, LabelContentGenerationMode generationMode, int? fromLabelNumber)

        /// <summary>
        /// Gets a label content object to use for displaying for label part.
        /// </summary>
        /// <param name="region">The region to find the label content object for.</param>
        /// <param name="labelIndexNeeded">The label index (or number) being generated for.</param>
        /// <param name="generationMode"></param>
        /// <param name="fromLabelNumber"></param>
        /// <returns>A hash table containing instances of all the label contents needed for preview.</returns>
        public static LabelContent GetSampleLabelContent(Region region, int labelIndexNeeded, LabelContentGenerationMode generationMode, int? fromLabelNumber = null)
        {
            LabelContent labelContent = new LabelContent();

            if (_labelDesign == null || region == null)
            {
                throw new Exception("The label design and region cannot be null.");
            }

            // Added support for iProfile design which contains different content than when they are (used to be) combined into a single document
            if (_profileDesign != null)
            {
                // With a profile loaded, the content is built from the label side's content 0 plus
                // the profile's formatting. The generation mode and fromLabelNumber are not used
                // on this path.
                Region profileRegion = LabelContentFactory.GetProfileRegion(region);
                int labelContentIndex = LabelContentFactory.FindProfileLabelContentIndex(labelIndexNeeded, profileRegion);
                int sideIndex = _labelDesign.Regions.IndexOf(region);

                LabelContent labelFileLabelContent = profileRegion.LabelContents.Find(labelContentIndex);
                LabelContent content = LabelContentFactory.MakeProfileContentCompatibleWithLabelPart(region, sideIndex, labelFileLabelContent);

                // If no content is built, the blank LabelContent created above is returned without
                // a label number.
                if (content != null)
                {
                    labelContent = content;
                    labelContent.CleanZoneContainerChildAttributes();
                    labelContent.LabelNumber = labelIndexNeeded;
                }

                //We have to get the profile region to get the label content object.  But the label content doesn't match
                //the region (side) of the label we are building the preview for, so we have to build one that matches a
                //single zone container from the label file, but which has the appropriate format properties that match the
                //profile zone container (i.e. don't lose the manufacturer properties).

                //Note that because of the way this is built, we aren't using any information from any subsequent label
                //contents in the profile (i.e. the 5 Software, 6 Custom program zone container properties won't be preserved).
            }
            else
            {
                LabelContent foundLabelContent = null;
                // An explicit fromLabelNumber takes priority over the generation mode.
                if (fromLabelNumber.HasValue)
                    foundLabelContent = region.LabelContents.Find(fromLabelNumber.Value);
                else
                {
                    if (generationMode == LabelContentGenerationMode.CopyOrInsertion)
                        foundLabelContent = region.LabelContents.Find(labelIndexNeeded);
                    else
                    {
                        // Default mode walks down from the number just below the one needed and
                        // copies the nearest existing content. If none is found down to 0, a blank
                        // content is returned.
                        for (int counter = labelIndexNeeded - 1; foundLabelContent == null && counter >= 0; counter--)
                            foundLabelContent = region.LabelContents.Find(counter);
                    }
                }
                
                if (foundLabelContent != null)
                {
                    // The copy gets new IDs, so the preview content never shares identity with the
                    // stored content.
                    labelContent = (LabelContent)foundLabelContent.DeepClone(false);
                    labelContent.CleanZoneContainerChildAttributes();

                    // Reapplying defaults happens after the clone, so only the preview copy is
                    // changed.
                    if (generationMode == LabelContentGenerationMode.ReapplyDefaultProperties)
                        ReapplyDefaultZoneProperties(labelContent);

                    labelContent.LabelNumber = labelIndexNeeded;
                }
            }

            return labelContent;
        }

        #endregion

        #region public static int FindProfileLabelContentIndex(int labelContentIndexNeeded, Region profileRegion)

        /// <summary>
        /// Determines which label content from a profile region we need to use for pulling format properties
        /// from.  We figure this out by how many label contents we would need/want in a label design (i.e. the
        /// normal label document) and how many label contents we have in the profile.
        /// </summary>
        /// <param name="labelContentIndexNeeded"></param>
        /// <param name="profileRegion"></param>
        /// <returns></returns>
        public static int FindProfileLabelContentIndex(int labelContentIndexNeeded, Region profileRegion)
        {
            // Label numbers up to the profile's highest content number map straight onto the
            // profile content with the same number.
            if (labelContentIndexNeeded <= profileRegion.LabelContents.MaxLabelNumber())
                return labelContentIndexNeeded;

            int profileDesignLabelCount = profileRegion.LabelContents.MaxLabelNumber() + 1;
            // Wraps label numbers past the profile's last content back onto its contents. With
            // contents numbered 0..3 the count is 4, so label 6 uses profile content 2 and label 4
            // uses content 0.
            return labelContentIndexNeeded % profileDesignLabelCount;
        }

        #endregion

        #region public static Region GetProfileRegion(Region labelDesignRegion, Design profileDesign=null)

        /// <summary>
        /// Finds the region in the profile that is associated with the region in the label design.
        /// </summary>
        /// <param name="labelDesignRegion"></param>
        /// <param name="profileDesign"></param>
        /// <returns></returns>
        public static Region GetProfileRegion(Region labelDesignRegion, Design profileDesign = null)
        {
            if (profileDesign == null)
                profileDesign = _profileDesign;

            Region profileRegion = profileDesign.FirstSide;

            // Both designs need at least two sides before the second side is paired. If either
            // design has one side, every label side is formatted from the profile's first side.
            if (_labelDesign.Regions.Count != 1 && profileDesign.Regions.Count != 1)  //one of them is only formatting a label that has a single side (i.e. non-ratcheting label)
            {
                // Only the label's second side gets the profile's second side. Any other side
                // keeps the profile's first side.
                if (labelDesignRegion == _labelDesign.Regions[1])
                    profileRegion = profileDesign.Regions[1];
            }

            return profileRegion;
        }

        #endregion

        #region public static LabelContent MakeProfileContentCompatibleWithLabelPart

        /// <summary>
        /// Creates a LabelContent instance by copying the label content from the label design for the side being built, and applying the matched
        /// zone container properties from the profile.
        /// </summary>
        /// <param name="labelRegion"></param>
        /// <param name="sideIndex"></param>
        /// <param name="originalLabelContent"></param>
        /// <returns></returns>
        public static LabelContent MakeProfileContentCompatibleWithLabelPart(Region labelRegion, int sideIndex, LabelContent originalLabelContent)
        {
            // Every side is rebuilt from its content 0. This throws if the side has no content 0.
            LabelContent labelContent = ((LabelContent)labelRegion.LabelContents.Find(0)).DeepClone(false);
            IRenderer renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

            LabelContentFactory.ConvertLabelContent(originalLabelContent, labelContent, sideIndex, _mappedZoneIDs, renderer, _supportedColors, _labelFileSupportsCut);

            return labelContent;
        }

        #endregion

        #region public static bool ConvertLabelContent
        /// <summary>
        /// Converts a label content object from the label file with the settings from a profile label content object.
        /// </summary>
        /// <param name="sourceContent"></param>
        /// <param name="targetContent"></param>
        /// <param name="sideIndex"></param>
        /// <param name="zoneMaps"></param>
        /// <param name="renderer"></param>
        /// <param name="colors"></param>
        /// <param name="labelFileSupportsCut"></param>
        /// <param name="adjustLinesToFit"></param>
        /// <returns></returns>
        public static bool ConvertLabelContent(LabelContent sourceContent, LabelContent targetContent, int sideIndex, List<LabelToProfileZoneMap> zoneMaps, IRenderer renderer, IEnumerable<Color> colors, bool labelFileSupportsCut, bool adjustLinesToFit = false, Dictionary<Guid, EntityBase> dataSetDictionary = null)
        {
            bool wasConverted = false;

            //get all the zone containers in the target label content, find the zone it is to be converted to, and convert them.
            //NOTE: Important that we don't convert while enumerating the collection!
            foreach (ZoneContainerEntity targetZoneContainer in targetContent.LabelEntities.OfType<ZoneContainerEntity>())
            {
                ZoneContainerEntity sourceZoneContainer = null;
                var zoneMapForContainer = LabelToProfileZoneMap.FindMapFromLabelZoneIdAndIndex(zoneMaps, targetZoneContainer.ZoneId, sideIndex);

                if (zoneMapForContainer != null)
                    sourceZoneContainer = sourceContent.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ZoneId == zoneMapForContainer.ProfileZoneId).FirstOrDefault();
                else
                    sourceZoneContainer = sourceContent.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault();

                // The flag accumulates with OR. Once any container reports a line count change,
                // every later container is also synced.
                wasConverted |= ConvertZoneContainer(targetZoneContainer, sourceZoneContainer, renderer, colors, labelFileSupportsCut, adjustLinesToFit, dataSetDictionary);
                if(wasConverted)
                    SyncLineCountProperties(targetZoneContainer);
            }

            return wasConverted;
        }
        #endregion

        #region public static bool ConvertZoneContainer(ZoneContainerEntity targetZoneContainer, ZoneContainerEntity sourceZoneContainer, IRenderer renderer, IEnumerable<Color> colors, bool labelFileSupportsCut, bool adjustLinesToFit)

        /// <summary>
        /// Converts a single zone container object to match the properties of another zone container object.
        /// </summary>
        /// <param name="targetZoneContainer">The zone container that will be converted (it will become the settings of <c>sourceZoneContainer</c>.</param>
        /// <param name="sourceZoneContainer">The zone container with settings that the target zone container will get.</param>
        /// <param name="renderer"></param>
        /// <param name="colors"></param>
        /// <param name="labelFileSupportsCut"></param>
        /// <param name="adjustLinesToFit"></param>
        /// <returns>A boolean indicating whether the target container also had is line count converted (which may happen within this method).</returns>
        public static bool ConvertZoneContainer(ZoneContainerEntity targetZoneContainer, ZoneContainerEntity sourceZoneContainer, IRenderer renderer, IEnumerable<Color> colors, bool labelFileSupportsCut, bool adjustLinesToFit, Dictionary<Guid, EntityBase> dataSetDictionary = null)
        {
            bool targetLineCountIsChanged = false;

            // Wire marking is stopped before rotation and line changes. It is restarted at the end
            // only if the override or the source calls for it.
            if (targetZoneContainer.IsWiremarked)
                targetZoneContainer.StopWireMark();

            bool? overrideWireMarkedStatus = null;
            double? overrideRotation = null;
            int? overrideLineCount = null;
            bool? overrideAutoFitStatus = null;
            double? overrideFontSize = null;
            string overrideFontFamily = null;

            bool hasVerticalAlignment = false;
            VerticalAlignment overrideVAlign = VerticalAlignment.Top;

            // Overrides are collected only when the label file's zone properties differ from the
            // profile. Each value that differs wins over the source container's value.
            if (_isProfileOverridden)
            {
                //filter out only properties that are different from the profile props.
                DocumentZoneProperties labelFileProps = GetDocumentZonePropertiesForZoneContainer(targetZoneContainer);
                DocumentZoneProperties profileProps = RetrieveMatchingProfileZoneProperties(labelFileProps);

                if (labelFileProps != null && profileProps != null)
                {
                    if (labelFileProps.IsWireMarked != profileProps.IsWireMarked)
                        overrideWireMarkedStatus = labelFileProps.IsWireMarked;

                    if (labelFileProps.Rotation != profileProps.Rotation)
                        overrideRotation = labelFileProps.Rotation;

                    if (labelFileProps.LineCount != profileProps.LineCount)
                        overrideLineCount = labelFileProps.LineCount;

                    if (labelFileProps.VerticalAlignment != profileProps.VerticalAlignment)
                    {
                        hasVerticalAlignment = true;
                        overrideVAlign = labelFileProps.VerticalAlignment;
                    }

                    if (labelFileProps.IsAutoFit != profileProps.IsAutoFit)
                        overrideAutoFitStatus = labelFileProps.IsAutoFit;

                    if (labelFileProps.FontSize != profileProps.FontSize)
                        overrideFontSize = labelFileProps.FontSize;

                    if (labelFileProps.FontFamily != profileProps.FontFamily)
                        overrideFontFamily = labelFileProps.FontFamily;
                }
            }

            // This keeps the rotation from before the change, so text is re-arranged only when the
            // rotation actually changes.
            var sourceRotation = targetZoneContainer.Rotation;
            targetZoneContainer.Rotation = overrideRotation != null ? overrideRotation.Value : sourceZoneContainer.Rotation;
            targetZoneContainer.AdjustEntitiesBasedOnRotation();

            //we only need to re-arrange children if rotation was changed.
            if (sourceRotation != targetZoneContainer.Rotation)
                targetZoneContainer.ArrangeTextItems();

            /* We need this hack due to the way rendered change form their behaviour when a zone container with ratchet has
             * one of it's ends changed. When the rendered then reset an overridden vertical aligment that is different from
             * the profiled element. */
            targetZoneContainer.VerticalAlignment = hasVerticalAlignment ? overrideVAlign : sourceZoneContainer.VerticalAlignment;

            var docProperties = GetDocumentZonePropertiesForZoneContainer(targetZoneContainer);

            // Set the line count for the zone
            int lineCountForEnforce = 0;
            // Priority order: the overridden line count, then the label file's line count when
            // adjustLinesToFit is set, then the source container's fixed count.
            if (overrideLineCount != null)
                lineCountForEnforce = overrideLineCount.Value;
            else if (docProperties != null && adjustLinesToFit)
                lineCountForEnforce = docProperties.LineCount;
            else
                lineCountForEnforce = sourceZoneContainer.FixedLineCount;

            targetZoneContainer.EnforceFixedLineCount(lineCountForEnforce, true, true);

            foreach (RichTextEntity textEntity in targetZoneContainer.LabelEntities.OfType<RichTextEntity>())
            {
                int lineNumber = textEntity.LineNumber;
                RichTextEntity sourceTextEntity = null;

                // Handle copied/dynamic text entities
                bool isObjectData = false;
                Guid resultId = Guid.Empty;
                // Data-bound and copied entities that have a duplicate already converted take that
                // duplicate's formatting and skip the overrides. This keeps every copy of the same
                // data looking alike.
                if (textEntity.IsDataBound || textEntity.IsEntityObjectCopied())
                {
                    if (dataSetDictionary != null)
                    {
                        if (textEntity.IsDataBound)
                            resultId = textEntity.DataSchemeId;
                        else
                            textEntity.GetObjectCopiedId(out resultId);

                        EntityBase otherDuplicate;
                        if (dataSetDictionary.TryGetValue(resultId, out otherDuplicate))
                        {
                            sourceTextEntity = otherDuplicate as RichTextEntity;
                            isObjectData = true;
                            if (targetZoneContainer.VerticalAlignment != sourceTextEntity.VerticalTextAlignment)
                                targetZoneContainer.VerticalAlignment = sourceTextEntity.VerticalTextAlignment;
                        }
                    }
                }

                // When the source line count varies, every target line takes the source's line 0
                // formatting.
                if (sourceZoneContainer.FixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES)
                {
                    //change text items to match the first text item in the zone
                    sourceTextEntity = sourceZoneContainer.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(e => e.LineNumber == 0);
                }
                else
                {
                    // Otherwise the same line number is tried first, then lower numbers, so extra
                    // target lines reuse the last source line that exists.
                    while (sourceTextEntity == null && lineNumber >= 0)
                    {
                        sourceTextEntity = sourceZoneContainer.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(e => e.LineNumber == lineNumber);
                        lineNumber--;
                    }
                }

                if (sourceTextEntity != null)
                {
                    if (isObjectData)
                    {
                        ConvertIndividualLine(textEntity, sourceTextEntity, renderer, colors, labelFileSupportsCut, null, null, null);
                    }
                    else
                    {
                        ConvertIndividualLine(textEntity, sourceTextEntity, renderer, colors, labelFileSupportsCut, overrideAutoFitStatus, overrideFontSize, overrideFontFamily);
                    }
                }

                // The first converted entity for each data ID is recorded for later duplicates.
                // Dictionary.Add throws if an entry with the same ID is already present.
                if(dataSetDictionary != null && (textEntity.IsDataBound || textEntity.IsEntityObjectCopied()) && !isObjectData)
                    dataSetDictionary.Add(resultId, textEntity);
            }

            targetZoneContainer.ArrangeTextItems();

            bool isInsufficientLinesFix = false;
            // This runs only with adjustLinesToFit set and when the wrapped lines are taller than
            // the rotated bounds.
            if (targetZoneContainer.GetTotalLineHeight() > targetZoneContainer.GetRotatedBounds().Height && adjustLinesToFit)
            {
                //if text had to be wrapped onto a new line to fit, we either need to put them on a new line by changing
                //the fixed line count, or reset the text back to the original text, not scaled at all, and keep the current
                //line count.
                if (docProperties != null && targetZoneContainer.LabelEntities.Count() > 1)
                {
                    // The result is true only if enforcing the label file line count changed any
                    // entities. This is the method's return value.
                    isInsufficientLinesFix = targetZoneContainer.EnforceFixedLineCount(docProperties.LineCount, autoFitAllLines: false, lockHeight: true).Count > 0;

                    // The fixed count is updated to the entity count so that a later sync stores
                    // the line count actually used.
                    if (sourceZoneContainer.FixedLineCount != ZoneContainerEntity.LINECOUNT_VARIES)
                        targetZoneContainer.FixedLineCount = targetZoneContainer.LabelEntities.Count;
                }
            }

            if (overrideWireMarkedStatus != null ? overrideWireMarkedStatus.Value : sourceZoneContainer.IsWiremarked)
                targetZoneContainer.StartWireMark();

            return isInsufficientLinesFix;
        }
        #endregion

        #region public static void CheckIfProfileLabelPropsOverridden()
        /// <summary>
        /// Call to determine if the any label file <c>PrintEngine.UDF.</c>DocumentZoneProperties are overriding the profile <c>PrintEngine.UDF.</c>DocumentZoneProperties
        /// </summary>
        public static void CheckIfProfileLabelPropsOverridden()
        {
            // With no profile props or no label zone props, nothing can override, so the flag is
            // cleared.
            if (_profileDocLabelProps == null
                || _labelFileDocLabelProps?.ZoneProperties == null
                || _labelFileDocLabelProps.ZoneProperties.Count == 0)
            {
                _isProfileOverridden = false;
                return;
            }

            DocumentZoneProperties profileProps = _profileDocLabelProps.GetZoneProperties(sideIndex:-1);

            bool isSeparateProperties = _profileDocLabelProps.IsUsingSeparateProperties();

            foreach (DocumentZoneProperties labelFileProps in _labelFileDocLabelProps.ZoneProperties)
            {
                // With separate per-zone profile props, each label zone is compared with its
                // matched profile zone. Zones that have no match are skipped.
                if (isSeparateProperties)
                {
                    DocumentZoneProperties matchedProps = RetrieveMatchingProfileZoneProperties(labelFileProps);
                    if (matchedProps == null || matchedProps.HasEquivalentProperties(labelFileProps))
                        continue;

                    _isProfileOverridden = true;
                    return;
                }
                
                // Without separate props, every label zone is compared with the single default
                // profile zone.
                if (!profileProps.HasEquivalentProperties(labelFileProps))
                {
                    _isProfileOverridden = true;
                    return;
                }
            }

            _isProfileOverridden = false;
        }
        #endregion

        #region private static void ConvertIndividualLine(RichTextEntity targetEntity, RichTextEntity sourceEntity, IRenderer renderer, IEnumerable<Color> colors, bool labelFileSupportsCut, bool? overrideAutoFit, double? overrideFontSize, string overrideFontFamily)

        /// <summary>
        /// Converts a RichTextEntity (single line) to match another RichTextEntity (single line) instance.
        /// </summary>
        /// <param name="targetEntity">The text entity to convert (it will assume the properties of the source entity).</param>
        /// <param name="sourceEntity">The text entity with the properties to use.</param>
        /// <param name="renderer">The renderer to use to check and reset the entity's width/height based on it's formatting properties.</param>
        /// <param name="colors">The supported colors in the profile.</param>
        /// <param name="labelFileSupportsCut">Indicates whether the print device supports the bottom cut.</param>
        private static void ConvertIndividualLine(RichTextEntity targetEntity, RichTextEntity sourceEntity, IRenderer renderer, IEnumerable<Color> colors, bool labelFileSupportsCut, bool? overrideAutoFit, double? overrideFontSize, string overrideFontFamily)
        {
            if (overrideAutoFit != null)
                targetEntity.AutoFit = overrideAutoFit.Value;
            else 
                targetEntity.AutoFit = sourceEntity.AutoFit;

            UdfFont sourceFont = sourceEntity.Value.Paragraphs.FirstOrDefault().Runs.FirstOrDefault().Font;

            // Overridden sizes are in points and the font stores pixels: 12 pt times 4/3 gives 16
            // px.
            if (overrideFontSize != null)
                sourceFont.Size = overrideFontSize.Value * 1.3333333333333333;  //Convert from points to pixels

            if (overrideFontFamily != null)
                sourceFont.FontFamily = overrideFontFamily;

            TextAlignment sourceTextAlignment = sourceEntity.Value.Paragraphs.FirstOrDefault().TextAlignment;
            double sourceLineSpacing = sourceEntity.Value.Paragraphs.FirstOrDefault().LineSpacing;
            RichTextDocument document = targetEntity.Value;
            document.Font = sourceFont;
                document.TextAlignment = sourceTextAlignment;

            //make sure paragraph and run objects are the same as the first paragraph/run in the source entity.
            foreach(RichTextParagraph paragraph in document.Paragraphs)
            {
                paragraph.Font = sourceFont;
                paragraph.TextAlignment = sourceTextAlignment;
                paragraph.LineSpacing = sourceLineSpacing;

                foreach(RichTextRun run in paragraph.Runs)
                {
                    run.Font = sourceFont;
                }
            }

            targetEntity.ExpandCondensePercentage = sourceEntity.ExpandCondensePercentage;
            targetEntity.Underline6And9 = sourceEntity.Underline6And9;

            // The text follows the parent container's alignment, so the parent must be a
            // ZoneContainerEntity, which has already been set.
            targetEntity.VerticalTextAlignment = ((ZoneContainerEntity)targetEntity.Parent).VerticalAlignment;

            targetEntity.ForeColor = ConvertColor(sourceEntity.ForeColor, targetEntity.ForeColor, colors);
            targetEntity.BackColor = ConvertColor(sourceEntity.BackColor, targetEntity.BackColor, colors);

            if (labelFileSupportsCut)
            {
                targetEntity.CanCut = sourceEntity.CanCut;
                targetEntity.CanPrint = sourceEntity.CanPrint;
            }

            TextBaselineTools.CheckBaseline(targetEntity.Value);
            CommonTextHelper.UpdateTextEntityMetrics(targetEntity);

            if (renderer == null)
                renderer = RendererFactory.GetRenderer(targetEntity.ShapeTypeId);

            // Wrapping is turned off while bounds are measured, so the width recorded is for a
            // single line.
            targetEntity.IsWrapText = false;
            Rect newBounds = renderer.CalculateBounds(targetEntity).DotsToInches();
            targetEntity.RenderedWidthInLinemode = newBounds.Width;
            targetEntity.Height = newBounds.Height;
            targetEntity.IsWrapText = true;
        }

        #endregion

        private static Color ConvertColor(Color sourceColor, Color targetColor, IEnumerable<Color> validColors)
        {
            // A single-colour monochrome profile keeps the source colour even if that colour is
            // not in the list.
            if (validColors != null && validColors.Count() == 1 && _profileColorType == ColorType.Monochrome)
                return sourceColor;

            if (validColors != null)
            {
                // An empty colour list allows any colour. Otherwise the source colour is used only
                // if it is supported, and the target keeps its own colour when it is not.
                if (validColors.Count() == 0 || (validColors.Count() > 0 && validColors.Contains(sourceColor)))
                    return sourceColor;
            }

            // A null colour list also keeps the target's colour.
            return targetColor;
        }

        private static DocumentZoneProperties GetDocumentZonePropertiesForZoneContainer(ZoneContainerEntity zoneContainer)
        {
            if (_labelFileDocLabelProps?.ZoneProperties == null || _labelFileDocLabelProps.ZoneProperties.Count == 0)
                return null;

            // A single entry applies to every zone.
            if (_labelFileDocLabelProps.ZoneProperties.Count == 1)
                return _labelFileDocLabelProps.ZoneProperties.FirstOrDefault();

            DocumentZoneProperties foundZoneProperty = _labelFileDocLabelProps.GetZoneProperties(zoneContainer.ZoneId, - 1);

            if (foundZoneProperty == null)
            {
                // If no entry matches by zone ID, the entry for the container's side index is
                // tried next.
                int sideIndex = zoneContainer.ParentRegion.OwnerDesign.Regions.IndexOf(zoneContainer.ParentRegion);
                foundZoneProperty = _labelFileDocLabelProps.GetZoneProperties(sideIndex: sideIndex);
            }

            //We have an edge case where someone defines document label properties without a zone ID or a sideIndex, so there is only one
            //in the list of label file label props zone properties.  But then we get a hit on this call because the label zone container
            //will have a  zone ID.  So if we haven't found a matching one yet, lets just return the first one in the doc label props list.
            if (foundZoneProperty == null)
                foundZoneProperty = _labelFileDocLabelProps.ZoneProperties.FirstOrDefault();

            return foundZoneProperty;
        }

        private static void SyncLineCountProperties(ZoneContainerEntity zoneContainerEntity)
        {
            // Syncing is skipped when the label file has no default entry or when the line count
            // varies.
            DocumentZoneProperties profileProps = _labelFileDocLabelProps.GetZoneProperties(sideIndex: -1);

            if (zoneContainerEntity.FixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES
                || profileProps == null)
                return;

            if (_labelFileDocLabelProps.IsUsingSeparateProperties())
                GetDocumentZonePropertiesForZoneContainer(zoneContainerEntity).LineCount = zoneContainerEntity.FixedLineCount;
            else
            {
                foreach (DocumentZoneProperties labelFileProps in _labelFileDocLabelProps.ZoneProperties)
                {
                    labelFileProps.LineCount = zoneContainerEntity.FixedLineCount;
                }

            }
        }

        private static DocumentZoneProperties RetrieveMatchingProfileZoneProperties(DocumentZoneProperties labelZoneProperties)
        {
            //Default profile props as they are now set
            DocumentZoneProperties matchedProps = _profileDocLabelProps.GetZoneProperties();

            // Label props that have neither a zone ID nor a side use the default profile props.
            if (labelZoneProperties.ZoneInfoId == null && labelZoneProperties.SideIndex == -1)
                return matchedProps;  //Use default profile properties as we found.

            if (labelZoneProperties.ZoneInfoId != null)
            {
                // The lookup always uses side 0, so maps recorded for other sides are never found
                // here.
                var map = LabelToProfileZoneMap.FindMapFromLabelZoneIdAndIndex(_mappedZoneIDs, labelZoneProperties.ZoneInfoId.Value, 0);

                if (map != null)
                    return _profileDocLabelProps.GetZoneProperties(map.ProfileZoneId);
            }
            else if (labelZoneProperties.SideIndex > -1)
            {
                matchedProps = _profileDocLabelProps.GetZoneProperties(sideIndex: labelZoneProperties.SideIndex);

                if (matchedProps != null)
                    return matchedProps;

                // If no side match is found, this falls back to the first zone map for that side.
                var map = _mappedZoneIDs.Where(z => z.SideIndex == labelZoneProperties.SideIndex).FirstOrDefault();
                matchedProps = _profileDocLabelProps.GetZoneProperties(map?.ProfileZoneId);

                return matchedProps;
            }

            // A zone ID with no map gives null, and callers then skip the comparison.
            return null;
        }

        private static void ReapplyDefaultZoneProperties(LabelContent labelContent)
        {
            IRenderer renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

            foreach(ZoneContainerEntity zoneContainer in labelContent.LabelEntities.OfType<ZoneContainerEntity>())
            {
                // The clone carries the label file defaults and serves as the source that the real
                // container is converted to.
                ZoneContainerEntity clonedZoneContainer = zoneContainer.Clone(false) as ZoneContainerEntity;
                var labelFileProps = GetDocumentZonePropertiesForZoneContainer(zoneContainer);

                if (labelFileProps != null)
                {
                    // Regions with rotated ends keep the rotation they already have.
                    if (!zoneContainer.ParentRegion.HasRotatedEnds)
                        clonedZoneContainer.Rotation = labelFileProps.Rotation;

                    clonedZoneContainer.VerticalAlignment = labelFileProps.VerticalAlignment;
                    clonedZoneContainer.IsWiremarked = labelFileProps.IsWireMarked;
                    clonedZoneContainer.FixedLineCount = labelFileProps.LineCount;

                    // Every child of the clone is treated as a RichTextEntity. Any other entity
                    // type makes the cast throw.
                    foreach (RichTextEntity textEntity in clonedZoneContainer.LabelEntities)
                    {
                        textEntity.AutoFit = labelFileProps.IsAutoFit;
                        UdfFont font = textEntity.Value.Paragraphs.FirstOrDefault().Runs.FirstOrDefault().Font;
                        // Points converted to pixels: 9 pt gives 12 px.
                        font.Size = labelFileProps.FontSize * 1.3333333333333333;
                        font.FontFamily = labelFileProps.FontFamily;
                        textEntity.Value.Font = font;
                        foreach (RichTextParagraph paragraph in textEntity.Value.Paragraphs)
                        {
                            paragraph.Font = font;
                            foreach (RichTextRun run in paragraph.Runs)
                            {
                                run.Font = font;
                            }
                        }
                    }

                    ConvertZoneContainer(zoneContainer, clonedZoneContainer, renderer, _supportedColors, _labelFileSupportsCut, false);
                }
            }
        }
    }
}
