/*
 * Prepares label designs for counter-driven printing. It grows a design's label contents by
 * cloning its first labels, builds new designs from selected labels or from a label range for
 * reprint and history, and writes counter values into text and barcode entities before printing.
 * The static helpers work only on the Design, Region and scheme objects passed to them.
 * UpdateCountersInLabels and the private instance helpers it calls look counter schemes up by
 * SchemeId in the CounterSchemes property, so it must be set before that call. Counter values are
 * first restored into the design's own counter schemes. Entity writes advance either those schemes
 * or the CounterSchemes entries, and the saved current values are restored afterwards.
 */
using TORVOVO.Core.Application;
using PrintEngine.LabelEditor;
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
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.ErrorProcessing;

namespace SolriVia
{
  /// <summary>
  /// Apart from the CounterSchemes list read by the instance methods, the class keeps no state, and
  /// every static member works only on its arguments.
  /// </summary>
  public class CounterPrintingHelper
  {
    /// <summary>
    /// Source of current counter values, matched to the design's schemes by SchemeId.
    /// GetCombinedCounterValueForSingleRowScheme advances the adapters of these entries, not those
    /// of the design's schemes.
    /// </summary>
    public IEnumerable<UdfDataScheme> CounterSchemes { get; set; }

    #region Public Members

    /// <summary>
    /// The result is a count, so it is the highest zero-based label number that holds printable
    /// entities plus one. For example, if entities reach label 5 but only label 3 still has
    /// printable content, the result is 4.
    /// </summary>
    public static int GetNumberOfLabels(Design udfDesign)
    {
      // Number of Labels Printed will be the number in the counter as well as the scheme DesignCD
      // Mainly used for CustomLite in a Line Mode
      return GetMaxLabelNumberToCounter(udfDesign) + 1;
    }

    /// <summary>
    /// Does nothing unless the design has a serialized counter scheme. Otherwise each region is
    /// trimmed back to originalNumberOfLabels, and clones of labels 0 to originalNumberOfLabels - 1
    /// are appended in a repeating cycle, numbered on from originalNumberOfLabels, until
    /// numberOfLabels is reached.
    /// </summary>
    public static void CreateNewLabels(int numberOfLabels, int originalNumberOfLabels, Design udfDesign)
    {
      var regions = udfDesign.Regions;
      // A design without a counter scheme keeps its labels exactly as they are, without even
      // trimming.
      if (!udfDesign.GetDataSchemes(r =>
          r.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId)
          .Any())
      {
        return;
      }

      // The non-counter schemes collected here are used only to decide, through anySchemes,
      // whether the cloned labels are stripped down to their counter entities.
      List<UdfDataScheme> dataSchemes =
          udfDesign.GetDataSchemes(r =>
            r.DataAdapter.TypeId != DataBindingConstants.SerializedCounterDataAdapterTypeId)
          .ToList();

      // Drops combined-field schemes that have no children, have a counter child, or have only
      // date-time children, so those do not on their own cause clones to be cleaned.
      dataSchemes = RemoveCombineFieldsSchemes(udfDesign, dataSchemes);

      dataSchemes = RemoveDateTimeSchemes(dataSchemes);

      // If nothing remains after the filtering, clones keep all their entities.
      bool anySchemes = dataSchemes.Any();

      foreach (var region in regions)
      {
        // Trimming first ensures copying starts right after the original labels, even if an
        // earlier call left extra contents behind.
        RemoveExtraLabels(region, originalNumberOfLabels);

        // Copy content until reach the labels number
        int currentCount = originalNumberOfLabels;
        if (currentCount < numberOfLabels)
        {
          // factor is the number of full passes over the original labels needed to cover
          // extraLabels, rounded up. For example, with 3 originals and 10 wanted, extraLabels is
          // 7, 7 / 3 = 2 with a remainder, so factor is 3.
          int factor = 1;
          var extraLabels = numberOfLabels - currentCount;
          // When extraLabels is at most originalNumberOfLabels, a single pass already supplies
          // enough copies, so factor stays 1.
          if (extraLabels > originalNumberOfLabels)
          {
            var mod = extraLabels % originalNumberOfLabels > 0 ? 1 : 0;
            var division = extraLabels / originalNumberOfLabels;
            factor = division + mod;
          }

          // By default Region generate empty LabelContents when is necessary
          region.GenerateEmptyLabelContents = false;

          // factor times originalNumberOfLabels is always at least extraLabels, so this loop
          // finishes in a single iteration.
          while (currentCount < numberOfLabels)
          {
            // One trip round the outer while loop runs the factor passes, so the while condition
            // is only tested again after all passes finish. The break below leaves the innermost
            // loop, and the pass loop also stops once numberOfLabels is reached.
            for (int x = 0; x < factor && currentCount < numberOfLabels; x++)
            {
              for (int i = 0; i < originalNumberOfLabels; i++)
              {
                // Copy k is cloned from label k mod originalNumberOfLabels. With 3 originals,
                // label 5 is cloned from label 2.
                var newLabelContent = region.LabelContents.Find(i).DeepClone();

                if (anySchemes)
                {
                  // Removes every entity that is not bound to a counter scheme and is not a
                  // preprinted graphic, so the extra labels carry only counter data.
                  newLabelContent = CleanNonCounterEntities(udfDesign, newLabelContent);
                }

                // Renumbers the clone so it takes the next free position after the originals and
                // the earlier copies.
                newLabelContent.LabelNumber = currentCount;

                // If doesn't manage remove empty labelContents, when we are add a labelContent about the label number and there are a deleted labelContent, the LabelContents is inconsistent.
                //when we merge design with db the number of labelContents is incorrect too
                if (region.LabelContents.Find(currentCount) == null)
                {
                  region.LabelContents.Add(newLabelContent);
                }

                // Copy EntitiesID
                foreach (var entity in newLabelContent.LabelEntities)
                {
                  // This runs even when the Add above was skipped, so the cloned entities are
                  // still registered with the region under the new label number.
                  region.AddLabelEntityWithoutDuplicateChecking(entity, new[] { newLabelContent.LabelNumber });
                }

                currentCount++;
                // This is true once currentCount reaches numberOfLabels, so the pass stops after
                // the copy numbered numberOfLabels - 1.
                if (currentCount >= numberOfLabels)
                {
                  break;
                }

              }
            }
          }
          // By default Region generate empty LabelContents when is necessary
          region.GenerateEmptyLabelContents = true;
        }
      }
    }

    /// <summary>
    /// Deletes labels from the highest index down to originalNumberOfLabels. For example, with 7
    /// contents and 3 originals, labelsToRemove is 4 and indices 6, 5, 4 and 3 are deleted. With no
    /// more contents than originals, labelsToRemove is zero or negative and the loop does not run.
    /// </summary>
    public static void RemoveExtraLabels(Region region, int originalNumberOfLabels)
    {
      var labelCount = region.LabelContents.Count;
      var labelsToRemove = labelCount - originalNumberOfLabels;
      // Going from the end keeps the lower indices still to be deleted pointing at the same labels
      // as earlier ones are removed.
      for (int labelIndex = labelCount - 1; labelIndex >= labelCount - labelsToRemove; labelIndex--)
      {
        // Automatic removal of empty contents is held off during the delete and then run
        // explicitly once each deletion has finished.
        using (region.LabelContents.SuppressRemoveEmptyContents())
          region.DeleteLabel(labelIndex);

        region.LabelContents.RemoveEmptyContents();
      }
    }

    /// <summary>
    /// Selects schemes by adapter type id. GetNonCounterSchemes uses the opposite test, so the two
    /// together cover every scheme in the design.
    /// </summary>
    public static IEnumerable<UdfDataScheme> GetCounterSchemes(LabelDesignFile labelFile)
    {
      return labelFile.UdfDesign.GetDataSchemes(r => r.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId);
    }

    public static IEnumerable<UdfDataScheme> GetNonCounterSchemes(LabelDesignFile labelFile)
    {
      return labelFile.UdfDesign.GetDataSchemes(r => r.DataAdapter.TypeId != DataBindingConstants.SerializedCounterDataAdapterTypeId);
    }

    /// <summary>
    /// Returns a new list in the same order as the input. Each item goes through
    /// CloneCounterScheme, which needs a SerializedCounterDataAdapter on every scheme.
    /// </summary>
    public static IEnumerable<UdfDataScheme> CloneCounterSchemeList(IEnumerable<UdfDataScheme> originalCounterSchemeList)
    {
      // Counters don't implement Clone(), hence we are doing clone manually

      List<UdfDataScheme> result = new List<UdfDataScheme>();

      foreach (var item in originalCounterSchemeList)
      {
        var tempCounter = CloneCounterScheme(item);
        result.Add(tempCounter);
      }

      return result;
    }

    /// <summary>
    /// Builds a new design whose regions copy the layout of the first selected entry's design. Each
    /// selected label is then appended to the region at the same index, in selection order, and
    /// renumbered from 0. An empty selection returns a design with no regions.
    /// </summary>
    public static Design GenerateDesignForReprintLabels(SelectedLabelsViewModel selectedLabels)
    {
      Design resultDesign = new Design();
      if (selectedLabels.LabelsSelected.Count > 0)
      {
        var dataRegion = selectedLabels.LabelsSelected.First();
        var dataLabelContent = dataRegion.Value;
        Design dataValueDesign = dataLabelContent.Value;
        if (dataValueDesign != null)
        {
          // Only the first selection supplies region layout. If its design is null the result has
          // no regions, and CopyLabelIntoNewDesign then finds no target region and adds nothing.
          CopyRegions(dataValueDesign, resultDesign);
        }

        foreach (var label in selectedLabels.LabelsSelected)
        {
          var labelData = label.Value;
          // Each selection's value pairs a zero-based label index with the design that label is
          // read from.
          var labelIndex = labelData.Key;
          Design design = labelData.Value;

          foreach (Region region in design.Regions)
          {
            CopyLabelIntoNewDesign(resultDesign, design, region, labelIndex);
          }
        }
      }

      return resultDesign;
    }

    /// <summary>
    /// Returns true as soon as a direct counter scheme is found. Counters that are children of
    /// combined-field schemes are counted only when checkInCombinedFieldSchemes is set.
    /// </summary>
    public static bool IsDesignCountainsACounterScheme(Design design, bool checkInCombinedFieldSchemes = false)
    {
      var isCounterLineMode = design.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).Any();

      if (isCounterLineMode)
      {
        return true;
      }

      if (checkInCombinedFieldSchemes)
      {
        var combinedFieldsSchemes = design.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.MultiSchemeAdapterTypeId);

        foreach (var combinedFieldScheme in combinedFieldsSchemes)
        {
          // Combined-field schemes are found by the MultiSchemeAdapter type id, which is why the
          // adapter is cast to that type here.
          if ((combinedFieldScheme.DataAdapter as MultiSchemeAdapter).Schemes.Any(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId))
          {
            isCounterLineMode = true;
            break;
          }
        }
      }

      return isCounterLineMode;
    }

    /// <summary>
    /// Advances every counter adapter once per label in the inclusive range, so startLabel 1 and
    /// endLabel 5 give five AddNextValue calls per counter. Schemes without a
    /// SerializedCounterDataAdapter are skipped.
    /// </summary>
    public static void MoveCounterToNextValuesAfterPrint(IEnumerable<UdfDataScheme> counterSchemes, int startLabel, int endLabel)
    {
      foreach (var counterScheme in counterSchemes)
      {
        if (counterScheme.DataAdapter is SerializedCounterDataAdapter dataAdapter)
        {
          for (int x = startLabel; x <= endLabel; x++)
          {
            dataAdapter.AddNextValue();
          }
        }
      }
    }

    /// <summary>
    /// startRange and endRange are one-based and inclusive. The loop turns them into zero-based
    /// indices, so 2 to 4 copies labels 1, 2 and 3 into the new design as labels 0, 1 and 2. A null
    /// oldDesign gives an empty design.
    /// </summary>
    public static Design GenerateDesignToSaveHistory(Design oldDesign, PrintEngine.LabelPartsDB.LabelPartInfo partInfo, int startRange, int endRange)
    {
      Design resultDesign = new Design();
      if (oldDesign != null)
      {
        // Passing partInfo makes CopyRegions set the page orientation from the part's output
        // orientation instead of copying it.
        CopyRegions(oldDesign, resultDesign, partInfo);

        for (int x = startRange - 1; x < endRange; x++)
        {
          foreach (Region region in oldDesign.Regions)
          {
            CopyLabelIntoNewDesign(resultDesign, oldDesign, region, x);
          }
        }
      }
      return resultDesign;
    }

    /// <summary>
    /// startLabel is one-based. Only label contents with LabelNumber from startLabel - 1 to
    /// numberOfLabels - 1 are rewritten. With no counter schemes the design is left unchanged.
    /// Either way the first region is returned, which needs at least one region to exist.
    /// </summary>
    public Region UpdateCountersInLabels(Design udfDesign, Region printRegion, int numberOfLabels, bool templateOverRideHasLabelCopiesDefined, int startLabel = 1)
    {
      var regions = udfDesign.Regions;
      var counterSchemes = udfDesign.GetDataSchemes(s => s.DataAdapter is SerializedCounterDataAdapter);

      if (counterSchemes.Any())
      {
        //If user entered the Number of Copies in the Print Screen
        //The copies are internally logic generated.
        //not physical label copies are present 
        if (!templateOverRideHasLabelCopiesDefined)
          UpdateValuesForCounterEntities(regions, startLabel, numberOfLabels, counterSchemes);


        var combinedFieldsSchemes = udfDesign.GetDataSchemes(s => s.DataAdapter is MultiSchemeAdapter);
        UpdateValuesForCombinedObjects(udfDesign, startLabel, numberOfLabels, combinedFieldsSchemes);
      }

      return regions.First();
    }

    #endregion

    #region Private Members
    /// <summary>
    /// Changes the passed list in place and also returns it.
    /// </summary>
    private static List<UdfDataScheme> RemoveCombineFieldsSchemes(Design design, List<UdfDataScheme> dataSchemes)
    {
      // The combined-field schemes are copied to their own list, so removing them from dataSchemes
      // does not disturb this loop.
      var combinedFieldsSchemes = dataSchemes.Where(ds => ds.DataAdapter is MultiSchemeAdapter).ToList();
      foreach (var combinedFieldScheme in combinedFieldsSchemes)
      {
        var combinedFieldDataAdapter = combinedFieldScheme.DataAdapter as MultiSchemeAdapter;
        var childSchemeIds = combinedFieldDataAdapter.Schemes.Select(s => s.SchemeId);
        //Condition check to handle when CombinedFieldSchemeIds column is empty
        if (!childSchemeIds.Any())
        {
          dataSchemes.Remove(combinedFieldScheme);
        }
        //If combine field scheme contains counter scheme as a child, then do not reference it to contemporary labels.
        else if (GetCounterSchemes(design).Any(ds => childSchemeIds.Contains(ds.SchemeId)))
        {
          dataSchemes.Remove(combinedFieldScheme);
        }
        else
        {
          // The date-time ids come from every scheme in the design, because RemoveDateTimeSchemes
          // may already have removed them from dataSchemes by the time it runs.
          var dateTimeSchemeIdsInDesign = design.GetDataSchemes(ds => true).Where(ds => ds.DataAdapter is DateTimeDataAdapter).Select(s => s.SchemeId);
          //If all of the combine fields schemes correspond to DateTimeDataAdapter, then do not reference it to contemporary labels.
          if (childSchemeIds.All(s => dateTimeSchemeIdsInDesign.Contains(s)))
          {
            dataSchemes.Remove(combinedFieldScheme);
          }
        }
      }
      return dataSchemes;
    }

    /// <summary>
    /// Changes the given label content and returns the same instance. An entity is kept when it is
    /// bound to a counter scheme or is a preprinted graphic.
    /// </summary>
    private static LabelContent CleanNonCounterEntities(Design udfDesign, LabelContent labelContent)
    {
      var counterSchemes = udfDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId);

      foreach (var entity in labelContent.LabelEntities.GetNonContainerEntities())
      {
        IDataBoundEntity dataBoundEntity = entity as IDataBoundEntity;

        if (dataBoundEntity == null || !counterSchemes.Any(s => s.SchemeId == dataBoundEntity.DataSchemeId))
        {
          if (!entity.IsPreprintedGraphic())
          {
            // In line mode the entities sit inside zone containers, so they are removed from
            // whichever container holds them rather than from the label's own list.
            if (udfDesign.IsLineMode())
            {
              foreach (ZoneContainerEntity containerEntity in labelContent.LabelEntities.Where(e => e is ZoneContainerEntity))
              {
                if (containerEntity.LabelEntities.Contains(entity))
                {
                  containerEntity.RemoveLabelEntity(entity, true);
                }
              }
            }
            else
            {
              labelContent.LabelEntities.Remove(entity);
            }
          }
        }
      }

      return labelContent;
    }

    /// <summary>
    /// True only when the design has a counter scheme and some label in its first region holds a
    /// zone container. Looking only at the first region needs at least one region to exist.
    /// </summary>
    private static bool CheckIfIsCounterLineMode(Design udfDesign)
    {
      var mainRegion = udfDesign.Regions.First();
      var isCounterScheme = udfDesign.GetDataSchemes(
        s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).Any();
      foreach (var labelContent in mainRegion.LabelContents)
      {
        // it's containers means that it has more than 1 label copies
        if (labelContent.LabelEntities.Any(x => x is ZoneContainerEntity) && isCounterScheme)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// The scheme is cloned first, then the clone's adapter gets clones of the original's Counters
    /// and CounterTable through UpdateCounters. If the original's adapter is not a
    /// SerializedCounterDataAdapter, the as-cast gives null and reading Counters fails.
    /// </summary>
    private static UdfDataScheme CloneCounterScheme(UdfDataScheme originalScheme)
    {
      var originalDataAdapter = originalScheme.DataAdapter as SerializedCounterDataAdapter;

      UdfDataScheme resultScheme = originalScheme.Clone();
      var resultDataAdapter = resultScheme.DataAdapter as SerializedCounterDataAdapter;

      SerializedCounters serializedCount = originalDataAdapter.Counters.Clone();
      UdfDataTable dataTable = originalDataAdapter.CounterTable.Clone();
      resultDataAdapter.UpdateCounters(serializedCount, dataTable);
      resultScheme.DataAdapter = resultDataAdapter;

      return resultScheme;
    }

    /// <summary>
    /// Returns 0 when no region has non-container entities.
    /// </summary>
    private static int GetMaxLabelNumberToCounter(Design design)
    {
      int labelNumber = 0;
      foreach (Region region in design.Regions)
      {
        var entities = region.LabelEntities.GetNonContainerEntities();
        // The running maximum is passed in and also compared here. The downward search in
        // GetMaxLabelNumberByEntities can end below it, but the result still never decreases from
        // one region to the next.
        labelNumber = Math.Max(labelNumber, GetMaxLabelNumberByEntities(entities, labelNumber));
      }

      return labelNumber;
    }

    /// <summary>
    /// Starts from the larger of currentMaxLabel and the highest label number among the entities'
    /// contents, then walks down until a label content holds printable entities or 0 is reached.
    /// For example, a maximum of 5 with labels 5 and 4 empty and label 3 printable gives 3.
    /// </summary>
    private static int GetMaxLabelNumberByEntities(IEnumerable<EntityBase> entities, int currentMaxLabel)
    {
      int maxLabelNumber = currentMaxLabel;

      if (entities.Any())
      {
        var maxLabel = entities.Max(le => le.Contents.MaxLabelNumber());
        maxLabelNumber = maxLabel > maxLabelNumber ? maxLabel : maxLabelNumber;
        // Every entity is assumed to share the region of the first entity, and that region's
        // contents are the ones searched.
        var region = entities.FirstOrDefault().ParentRegion;

        var containerLabel = region.LabelContents[maxLabelNumber];
        // Number of containers means that maxLabelNumber  logically has a lot of containers, but we are adding the containers dynamically
        bool foundContainers = false;
        while (!foundContainers && maxLabelNumber > 0)
        {
          if (containerLabel.ContainsPrintableEntities())
          {
            foundContainers = true;
          }
          else
          {
            maxLabelNumber--;
            containerLabel = region.LabelContents.Find(maxLabelNumber);
          }
        }
      }

      return maxLabelNumber;
    }

    /// <summary>
    /// Unlike the Design overload, this version ignores schemes and returns true for any label in
    /// the region that holds a zone container.
    /// </summary>
    private static bool CheckIfIsCounterLineMode(Region region)
    {
      // Verify Upper DE container
      foreach (LabelContent labelContent in region.LabelContents)
      {
        // it's containers means that it has more than 1 label copies
        if (labelContent.LabelEntities.Any(x => x is ZoneContainerEntity))
        {
          return true;
        }
      }

      return false;
    }

    private static void CopyRegions(Design oldDesign, Design newDesign)
    {
      CopyRegions(oldDesign, newDesign, null);
    }

    /// <summary>
    /// Creates one empty region per old region, in the same order, so region indices match between
    /// the two designs. Colours, size and page properties are copied, but label contents are not.
    /// </summary>
    private static void CopyRegions(Design oldDesign, Design newDesign, PrintEngine.LabelPartsDB.LabelPartInfo partInfo)
    {
      foreach (Region region in oldDesign.Regions)
      {
        Region newRegion = new Region();

        newRegion.OwnerDesign = newDesign;

        newRegion.BackColor = region.BackColor;
        newRegion.ForeColor = region.ForeColor;
        newRegion.Height = region.Height;
        newRegion.Width = region.Width;

        var pageOrientation = region.PageProperties.PageOrientation;
        // A Portrait output orientation gives a Landscape page, and any other value gives
        // Portrait.
        if (partInfo != null)
        {
          //if portrait then landscape & vice versa
          pageOrientation = partInfo.OutputOrientation == PrintEngine.LabelPartsDB.LabelOutputOrientation.Portrait ? PageOrientation.Landscape : PageOrientation.Portrait;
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

        newDesign.Regions.Add(newRegion);
      }
    }

    /// <summary>
    /// Clones the label without its IDs and appends it to the new design's region at the same index
    /// as oldRegion. The copy is numbered with that region's current content count, so labels end
    /// up numbered 0, 1, 2 in the order they are added. If no region exists at that index, nothing
    /// is added.
    /// </summary>
    private static void CopyLabelIntoNewDesign(Design newDesign, Design oldDesign, Region oldRegion, int index)
    {
      var label = oldRegion.LabelContents.Find(index).DeepClone(withID: false);
      var regionIndex = oldDesign.Regions.IndexOf(oldRegion);

      var region =  newDesign.Regions.FirstOrDefault(r => newDesign.Regions.IndexOf(r) == regionIndex);

      if (region != null)
      {
        // GenerateEmptyLabelContents is turned off only while the label and its entities are
        // added, then turned back on.
        region.GenerateEmptyLabelContents = false;
        label.LabelNumber = region.LabelContents.Count;
        region.LabelContents.Add(label);

        // Copy Entity
        foreach (EntityBase entity in label.LabelEntities)
        {
          region.AddLabelEntity(entity, label.LabelNumber);
        }
        region.GenerateEmptyLabelContents = true;
      }
    }

    /// <summary>
    /// Changes the passed list in place and returns it, so callers can treat it like
    /// RemoveCombineFieldsSchemes.
    /// </summary>
    private static List<UdfDataScheme> RemoveDateTimeSchemes(List<UdfDataScheme> dataSchemes)
    {
      dataSchemes.RemoveAll(ds => ds.DataAdapter is DateTimeDataAdapter);
      return dataSchemes;
    }

    private static IEnumerable<UdfDataScheme> GetCounterSchemes(Design udfDesign)
    {
      return udfDesign.GetDataSchemes(r => r.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId);
    }

    /// <summary>
    /// For each region and each design counter scheme that has an entry in CounterSchemes, the
    /// entry's current values are restored into the design scheme. Entities in the label range are
    /// rewritten, the scheme is applied to the design, and then the values are restored again with
    /// false. AddNextValue runs once per matching entity, so two entities bound to the same counter
    /// on one label get successive values.
    /// </summary>
    private void UpdateValuesForCounterEntities(IEnumerable<Region> regions, int startLabel, int numberOfLabels, IEnumerable<UdfDataScheme> counterSchemes)
    {
      //Handling regions
      foreach (var region in regions)
      {
        //Handling counter schemes
        foreach (UdfDataScheme scheme in counterSchemes?.ToList())
        {
          SerializedCounterDataAdapter counterAdapter = scheme.DataAdapter as SerializedCounterDataAdapter;
          var counter = CounterSchemes.FirstOrDefault(s => s.SchemeId.Equals(scheme.SchemeId));
          if (counter != null)
          {
            var currentCounterValues = counter.GetCounterCurrentValues();
            scheme.RestoreCounterCurrentValues(currentCounterValues, true);

            // For example, startLabel 3 and numberOfLabels 6 select the contents numbered 2 to 5.
            var combinedCounters = region.LabelContents.Where(lc => lc.LabelNumber >= startLabel - 1 && lc.LabelNumber < numberOfLabels);

            // With the numbers above this gives 4, which caps how many labels are written even if
            // more contents fall in the range.
            var numberOfContainerLabel = numberOfLabels - (startLabel - 1);

            foreach (LabelContent labelContent in combinedCounters)
            {
              if (numberOfContainerLabel > 0)
              {
                // What is written depends on the host AppDomain's FriendlyName. Hosts not named in
                // either branch leave the entities untouched in this loop, though the scheme is
                // still applied below.
                if ((AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.CUSTOM_PRO_APP_NAME)) ||
                    (AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.CUSTOM_LITE_APP_NAME)) ||
                    (AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.PRINTSTATION)) ||
                    (AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.SCANANDPRINT)) ||
                    (AppDomain.CurrentDomain.FriendlyName.Contains(ApplicationConstants.DATA_AUTOMATION)))
                {
                  var staticEntities = labelContent.LabelEntities.GetNonContainerEntities();
                  foreach (EntityBase entity in staticEntities)
                  {
                    // Supports Street view
                    if (entity is RichTextEntity)
                    {
                      RichTextEntity rtEntity = entity as RichTextEntity;

                      if (rtEntity.DataSchemeId.Equals(scheme.SchemeId))
                      {
                        string counterResult = counterAdapter.AddNextValue();
                        rtEntity.Value.Text = counterResult;

                        if (rtEntity.IsVerticalInputEnabled)
                        {
                          rtEntity.Value = TextManipulationUtilities.VerticalizeText(rtEntity.Value);
                        }
                      }
                    }
                    // Supports Barcode
                    else if (entity is BarcodeEntity)
                    {
                      BarcodeEntity barcodeEntity = entity as BarcodeEntity;

                      if (barcodeEntity.DataSchemeId.Equals(scheme.SchemeId))
                      {
                        string barcodevalue = counterAdapter.AddNextValue();

                        barcodeEntity.Value = barcodevalue;

                        if (barcodeEntity.HasHumanReadableEntities())
                        {
                          // Rich text entities on the same label whose IDs are listed as the
                          // barcode's human-readable entities get the same value as the barcode.
                          foreach (var hriId in staticEntities.Where(e => e is RichTextEntity && barcodeEntity.HumanReadableEntities.Contains(e.ID)))
                          {
                            (hriId as RichTextEntity).Value.Text = barcodevalue;
                          }
                        }
                      }
                    }
                  }
                }
                else if (AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.TEXTLABELS))
                {
                  foreach (EntityBase entity in labelContent.LabelEntities.GetNonContainerEntities())
                  {
                    // Supports Street view
                    if (entity is RichTextEntity)
                    {
                      RichTextEntity rtEntity = entity as RichTextEntity;

                      if (rtEntity.DataSchemeId.Equals(scheme.SchemeId))
                      {
                        string counterResult = counterAdapter.AddNextValue();
                        rtEntity.Value.Text = counterResult;
                      }
                    }
                  }
                }
              }
              numberOfContainerLabel--;
            }
            // The scheme's result table is filled to one element per affected label before it is
            // refreshed and applied to the owning design.
            var affectedLabels = scheme.BuildListOfAffectedLabelNumbers(numberOfLabels, region.PageProperties.ColumnsPerSheet);
            scheme.FillCounterResultTableToNumberOfElements(affectedLabels.Length);
            scheme.RefreshDesignData(region.OwnerDesign, false);
            scheme.ApplyDataSchemeToDesign(region.OwnerDesign, affectedLabels);
            scheme.RestoreCounterCurrentValues(currentCounterValues, false);
          }
        }
      }
    }

    /// <summary>
    /// For each region and each combined-field scheme, bound entities are first reset to row 0. If
    /// a child is a counter, each entity in the label range gets a value built by
    /// GetCombinedCounterValueForSingleRowScheme. Otherwise it is pointed at the row matching its
    /// position in the range, or at row 0 when the scheme has a single row.
    /// </summary>
    private void UpdateValuesForCombinedObjects(Design udfDesign, int startLabel, int numberOfLabels, IEnumerable<UdfDataScheme> combinedFieldSchemes)
    {
      var counterSchemes = GetCounterSchemes(udfDesign);

      //Handling regions
      foreach (var region in udfDesign.Regions)
      {
        //Handling combined fields schemes
        foreach (var combinedFieldScheme in combinedFieldSchemes)
        {
          var combinedFieldDataAdapter = combinedFieldScheme.DataAdapter as MultiSchemeAdapter;
          if (combinedFieldDataAdapter != null)
          {
            //Making all text entities related with combined fields scheme data row 0
            List<IDataBoundEntity> currentlyDataBoundEntities = region.GetDataAllBoundEntites(combinedFieldScheme.SchemeId).Cast<IDataBoundEntity>().ToList();
            currentlyDataBoundEntities.ForEach(dbe => dbe.DataRow = 0);

            // A single-row result table means every label shows row 0 instead of its own row.
            bool singleRowForCombinedFieldScheme = combinedFieldScheme.ResultTable.RowCount == 1;

            //Getting scopes of child field schemes
            var childSchemeIds = combinedFieldDataAdapter.Schemes.Select(s => s.SchemeId);
            var childCounters = counterSchemes.Where(ds => childSchemeIds.Contains(ds.SchemeId));
            bool isCombinedFieldSchemeContainsCounter = childCounters.Count() > 0;

            Dictionary<Guid, List<KeyValuePair<int, string>>> counterCurrentValuesList = new Dictionary<Guid, List<KeyValuePair<int, string>>>();

            // The current values of each child counter's CounterSchemes entry are restored into
            // the design's child scheme and saved by SchemeId for restoring after the loop.
            foreach (var counterScheme in childCounters)
            {
              var scheme = CounterSchemes.FirstOrDefault(s => s.SchemeId.Equals(counterScheme.SchemeId));
              if (scheme != null)
              {
                var currentCounterValues = scheme.GetCounterCurrentValues();
                counterScheme.RestoreCounterCurrentValues(currentCounterValues, true);
                counterCurrentValuesList.Add(scheme.SchemeId, currentCounterValues);
              }
            }

            // Position within the label range, increased for every label whatever the host. With
            // startLabel 3, label 2 uses row 0 and label 3 uses row 1.
            int counter = 0;
            //Change scheme data, in a manner that equal to current counter data, of text entities
            foreach (var labelContent in region.LabelContents.Where(lc => lc.LabelNumber >= startLabel - 1 && lc.LabelNumber < numberOfLabels))
            {
              if (AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.CUSTOM_PRO_APP_NAME) ||
                  AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.CUSTOM_LITE_APP_NAME) ||
                  AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.PRINTSTATION) ||
                  AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.SCANANDPRINT) ||
                  AppDomain.CurrentDomain.FriendlyName.Contains(ApplicationConstants.DATA_AUTOMATION))
              {
                foreach (EntityBase entity in labelContent.LabelEntities.GetNonContainerEntities())
                {
                  RichTextEntity entityRichText = entity as RichTextEntity;
                  if (entityRichText != null)
                  {
                    if (entityRichText.DataSchemeId.Equals(combinedFieldScheme.SchemeId))
                    {
                      //Either all childs of combinedField are counters 
                      //or second set of "SingleLineText for combined fields" is added to the same label.
                      if (isCombinedFieldSchemeContainsCounter)
                      {
                        var counterResult = GetCombinedCounterValueForSingleRowScheme(combinedFieldScheme, childCounters);
                        entityRichText.Value.Text = counterResult;
                        if (entityRichText.IsVerticalInputEnabled)
                        {
                          entityRichText.Value = TextManipulationUtilities.VerticalizeText(entityRichText.Value);
                        }
                      }
                      else
                        entityRichText.DataRow = singleRowForCombinedFieldScheme ? 0 : counter;
                    }
                  }
                  BarcodeEntity entityBarcode = entity as BarcodeEntity;
                  if (entityBarcode != null)
                  {
                    if (entityBarcode.DataSchemeId.Equals(combinedFieldScheme.SchemeId))
                    {
                      if (isCombinedFieldSchemeContainsCounter)
                      {
                        var counterResult = GetCombinedCounterValueForSingleRowScheme(combinedFieldScheme, childCounters);
                        entityBarcode.Value = counterResult;
                        if (entityBarcode.HasHumanReadableEntities())
                        {
                          entityBarcode.GetAllHumanReadableEntities().ToList().ForEach(x => x.Value.Text = counterResult);
                        }
                      }
                      else
                        entityBarcode.DataRow = singleRowForCombinedFieldScheme ? 0 : counter;
                    }
                  }
                }
              }
              else if (AppDomain.CurrentDomain.FriendlyName.Equals(ApplicationConstants.TEXTLABELS))
              {
                foreach (EntityBase entity in labelContent.LabelEntities.GetNonContainerEntities())
                {
                  // Supports Street view
                  RichTextEntity entityRichText = entity as RichTextEntity;
                  if (entityRichText != null)
                  {
                    if (entityRichText.DataSchemeId.Equals(combinedFieldScheme.SchemeId))
                    {
                      //Either all childs of combinedField are counters 
                      //or second set of "SingleLineText for combined fields" is added to the same label.
                      if (isCombinedFieldSchemeContainsCounter)
                      {
                        var counterResult = GetCombinedCounterValueForSingleRowScheme(combinedFieldScheme, childCounters);
                        entityRichText.Value.Text = counterResult;
                      }
                      else
                        entityRichText.DataRow = singleRowForCombinedFieldScheme ? 0 : counter;
                    }
                  }
                }
              }
              counter++;
            }

            // The saved values are written back into the CounterSchemes entries with false, after
            // GetCombinedCounterValueForSingleRowScheme has advanced those entries.
            foreach (var counterScheme in childCounters)
            {
              var scheme = CounterSchemes.FirstOrDefault(s => s.SchemeId.Equals(counterScheme.SchemeId));
              List<KeyValuePair<int, string>> list = null;
              if (counterCurrentValuesList.TryGetValue(counterScheme.SchemeId, out list) && scheme != null)
              {
                scheme.RestoreCounterCurrentValues(list, false);
              }
            }

            // Purpose: Any entities that are showing the linked CF entities will update to most current value
            //Previously CF entities always available with scheme's that are in memory
            //Need to update to lastest version in scheme adapters before we refersh them
            combinedFieldScheme.UpdateSchemesToLatestVersionInMultiSchemeAdapter(udfDesign);
            // The child schemes are brought up to date before the combined fields are rebuilt and
            // the design data is refreshed, so displayed values come from the latest child data.
            udfDesign.UpdateCombinedFields();
            combinedFieldScheme.RefreshDesignData(udfDesign);
            // Barcode human-readable text is updated last, after the combined values have been
            // refreshed.
            foreach (var currentDbe in currentlyDataBoundEntities)
            {
              BarcodeEntity barcodeEntity = currentDbe as BarcodeEntity;
              if (barcodeEntity != null)
              {
                //Refresh HREs after combined values updated.
                BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntitiesInCurrentLabelContent(barcodeEntity);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Joins the combined fields in order. Fields not tied to a scheme add their unique or plain
    /// value. Date-time and other non-counter children add the first cell of their first row.
    /// Counter children add the next value from the matching CounterSchemes entry, which advances
    /// that counter on every call. A non-combined adapter gives an empty string.
    /// </summary>
    private string GetCombinedCounterValueForSingleRowScheme(UdfDataScheme combinedFieldScheme, IEnumerable<UdfDataScheme> counterSchemes)
    {
      MultiSchemeAdapter combinedFieldDataAdapter = combinedFieldScheme.DataAdapter as MultiSchemeAdapter;
      StringBuilder stringBuilder = new StringBuilder();

      if (combinedFieldDataAdapter == null)
        return string.Empty;

      foreach (SerializedCombinedField field in combinedFieldDataAdapter.CombineFields)
      {
        if (field.SchemeId == Guid.Empty)
        {
          if (field.IsUnique)
          {
            stringBuilder.Append(field.UniqueValue);
          }
          else
          {
            stringBuilder.Append(field.Value);
          }
        }
        else
        {
          UdfDataScheme currentScheme = combinedFieldDataAdapter.Schemes.FirstOrDefault(s => s.SchemeId == field.SchemeId);
          // When the same scheme appears more than once among the children, the field's
          // SchemeIndex picks the occurrence by position instead of the first match.
          if (combinedFieldDataAdapter.Schemes.Where(s => s.SchemeId == field.SchemeId).Count() > 1)
            currentScheme = combinedFieldDataAdapter.Schemes[field.SchemeIndex];

          if (currentScheme != null)
          {
            if (currentScheme.DataAdapter is DateTimeDataAdapter)
            {
              var currentDateTimeRow = currentScheme.ResultTable.RowData.ElementAtOrDefault(0);
              if (currentDateTimeRow != null)
              {
                var currentDateTime = currentDateTimeRow.GetData(0).Text;
                stringBuilder.Append(currentDateTime);
              }
            }
            else
            {
              var currentRow = currentScheme.ResultTable.RowData.ElementAtOrDefault(0);
              // A counter child with no entry in CounterSchemes adds nothing to the result.
              if (counterSchemes.Any(s => s.SchemeId == currentScheme.SchemeId))
              {
                var counter = CounterSchemes
                  .Where(c => c.SchemeId == currentScheme.SchemeId)
                  .FirstOrDefault();

                if (counter != null)
                {
                  var counterResult = (counter.DataAdapter as SerializedCounterDataAdapter).AddNextValue();
                  stringBuilder.Append(counterResult);
                }
              }
              else
              {
                // A missing row appends a null string, which StringBuilder treats as adding
                // nothing.
                var currentValue = currentRow?.GetData(0).Text;
                stringBuilder.Append(currentValue);
              }
            }
          }
        }
      }

      return stringBuilder.ToString();
    }
    #endregion
  }

}
