/*
 * Builds and adjusts label designs that contain serialized counter data schemes. It can expand a
 * design to a requested label count by cloning its labels, trim extra labels, and copy chosen
 * labels into fresh designs for reprinting or history. It can also advance counters after printing
 * and write counter values into the entities of each label. The static helpers work only on the
 * designs and schemes they are given. The two instance update methods also read the CounterSchemes
 * property, whose schemes supply the starting values that are copied onto the design's own counter
 * schemes before any values are drawn.
 */
using TORVOVO.Common.Components.ErrorProcessing;
using TORVOVO.Core.Application;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.CombinedFields;
using PrintEngine.UDF.Databinding.DateTimeData;
using PrintEngine.UDF.Databinding.SerializedData;
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Most members are static. Only UpdateCountersInLabels and the private update methods it calls
    /// use instance state, which is the CounterSchemes property.
    /// </summary>
    public class CounterPrintingHelper
	{
        /// <summary>
        /// Holds the schemes whose current values seed the design's counter schemes, matched by
        /// SchemeId, during UpdateCountersInLabels. It must be set before that call whenever the
        /// design has counter schemes, because Enumerable.FirstOrDefault throws
        /// ArgumentNullException on a null source. A design scheme with no match here is skipped.
        /// </summary>
        public IEnumerable<UdfDataScheme> CounterSchemes { get; set; }

		/// <summary>
		/// Gets the number of labels from a design with a counter (last label number + 1)
		/// </summary>
		/// <param name="udfDesign"></param>
		/// <returns></returns>
        public static int GetNumberOfLabels(Design udfDesign)
        {
            // The helper returns the highest zero-based label number whose content holds printable
            // entities, so adding one gives a count. For example, if label 4 is the last printable
            // label, the result is 5.
            int lastLabelNumber = GetMaxLabelNumberToCounter(udfDesign);
            return lastLabelNumber + 1;
        }

		/// <summary>
		/// Creates the new labels if the number of labels is greater than the counter can create.
		/// </summary>
		/// <param name="numberOfLabels">The number of labels.</param>
		/// <param name="udfDesign">The UDF design.</param>
		public static void CreateNewLabels(int numberOfLabels, int originalNumberOfLabels, Design udfDesign)
		{
			// This only does anything when the design has at least one serialized counter scheme.
			// When labels are added, each region must already hold contents numbered 0 to
			// originalNumberOfLabels - 1, because they are fetched with Find and cloned.
			RegionCollection regions = udfDesign.Regions;
            if (udfDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).Any())
            {
                // Collects the non-counter schemes, then drops combined-field schemes that are
                // empty, that include a counter, or that include only date/time children, and
                // finally drops the date/time schemes. RemoveDateTimeSchemes edits the list in
                // place, so its return value is not needed.
                List<UdfDataScheme> dataSchemes = udfDesign.GetDataSchemes(ds => ds.DataAdapter.TypeId != DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList();
                dataSchemes = RemoveCombineFieldsSchemes(udfDesign, dataSchemes);
                RemoveDateTimeSchemes(dataSchemes);

                // If any other data scheme is left, the cloned labels are stripped down by
                // CleanNonCounterEntities. Otherwise the clones keep every entity.
                bool hasNonCounterSchemes = dataSchemes.Any();
                foreach (var region in regions)
                {
                    // The region is cut back to the original labels first, so copies from an
                    // earlier expansion are not cloned again.
                    RemoveExtraLabels(region, originalNumberOfLabels);

                    int i = originalNumberOfLabels;
                    if (i < numberOfLabels)
                    {
                        // the maximum number of time that to duplicate the design label contents
                        int maximumIterationsPerLabel = 1;
                        // The number of labels still missing, counted from the first new label
                        // number, which is originalNumberOfLabels.
                        int difference = numberOfLabels - i;
                        if (difference > originalNumberOfLabels)
                        {
                            // This is a ceiling division. For example, with 3 original labels and
                            // 10 requested, the difference is 7, so 7/3 = 2 plus 1 for the
                            // remainder, giving 3 passes. Those passes produce labels 3–5, 6–8 and
                            // then 9. If originalNumberOfLabels is 0, this division throws
                            // DivideByZeroException.
                            maximumIterationsPerLabel = (difference / originalNumberOfLabels) + ((difference % originalNumberOfLabels) > 0 ? 1 : 0);

                        }
                        // This is switched off while the cloned contents are added and switched
                        // back on afterward. It is restored only in this branch, where it was
                        // switched off.
                        region.GenerateEmptyLabelContents = false;
                        while (i < numberOfLabels)
                        {
                            for (int k = 0; k < maximumIterationsPerLabel && i < numberOfLabels; k++)
                            {
                                for (int j = 0; j < originalNumberOfLabels; j++)
                                {
                                    // Each copy is cloned from original label j, so the originals
                                    // are repeated in order. Label numbers i keep rising across
                                    // the passes.
                                    LabelContent labelContent = region.LabelContents.Find(j).DeepClone(true);

                                    if (hasNonCounterSchemes)
                                    {
                                        // In the clone, this keeps only entities bound to counter
                                        // schemes and preprinted graphics.
                                        labelContent = CleanNonCounterEntities(udfDesign, labelContent);
                                    }

                                    labelContent.LabelNumber = i;
                                    // Adds the content only if the region has no content with this
                                    // number yet. The entities are still added under the new label
                                    // number either way.
                                    if (region.LabelContents.Find(i) == null)
                                    {
                                        region.LabelContents.Add(labelContent);
                                    }

                                    foreach (var entity in labelContent.LabelEntities)
                                    {
                                        // The cloned entities are registered with the region under
                                        // the new label number, without a duplicate check.
                                        region.AddLabelEntityWithoutDuplicateChecking(entity, new[] { labelContent.LabelNumber });
                                    }

                                    ++i;
                                    // i has already been incremented, so this break fires once
                                    // the label numbered numberOfLabels - 1 is added; the k loop
                                    // then stops too.
                                    if (i >= numberOfLabels)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

						region.GenerateEmptyLabelContents = true;
					}
				}
			}
		}

		/// <summary>
		/// Removes the extra labels from the region, leaving just the number of labels in the original design.
		/// </summary>
		/// <param name="region">The region.</param>
		/// <param name="originalNumberOfLabels">The original number of labels.</param>
		public static void RemoveExtraLabels(Region region, int originalNumberOfLabels)
		{
            // For example, with 8 contents and 3 original labels, this deletes labels 7, 6, 5, 4
            // and 3, from last to first. If the region has no more contents than
            // originalNumberOfLabels, the loop does not run.
            int numberOfContents = region.LabelContents.Count;
			int contentsToRemove = numberOfContents - originalNumberOfLabels;
			for (int i = numberOfContents - 1; i >= numberOfContents - contentsToRemove; i--)
			{
				// Empty-content removal is held back while a single label is deleted. It is then
				// run once, explicitly, after each deletion.
				using (region.LabelContents.SuppressRemoveEmptyContents())
				{
					// remove the label
					region.DeleteLabel(i);
				}
				// and remove any empty label contents
                region.LabelContents.RemoveEmptyContents();
			}
		}

		/// <summary>
		/// Gets the counter schemes.
		/// </summary>
		/// <param name="labelFile">The label file.</param>
		/// <returns>The counter schemes.</returns>
		public static IEnumerable<UdfDataScheme> GetCounterSchemes(LabelDesignFile labelFile)
		{
            // Selects schemes by the serialized-counter adapter type id. The result is the
            // enumerable returned by GetDataSchemes, unchanged.
            IEnumerable<UdfDataScheme> counterSchemes = labelFile.UDFDesign
                .GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId);
            return counterSchemes;
		}

		/// <summary>
		/// Gets the schemes that haven't the "SerializedCounterDataAdapter" dataAdapter.
		/// </summary>
		/// <param name="labelFile"></param>
		/// <returns></returns>
		public static IEnumerable<UdfDataScheme> GetNonCounterSchemes(LabelDesignFile labelFile)
		{
			// This is the complement of GetCounterSchemes: every scheme whose adapter type id is
			// not the serialized-counter one, despite the name of the local variable.
			IEnumerable<UdfDataScheme> counterSchemes = labelFile.UDFDesign
				.GetDataSchemes(s => s.DataAdapter.TypeId != DataBindingConstants.SerializedCounterDataAdapterTypeId);
			return counterSchemes;
		}

		/// <summary>
		/// Clones the counter scheme list.
		/// </summary>
		/// <param name="originalCounterSchemeList">The original label file's counter scheme list.</param>
		/// <returns></returns>
		public static IEnumerable<UdfDataScheme> CloneCounterSchemeList(IEnumerable<UdfDataScheme> originalCounterSchemeList)
		{
			// The list is built eagerly, so the result does not change if the source enumerable
			// does later. An empty input gives an empty list.
			List<UdfDataScheme> newCounterList = new List<UdfDataScheme>();
			foreach (UdfDataScheme scheme in originalCounterSchemeList)
			{
				// Every scheme passed in must have a SerializedCounterDataAdapter. For any other
				// adapter, CloneCounterScheme throws a NullReferenceException.
				UdfDataScheme newScheme = CloneCounterScheme(scheme);
				newCounterList.Add(newScheme);
			}

			return newCounterList;
		}

        /// <summary>
        /// Generates the design for reprint labels.
        /// </summary>
        /// <param name="selectedLabels">The selected labels.</param>
        /// <returns></returns>
        public static Design GenerateDesignForReprintLabels(SelectedLabelsViewModel selectedLabels)
        {
            // With no selected labels, an empty Design with no regions is returned.
            Design design = new Design();
            if (selectedLabels.LabelsSelected.Count > 0)
            {
                // The region layout comes only from the first selected entry's design. Each
                // entry's Key is the source label number, and its Value is the design that holds
                // it.
                KeyValuePair<int, Design> firstLabelPair = selectedLabels.LabelsSelected.First().Value;
                Design firstLabelDesign = firstLabelPair.Value;

                if (firstLabelDesign != null)
                {
                    // If the first design is null, no regions are created, so
                    // CopyLabelIntoNewDesign finds no target region for any label.
                    CopyRegions(firstLabelDesign, design);
                }

                foreach (var pair in selectedLabels.LabelsSelected)
                {
                    KeyValuePair<int, Design> labelPair = pair.Value;
                    // The source label number is read from the entry. In the new design, labels
                    // are renumbered from 0 in the order the selection is enumerated.
                    int newLabelNumber = labelPair.Key;
                    Design currentDesign = labelPair.Value;
                    foreach(var currentRegion in currentDesign.Regions)
                    {
                        CopyLabelIntoNewDesign(design, currentDesign, currentRegion, newLabelNumber);
                    }
                }
            }
            return design;
        }

        /// <summary>
        /// Determines whether [is design containts counter scheme] [the specified design].
        /// </summary>
        /// <param name="design">The design.</param>
        /// <returns>
        ///   <c>true</c> if [is design containts counter scheme] [the specified design]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDesignCountainsACounterScheme(Design design, bool checkInCombinedFieldSchemes = false)
        {
            // Checks the design's top-level schemes first and returns true as soon as one uses the
            // serialized counter adapter.
            bool isDesignContaintsCounter = design.GetDataSchemes(s => s.DataAdapter.TypeId ==
                DataBindingConstants.SerializedCounterDataAdapterTypeId).Any();
            if (isDesignContaintsCounter)
            {
                return true;
            }
            // When requested, this also looks inside combined-field schemes and stops at the first
            // one that has a counter child. Otherwise the result is false.
            if (checkInCombinedFieldSchemes)
            {
                foreach (var schemeToCheck in design.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.MultiSchemeAdapterTypeId))
                {
                    isDesignContaintsCounter = (schemeToCheck.DataAdapter as MultiSchemeAdapter).Schemes.Any(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId);
                    if (isDesignContaintsCounter)
                    {
                        break;
                    }
                }
            }
            return isDesignContaintsCounter;
        }

        /// <summary>
        /// Moves the counter to next values, after each print (avoid repeat values).
        /// </summary>
        /// <param name="counterSchemes">The counter schemes.</param>
        /// <param name="startLabel">The start label.</param>
        /// <param name="endLabel">The end label.</param>
        public static void MoveCounterToNextValuesAfterPrint(IEnumerable<UdfDataScheme> counterSchemes,
            int startLabel, int endLabel)
        {
            // For each scheme with a serialized counter adapter, the counter is advanced once per
            // label in the inclusive range. For example, startLabel 1 and endLabel 10 give ten
            // AddNextValue calls. If endLabel is less than startLabel, nothing is advanced.
            // Schemes with other adapters are skipped.
            if (counterSchemes.Any())
            {
                foreach (UdfDataScheme scheme in counterSchemes)
                {
                    SerializedCounterDataAdapter dataAdapter = scheme.DataAdapter as SerializedCounterDataAdapter;

                    if (dataAdapter != null)
                    {
                        for (int i = startLabel; i <= endLabel; i++)
                        {
                            dataAdapter.AddNextValue();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates the design for save in History database
        /// </summary>
        /// <param name="oldDesign"></param>
        /// <returns></returns>
        public static Design GenerateDesignToSaveHistory(Design oldDesign, PrintEngine.LabelPartsDB.LabelPartInfo partInfo, int startRange, int endRange)
        {
            // A null oldDesign gives an empty design. Otherwise the region layout is copied, with
            // the page orientation taken from partInfo.
            Design design = new Design();
            if (oldDesign != null)
            {
                CopyRegions(oldDesign, design, partInfo);
                // startRange and endRange are one-based and inclusive. For example, 3 to 5 copies
                // zero-based labels 2, 3 and 4, which become labels 0, 1 and 2 in each region of
                // the new design. Labels are the outer loop, so each label is placed into every
                // region before the next label.
                for (int labelNumber = startRange - 1; labelNumber < endRange; labelNumber++)
                {
                    foreach (var region in oldDesign.Regions)
                    {
                        CopyLabelIntoNewDesign(design, oldDesign, region, labelNumber);
                    }
                }
            }
            return design;
        }

        /// <summary>
        /// Updates the counters in labels.
        /// </summary>
        /// <param name="udfDesign">The UDF design.</param>
        /// <param name="printRegion">The print region.</param>
        /// <param name="numberOfLabels">The number of labels.</param>
        public Region UpdateCountersInLabels(Design udfDesign, Region printRegion, int numberOfLabels, int startLabel = 1, bool shouldApplyDataSchemeToDesign = true)
        {
            RegionCollection regions = udfDesign.Regions;

            // Counter schemes are picked here by the adapter's runtime type, not by its type id.
            IEnumerable<UdfDataScheme> counterSchemes = udfDesign.GetDataSchemes(s => s.DataAdapter is SerializedCounterDataAdapter);
            if (counterSchemes.Any())
            {
                // Counter entities are written before combined fields. That is because a combined
                // field can read the current text or barcode value of an entity on the same label.
                UpdateValuesForCounterEntities(regions, startLabel, numberOfLabels, counterSchemes, shouldApplyDataSchemeToDesign);

                IEnumerable<UdfDataScheme> combinedFieldSchemes = udfDesign.GetDataSchemes(s => s.DataAdapter is MultiSchemeAdapter);
                UpdateValuesForCombinedObjects(udfDesign, startLabel, numberOfLabels, combinedFieldSchemes);
            }

            // Returns the design's first region, and throws if the design has none.
            return regions.First();
        }

        private static List<UdfDataScheme> RemoveCombineFieldsSchemes(Design design, List<UdfDataScheme> dataSchemes)
        {
            // The loop runs over a snapshot made with ToList, so schemes can be removed from
            // dataSchemes inside the loop. The list passed in is changed and then returned.
            foreach (var multiScheme in dataSchemes.Where(ds => ds.DataAdapter is MultiSchemeAdapter).ToList())
            {
                var dataAdapter = multiScheme.DataAdapter as MultiSchemeAdapter;
                IEnumerable<Guid> childSchemeIds = dataAdapter.Schemes.Select(s => s.SchemeId);
                // A combined field is dropped if it has no child schemes, or if any child id
                // matches a counter scheme of the design.
                if (!childSchemeIds.Any())
                {
                    dataSchemes.Remove(multiScheme);
                }
                else if (GetCounterSchemes(design).Any(ds => childSchemeIds.Contains(ds.SchemeId)))
                {
                    dataSchemes.Remove(multiScheme);
                }
                else
                {
                    // Ids of every date/time scheme in the design. A combined field whose children
                    // are all among them is dropped as well.
                    IEnumerable<Guid> dateTimeSchemeIdsInDesign = design.GetDataSchemes(ds => true)
                        .Where(ds => ds.DataAdapter is DateTimeDataAdapter).Select(s => s.SchemeId);
                    if (childSchemeIds.All(s => dateTimeSchemeIdsInDesign.Contains(s)))
                    {
                        dataSchemes.Remove(multiScheme);
                    }
                }
            }
            return dataSchemes;
        }

        private static LabelContent CleanNonCounterEntities(Design udfDesign, LabelContent labelContent)
        {
            // Runs on a cloned label and removes entities from it.
            IEnumerable<UdfDataScheme> counterSchemes = udfDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId);
            foreach (var entity in labelContent.LabelEntities.GetNonContainerEntities())
            {
                IDataBoundEntity boundEntity = entity as IDataBoundEntity;
                // An entity is a removal candidate if it is not data-bound, or if it is bound to a
                // scheme that is not a counter.
                if (boundEntity == null || !counterSchemes.Any(s => s.SchemeId == boundEntity.DataSchemeId))
                {
                    // Preprinted graphics are always kept.
                    if (!entity.IsPreprintedGraphic())
                    {
                        // In line mode, entities live inside zone containers, so the entity is
                        // removed from every zone container that holds it.
                        if (udfDesign.IsLineMode())
                        {
                            foreach (var zoneContainer in labelContent.LabelEntities.Where(e => e is ZoneContainerEntity))
                            {
                                if (((ZoneContainerEntity)zoneContainer).LabelEntities.Contains(entity))
                                {
                                    ((ZoneContainerEntity)zoneContainer).RemoveLabelEntity(entity, true);
                                }
                            }
                        }
                        else
                        {
                            // In other modes, the entity is removed straight from the label's
                            // entity list.
                            labelContent.LabelEntities.Remove(entity);
                        }
                    }
                }
            }
            return labelContent;
        }

        private static bool CheckIfIsCounterLineMode(Design udfDesign)
        {
            // True only when the design has a counter scheme and some label content in its first
            // region holds a zone container entity.
            bool containsCounter = udfDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).Any();
            foreach (var content in udfDesign.Regions.First().LabelContents)
            {
                if (content.LabelEntities.Any(x => x is ZoneContainerEntity) && containsCounter)
                {
                    return true;
                }
            }
            return false;
        }

        private static UdfDataScheme CloneCounterScheme(UdfDataScheme originalScheme)
        {
            // Relies on the scheme's adapter being a SerializedCounterDataAdapter. Both the
            // original and the cloned adapter are cast to that type.
            SerializedCounterDataAdapter originalDataAdapter = originalScheme.DataAdapter as SerializedCounterDataAdapter;

            UdfDataScheme newScheme = originalScheme.Clone();
            SerializedCounterDataAdapter newDataAdapter = newScheme.DataAdapter as SerializedCounterDataAdapter;

            // The counters and the counter table are cloned from the original adapter and
            // installed on the copy's adapter through UpdateCounters. This way, the copy's adapter
            // is given its own counter state.
            SerializedCounters newCounters = originalDataAdapter.Counters.Clone();
            UdfDataTable newCounterTable = originalDataAdapter.CounterTable.Clone();

            newDataAdapter.UpdateCounters(newCounters, newCounterTable);

            newScheme.DataAdapter = newDataAdapter;

            return newScheme;
        }

        private static int GetMaxLabelNumberToCounter(Design design)
        {
            // Starts at zero, so a design with no entities reports label 0. GetNumberOfLabels then
            // turns that into 1.
            int amountOfLabels = 0;

            foreach (var region in design.Regions)
            {
                IEnumerable<EntityBase> entities = region.LabelEntities.GetNonContainerEntities();
                // The current maximum is passed along, so each region can only raise the value and
                // never lower it.
                amountOfLabels = Math.Max(amountOfLabels, GetMaxLabelNumberByEntities(entities, amountOfLabels));
            }

            return amountOfLabels;
        }

        private static int GetMaxLabelNumberByEntities(IEnumerable<EntityBase> entities, int currentMaxLabel)
        {
            int maxLabelNumber = currentMaxLabel;
            // With no entities, the current maximum is returned unchanged.
            if (entities.Any())
            {
                // The highest label number found in any entity's contents. The larger of it and
                // the incoming maximum is kept.
                int entitiesMax = entities.Max(le => le.Contents.MaxLabelNumber());
                maxLabelNumber = entitiesMax > maxLabelNumber ? entitiesMax : maxLabelNumber;

                // The region is taken from the first entity. Its contents are then searched
                // downward from the maximum.
                Region parentRegion = entities.FirstOrDefault().ParentRegion;

                var labelContent = parentRegion.LabelContents[maxLabelNumber];

                bool hasPrintableEntities = false;

                // Walks down from the maximum until it finds a label with printable entities. For
                // example, if labels 7 and 6 have none and label 5 does, the result is 5. The walk
                // stops at 0 even when label 0 is not printable.
                while (!hasPrintableEntities && maxLabelNumber > 0)
                {
                    if (labelContent.ContainsPrintableEntities())
                    {
                        hasPrintableEntities = true;
                    }
                    else
                    {
                        maxLabelNumber--;
                        labelContent = parentRegion.LabelContents.Find(maxLabelNumber);
                    }
                }
            }

            return maxLabelNumber;
        }

        private static bool CheckIfIsCounterLineMode(Region region)
        {
            // Unlike the Design overload, this does not check for counter schemes. It returns true
            // if any label content holds a zone container.
            foreach (var content in region.LabelContents)
            {
                if (content.LabelEntities.Any(x => x is ZoneContainerEntity))
                {
                    return true;
                }
            }
            return false;
        }

        private static void CopyRegions(Design oldDesign, Design newDesign)
        {
            // Calling with a null partInfo keeps each region's own page orientation.
            CopyRegions(oldDesign, newDesign, null);
        }

        private static void CopyRegions(Design oldDesign, Design newDesign, PrintEngine.LabelPartsDB.LabelPartInfo partInfo)
        {
            foreach (Region region in oldDesign.Regions)
            {
                // Only the region's colors, size and page layout are copied. Label contents and
                // entities are added later by CopyLabelIntoNewDesign.
                Region newRegion = new Region();
                newRegion.OwnerDesign = newDesign;

                newRegion.BackColor = region.BackColor;
                newRegion.ForeColor = region.ForeColor;
                newRegion.Height = region.Height;
                newRegion.Width = region.Width;

                // When partInfo is given, the orientation is Landscape if its output orientation
                // is Landscape and Portrait otherwise.
                PageOrientation pageOrientation = region.PageProperties.PageOrientation;
                if (partInfo != null)
                {
                    pageOrientation = (partInfo.OutputOrientation == PrintEngine.LabelPartsDB.LabelOutputOrientation.Landscape)
                        ? PageOrientation.Landscape : PageOrientation.Portrait;
                }

                newRegion.PageProperties.SubLabelHeight = region.PageProperties.SubLabelHeight;
                newRegion.PageProperties.SubLabelWidth = region.PageProperties.SubLabelWidth;
                newRegion.PageProperties.HorizontalGap = region.PageProperties.HorizontalGap;
                newRegion.PageProperties.HorizontalQty = region.PageProperties.HorizontalQty;
                newRegion.PageProperties.LabelStartFlags = region.PageProperties.LabelStartFlags;
                newRegion.PageProperties.LeftMargin = region.PageProperties.LeftMargin;
                newRegion.PageProperties.PageOrientation = pageOrientation;
                newRegion.PageProperties.ProcessingDirection = region.PageProperties.ProcessingDirection;
                newRegion.PageProperties.TopMargin = region.PageProperties.TopMargin;
                newRegion.PageProperties.VerticalGap = region.PageProperties.VerticalGap;
                newRegion.PageProperties.VerticalQty = region.PageProperties.VerticalQty;

                // The new regions are added in the same order as the old ones.
                // CopyLabelIntoNewDesign pairs regions by this position.
                newDesign.Regions.Add(newRegion);
            }
        }

        private static void CopyLabelIntoNewDesign(Design newDesign, Design oldDesign, Region oldRegion, int index)
        {
            // The label with number index must exist in the old region, or DeepClone is called on
            // null.
            LabelContent labelContent = oldRegion.LabelContents.Find(index).DeepClone(false);
            // The target is the new region at the same position as the old one. If the new design
            // has fewer regions, the label is skipped.
            int regionIndex = oldDesign.Regions.IndexOf(oldRegion);
            var region = newDesign.Regions.FirstOrDefault(r => newDesign.Regions.IndexOf(r) == regionIndex);
            if (region != null)
            {
                region.GenerateEmptyLabelContents = false;

                // The copy is numbered with the target region's current content count, so labels
                // are appended as 0, 1, 2 and so on, in call order.
                labelContent.LabelNumber = region.LabelContents.Count;
                region.LabelContents.Add(labelContent);

                foreach (var entity in labelContent.LabelEntities)
                {
                    // Each cloned entity is registered with the region under the new label number.
                    region.AddLabelEntity(entity, labelContent.LabelNumber);
                }
                
                region.GenerateEmptyLabelContents = true;
            }
        }

        private static List<UdfDataScheme> RemoveDateTimeSchemes(List<UdfDataScheme> dataSchemes)
        {
            // Removes every scheme with a DateTimeDataAdapter from the list in place, using a
            // snapshot so the list can be changed while looping.
            foreach (var dataSchemeToRemove in dataSchemes.Where(ds => ds.DataAdapter is DateTimeDataAdapter).ToList())
            {
                dataSchemes.Remove(dataSchemeToRemove);
            }
            return dataSchemes;
        }

        /// <summary>
        /// Private twin of the public overload, working on a Design instead of a label file.
        /// </summary>
        private static IEnumerable<UdfDataScheme> GetCounterSchemes(Design udfDesign)
        {
            IEnumerable<UdfDataScheme> counterSchemes = udfDesign
                .GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId);
            return counterSchemes;
        }

        private void UpdateValuesForCounterEntities(IEnumerable<Region> regions, int startLabel, int numberOfLabels,
            IEnumerable<UdfDataScheme> counterSchemes, bool shouldApplyDataSchemeToDesign)
        {
            foreach (var region in regions)
            {
                // Every region is handled on its own. For each one, the design's counter scheme is
                // seeded again from the saved values before any numbers are drawn.
                foreach (var scheme in counterSchemes?.ToList())
                {
                    SerializedCounterDataAdapter counterAdapter = scheme.DataAdapter as SerializedCounterDataAdapter;

                    // The matching scheme from CounterSchemes, found by id. If there is none, or
                    // the adapter is not a counter, this scheme is not updated for this region.
                    UdfDataScheme counter = CounterSchemes.FirstOrDefault(s => s.SchemeId.Equals(scheme.SchemeId));

                    // updating the window counter in order to not affect the file counter
                    if (counter != null && counterAdapter != null)
                    {
                        // The saved current values are copied onto the design scheme with true.
                        // The same list is applied again with false after this region is done.
                        List<KeyValuePair<int, string>> values = counter.GetCounterCurrentValues();
                        scheme.RestoreCounterCurrentValues(values, true);

                        // startLabel is one-based, and numberOfLabels is the exclusive zero-based
                        // bound. For example, startLabel 3 and numberOfLabels 6 select labels 2 to
                        // 5, and the offset below is 6 - 2 = 4.
                        IEnumerable<LabelContent> validContents = region.LabelContents
                            .Where(lc => lc.LabelNumber >= startLabel - 1 && lc.LabelNumber < numberOfLabels);

                        //PandDD-156399 Variable row data for serialized counter data adapter
                        var labelNumberingOffset = numberOfLabels - (startLabel - 1);

						// The label's position within the selected range, starting at 0. It
						// becomes the DataRow of each bound entity on that label.
						int rowDataOffset = 0;
                        foreach (var labelContent in validContents)
                        {
                            // The offset drops by one per content, so at most labelNumberingOffset
                            // contents, in enumeration order, are written.
                            if (labelNumberingOffset > 0)
                            {
                                // Which entities are written depends on the host AppDomain's
                                // friendly name. These hosts update both text and barcodes. The
                                // TEXTLABELS host below updates text only. Any other host writes
                                // nothing here, but the design data is still refreshed afterward.
                                if (AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.CUSTOM_PRO_APP_NAME)
                                    || AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.CUSTOM_LITE_APP_NAME)
                                    || AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.PRINTSTATION)
                                    || AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.SCANANDPRINT)
                                    || AppDomain.CurrentDomain.FriendlyName.Contains(ApplicationConstants.DATA_AUTOMATION))
                                {
                                    IEnumerable<EntityBase> entitiesByType = labelContent.LabelEntities.GetNonContainerEntities();
                                    List<EntityBase> entitiesToProcess =
                                        entitiesByType.Where(e =>
                                            e is IDataBoundEntity && ((IDataBoundEntity)e).DataSchemeId.Equals(scheme.SchemeId)).ToList();

                                    // The counter is advanced only for labels that show this
                                    // scheme. A label with no bound entity does not use up a
                                    // value.
                                    if (entitiesToProcess.Any())
                                    {
                                        // One value per label is shared by all of that label's
                                        // entities bound to this scheme.
                                        string counterValue = counterAdapter.AddNextValue();

                                        foreach (var entity in entitiesToProcess)
                                        {
                                            if (entity is IDataBoundEntity)
                                            {
                                                ((IDataBoundEntity)entity).DataRow = rowDataOffset;
                                            }
                                            // Rich text gets the value as its text. If vertical
                                            // input is enabled, the text is rebuilt through
                                            // VerticalizeText.
                                            if (entity is RichTextEntity)
                                            {
                                                RichTextEntity richEntity = entity as RichTextEntity;

                                                richEntity.Value.Text = counterValue;

                                                if ((richEntity).IsVerticalInputEnabled)
                                                {
                                                    richEntity.Value = TextManipulationUtilities.VerticalizeText(richEntity.Value);
                                                }
                                            }
                                            else if (entity is BarcodeEntity)
                                            {
                                                BarcodeEntity barcodeEntity = (entity as BarcodeEntity);
                                                barcodeEntity.Value = counterValue;

                                                // The barcode's human-readable text entities, found
                                                // by ID among the same label's entities, get the
                                                // same value.
                                                if (barcodeEntity.HasHumanReadableEntities())
                                                {
                                                    var rTexts = entitiesByType.Where(e => e is RichTextEntity && barcodeEntity.HumanReadableEntities.Contains(e.ID)).Cast<RichTextEntity>();
                                                    foreach (var richTextEntity in rTexts)
                                                    {
                                                        richTextEntity.Value.Text = counterValue;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.TEXTLABELS))
                                {
                                    // For the TEXTLABELS host, the same per-label counter step is
                                    // applied, but only rich text entities get the value, and they
                                    // are not verticalized.
                                    List<EntityBase> labelEntities = labelContent.LabelEntities.GetNonContainerEntities().Where(e =>
                                            e is IDataBoundEntity && ((IDataBoundEntity)e).DataSchemeId.Equals(scheme.SchemeId)).ToList();

                                    if (labelEntities.Any())
                                    {
                                        string counterValue = counterAdapter.AddNextValue();

                                        foreach (var entity in labelEntities)
                                        {
                                            if (entity is IDataBoundEntity)
                                            {
                                                ((IDataBoundEntity)entity).DataRow = rowDataOffset;
                                            }
                                            if (entity is RichTextEntity)
                                            {
                                                RichTextEntity richEntity = entity as RichTextEntity;

                                                richEntity.Value.Text = counterValue;
                                            }
                                        }
                                    }
                                }
                            }
                            // Both counters move for every selected content, whether or not it had
                            // bound entities.
                            labelNumberingOffset--;
                            rowDataOffset++;
                        }

                        // The affected label numbers come from the scheme, the label count and the
                        // region's columns per sheet.
                        int[] affectedLabelNumbers = scheme.BuildListOfAffectedLabelNumbers(numberOfLabels, region.PageProperties.ColumnsPerSheet);

                        // The full path sizes the counter result table to the affected labels,
                        // refreshes the design data, then applies the scheme to those labels.
                        // Otherwise the design data is only refreshed.
                        if (shouldApplyDataSchemeToDesign)
                        {
                            scheme.FillCounterResultTableToNumberOfElements(affectedLabelNumbers.Length);
                            scheme.RefreshDesignData(region.OwnerDesign);
                            scheme.ApplyDataSchemeToDesign(region.OwnerDesign, affectedLabelNumbers);
                        }
                        else
                        {
                            scheme.RefreshDesignData(region.OwnerDesign);
                        }

                        // Applies the values saved at the start of this region again, this time
                        // with false.
                        scheme.RestoreCounterCurrentValues(values, false);
                    }
                }
            }
        }

        private void UpdateValuesForCombinedObjects(Design udfDesign, int startLabel, int numberOfLabels, IEnumerable<UdfDataScheme> combinedFieldSchemes)
        {
            var counterSchemes = GetCounterSchemes(udfDesign);
            foreach (var region in udfDesign.Regions)
            {
                foreach (var adapter in combinedFieldSchemes)
                {
                    if (adapter.DataAdapter is MultiSchemeAdapter)
                    {
                        // All entities bound to this combined field start at DataRow 0 before any
                        // label is handled.
                        region.GetDataAllBoundEntites(adapter.SchemeId).Cast<IDataBoundEntity>().ToList()
                            .ForEach(dbe => { dbe.DataRow = 0; });

                        MultiSchemeAdapter combFieldAdapter = adapter.DataAdapter as MultiSchemeAdapter;

                        // True when the combined field's result table has exactly one row. In that
                        // case, entities without counter children all read row 0.
                        bool hasCounterAdapters = adapter.ResultTable.RowCount == 1;

                        IEnumerable<Guid> childSchemeIds = combFieldAdapter.Schemes.Select(s => s.SchemeId);
                        // The design's counter schemes that are also children of this combined
                        // field. This enumerable is evaluated again on each use.
                        IEnumerable<UdfDataScheme> childCounterSchemes = counterSchemes.Where(ds => childSchemeIds.Contains(ds.SchemeId)) ;
                        bool hasAnyCounters = childCounterSchemes.Count() > 0;

                        // Each child counter is seeded from its CounterSchemes copy, and the
                        // values are kept by id so they can be applied again with false at the
                        // end. A child with no match in CounterSchemes is neither seeded nor
                        // restored.
                        Dictionary<Guid, List<KeyValuePair<int, string>>> allCounterValues = new Dictionary<Guid, List<KeyValuePair<int, string>>>();
                        foreach (var counterScheme in childCounterSchemes)
                        {
                            UdfDataScheme scheme = CounterSchemes.FirstOrDefault(s => s.SchemeId.Equals(counterScheme.SchemeId));
                            if (scheme != null)
                            {
                                List<KeyValuePair<int, string>> values = scheme.GetCounterCurrentValues();
                                counterScheme.RestoreCounterCurrentValues(values, true);
                                allCounterValues.Add(scheme.SchemeId, values);
                            }
                        }

                        int validLabelIndex = 0;
                        // The label range matches UpdateValuesForCounterEntities: from startLabel
                        // - 1 up to, but not including, numberOfLabels.
                        foreach (var labelContent in region.LabelContents.Where(lc => lc.LabelNumber >= startLabel - 1 && lc.LabelNumber < numberOfLabels))
                        {
                            if (AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.CUSTOM_PRO_APP_NAME)
                                    || AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.CUSTOM_LITE_APP_NAME)
                                    || AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.PRINTSTATION)
                                    || AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.SCANANDPRINT)
                                    || AppDomain.CurrentDomain.FriendlyName.Contains(ApplicationConstants.DATA_AUTOMATION))
                            {
                                IEnumerable<EntityBase> entitiesByType = labelContent.LabelEntities.GetNonContainerEntities();

                                // Built once per label in the range. Each counter field in the
                                // combination advances its counter on every call, even when the
                                // label shows no entity bound to this field.
                                string singleCounterValues = hasAnyCounters ? GetCombinedCounterValueForSingleRowScheme(adapter, childCounterSchemes, entitiesByType) : null;

                                foreach (EntityBase entity in entitiesByType)
                                {
                                    if (entity is RichTextEntity)
                                    {
                                        var counterEntity = entity as RichTextEntity;
                                        if (counterEntity.DataSchemeId.Equals(adapter.SchemeId))
                                        {
                                            if (hasAnyCounters)
                                            {
                                                counterEntity.Value.Text = singleCounterValues;
                                                if (counterEntity.IsVerticalInputEnabled)
                                                {
                                                    counterEntity.Value = TextManipulationUtilities.VerticalizeText(counterEntity.Value);
                                                }
                                            }
                                            else
                                            {
                                                // With no counter children, entities read their data
                                                // by row. They use row 0 when the result table has a
                                                // single row, and otherwise their position in the
                                                // range.
                                                counterEntity.DataRow = hasCounterAdapters ? 0 : validLabelIndex;
                                            }
                                        }
                                    }
                                    else if (entity is BarcodeEntity)
                                    {
                                        var counterEntity = entity as BarcodeEntity;
                                        if (counterEntity.DataSchemeId.Equals(adapter.SchemeId))
                                        {
                                            if (hasAnyCounters)
                                            {
                                                counterEntity.Value = singleCounterValues;
                                                if (counterEntity.HasHumanReadableEntities())
                                                {
                                                    foreach (var humanReadableEntity in counterEntity.GetAllHumanReadableEntities())
                                                    {
                                                        humanReadableEntity.Value.Text = singleCounterValues;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                counterEntity.DataRow = hasCounterAdapters ? 0 : validLabelIndex;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.TEXTLABELS))
                            {
                                IEnumerable<EntityBase> labelEntities = labelContent.LabelEntities.GetNonContainerEntities();

                                // For the TEXTLABELS host, the same combined value is built but
                                // only rich text entities receive it, with no verticalizing.
                                string singleCounterValues = hasAnyCounters ? GetCombinedCounterValueForSingleRowScheme(adapter, childCounterSchemes, labelEntities) : null;

                                foreach (EntityBase entity in labelEntities)
                                {
                                    if (entity is RichTextEntity)
                                    {
                                        var counterEntity = entity as RichTextEntity;
                                        if (counterEntity.DataSchemeId.Equals(adapter.SchemeId))
                                        {
                                            if (hasAnyCounters)
                                            {
                                                counterEntity.Value.Text = singleCounterValues;
                                            }
                                            else
                                            {
                                                counterEntity.DataRow = hasCounterAdapters ? 0 : validLabelIndex;
                                            }
                                        }
                                    }
                                }
                            }
                            validLabelIndex++;
                        }

                        // Applies the saved starting values to each seeded child counter again,
                        // with false.
                        foreach (var kvp in allCounterValues)
                        {
                            UdfDataScheme scheme = childCounterSchemes.FirstOrDefault(s => s.SchemeId == kvp.Key);
                            if (scheme == null)
                            {
                                continue;
                            }

                            scheme.RestoreCounterCurrentValues(kvp.Value, false);
                        }
                    }
                }
            }
        }

        private string GetCombinedCounterValueForSingleRowScheme(UdfDataScheme combinedFieldScheme, IEnumerable<UdfDataScheme> counterSchemes, IEnumerable<EntityBase> currentLabelEntities)
        {
            // If the scheme is not a combined field, the result is empty.
            MultiSchemeAdapter multiSchemeAdapter = combinedFieldScheme.DataAdapter as MultiSchemeAdapter;

            if (multiSchemeAdapter == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            // Parts are joined in CombineFields order, with no separator.
            foreach (var field in multiSchemeAdapter.CombineFields)
            {
                // A field with no scheme id is a literal or a label object rather than a data
                // scheme.
                if (field.SchemeId == Guid.Empty)
                {
                    string fieldValue = null;

                    if (field.Type == CombinedFieldObjectType.UdfObject)
                    {
                        // A UdfObject field reads the current value of the matching entity on this
                        // label, matched by ID or template object id. That is why counter entities
                        // are written before combined fields.
                        EntityBase currentEntity = currentLabelEntities.FirstOrDefault(e => e.ID == field.LabelEntityId || e.TemplateObjectId == field.LabelEntityId);

                        if (currentEntity is RichTextEntity)
                        {
                            fieldValue = ((RichTextEntity)currentEntity).Value.Text;
                        }
                        else if (currentEntity is BarcodeEntity)
                        {
                            fieldValue = ((BarcodeEntity)currentEntity).Value;
                        }
                    }

                    // A blank object value falls back to UniqueValue for unique fields, and
                    // otherwise to the field's own Value.
                    if (!string.IsNullOrWhiteSpace(fieldValue))
                    {
                        sb.Append(fieldValue);
                    }
                    else if (field.IsUnique)
                    {
                        sb.Append(field.UniqueValue);
                    }
                    else
                    {
                        sb.Append(field.Value);
                    }
                }
                else
                {
                    // If several child schemes share this id, the field's SchemeIndex chooses
                    // among them directly.
                    UdfDataScheme currentScheme = multiSchemeAdapter.Schemes.FirstOrDefault(s => s.SchemeId == field.SchemeId);
                    if (multiSchemeAdapter.Schemes.Where(s => s.SchemeId == field.SchemeId).Count() > 1)
                    {
                        currentScheme = multiSchemeAdapter.Schemes[field.SchemeIndex];
                    }
                    if (currentScheme != null)
                    {
                        if (currentScheme.DataAdapter is DateTimeDataAdapter)
                        {
                            // Date/time children contribute the text of the first cell of their
                            // first result row. With no rows, they contribute nothing.
                            var d = currentScheme.ResultTable.RowData.ElementAtOrDefault<UdfDataRow>(0);
							if (d != null)
							{
								string value = d.GetData(0).Text;
								sb.Append(value);
							}
						}
                        else
                        {
                            var d = currentScheme.ResultTable.RowData.ElementAtOrDefault<UdfDataRow>(0);
                            // Counter children are looked up among the design's counter schemes,
                            // so the value is drawn from the design-level adapter seeded earlier,
                            // not from the child's own copy.
                            var counterScheme = counterSchemes.FirstOrDefault(s => s.SchemeId == currentScheme.SchemeId);

                            if (counterScheme != null)
                            {
                                SerializedCounterDataAdapter dataAdapter = counterScheme.DataAdapter as SerializedCounterDataAdapter;
                                if (dataAdapter != null)
                                {
                                    // Each occurrence advances the counter. A counter that appears
                                    // twice in CombineFields gives two consecutive values. For
                                    // example, a literal field with Value "LOT-" followed by a
                                    // counter that returns "0042" gives "LOT-0042".
                                    string valueForCounter = dataAdapter.AddNextValue();
                                    sb.Append(valueForCounter);
                                }
                            }
                            else if (d != null)
                            {
                                // Other children contribute the first cell of their first row, or
                                // nothing if the result table is empty.
                                string value = d.GetData(0).Text;
                                sb.Append(value);
                            }
                        }
                    }
                }
            }
            return sb.ToString();
        }

    }

}
