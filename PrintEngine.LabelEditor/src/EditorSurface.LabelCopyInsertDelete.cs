using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace PrintEngine.LabelEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;

    using PrintEngine.LabelEditor.CommandHistory;
    using PrintEngine.LabelProperties;
    using PrintEngine.UDF;
    using PrintEngine.UDF.Databinding;
    using PrintEngine.UDF.Extensions;
    using PrintEngine.UDF.Logic;
    using PrintEngine.UDF.DataAdapters;
    using System.Linq.Expressions;

    /// <summary> The surface component of the label editor. </summary>
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        /// <summary>
        /// Copy the current label and its contents to the specified label numbers. The existing label(s) 
        /// in the specified label numbers will be replaced, or new labels may be created in addition to those 
        /// that were already on the printer driver.
        /// </summary>
        /// <param name="labelNumbers">
        /// A list of label number where the contents of the current label will be copied to.  The labels 
        /// that were previously in these label numbers will be replaced, or new labels may be created.
        /// </param>
        /// <param name="createLinkedSet">
        /// Should linked shapes be created on the target labels?
        /// </param>
        /// <param name="createNewLabels">
        /// Create new labels if the specified label numbers do not exist?   If false, then the current 
        /// labels will be overwritten.
        /// </param>
        public void CopyLabelTo(
            IList<int> labelNumbers,
            bool createLinkedSet = true,
            bool createNewLabels = true
        )
        {
            if (!this.CanCopyLabelTo())
                return;

            // This must be read before CloseOpenShapes, which would otherwise hide whether a zone
            // was open. The result decides whether the copied label is reopened for editing at the
            // end.
            bool isZoneUsedOnLabel = this.FindOpenShapes().Any();
            this.CloseOpenShapes();

            // CanCopyLabelTo guarantees exactly one selected surface, so First() cannot throw
            // here.
            int sourceLabelSurfaceNumber = this.SelectedLabelSurfaceNumbers.First();
            int? restorelabellength = this.ActiveRegion.LabelContents.Find(sourceLabelSurfaceNumber)?.OverrideLabelLength;
            using (DeclareChangeBlock())
            {
                // New labels that will be inserted will also contain the items on the 
                // templates, but the entities that the templates create are not defined in the 
                // UDF protocol and therefore will not be duplicated in the labels to be copied.
                // We need to determine which shapes are on the source label and remove these from
                // the selection after we create new labels into which these template items can go.
                SelectAllShapesOnSelectedLabels(false);

                // This becomes false only when the host declines to split the linked objects. It
                // then stops the split below, and further down it forces a linked copy even when
                // createLinkedSet is false.
                var createNotLinkedSet = true;

                var splitObjectCount = this.GetSelectedLinkedShapes().Where(shape => !shape.IsValidDataBoundObject).ToList();
                // The host is asked only when there is an invalid linked object and a handler is
                // attached. With no handler, splitting goes ahead whenever createLinkedSet is
                // true.
                if (splitObjectCount.Any() && this.OnSplitLinkedObjects != null)
                {
                    var args = new AskAppSplitLinkedObjectArgs();
                    this.OnSplitLinkedObjects(this, args);

                    if (!args.EnableSplitLinkedObject)
                        createNotLinkedSet = false;
                }

                if (createLinkedSet & createNotLinkedSet)
                {
                    // First: Split any Linked Objects in the current set
                    this.SplitSelectedLinkedShapeInternal();
                }

                // Second:  Clone the current set of selected shapes and put in container
                foreach (var labelNumber in labelNumbers.OrderBy(x => x).Distinct())
                {
                    // Create new label of the correct type with correct information
                    if (createNewLabels)
                    {
                        // The new label is based on the label just before it, so its templates
                        // come from that neighbour. For label 0 this passes -1.
                        int insbaseLabelNumber = labelNumber - 1;

                        // to copy templates also
                        this.InsertLabel(labelNumber, true, insbaseLabelNumber);

                        if (!this.IsLineMode)
                        {
                            // remove all entities (include Template objets)
                            foreach (var region in this.LabelDesign.Regions)
                            {
                                foreach (var item in region.LabelContents.Find(labelNumber).LabelEntities.ToList())
                                    region.RemoveLabelEntity(item);
                            }
                        }
                    }

                    // Need to reset LabelLength again because it was reset to default when the label was inserted
                    if (restorelabellength.HasValue)
                    {
                        foreach (var label in this.GetLabelSurfaceFromLabelNumber(labelNumber).Labels)
                        {
                            label.VariableLabelLength = restorelabellength.Value;
                        }
                    }

                    // A label inserted at or before the source label moves the source label down
                    if (createNewLabels && labelNumber <= sourceLabelSurfaceNumber)
                        sourceLabelSurfaceNumber++;
                }

                
                // Fourth:  Copy selected item onto label(s)
                var sourceLabelSurface = this.GetLabelSurfaceFromLabelNumber(sourceLabelSurfaceNumber);
                this.CopyAllObjects(sourceLabelSurface, labelNumbers, copyLinked: createLinkedSet || !createNotLinkedSet);

                // The surface count is grown to match the UDF after the copy, and the resulting
                // row count change is recorded so that undo can reverse it.
                var newQty = this.AddLabelsToMatchUdf();
                this.PushUndoItem(new ChangeDisplayRowCountHistoryItem(this, newQty));
            }
            
            this.UpdateLabelsToUdf();

            // Set scrollbar and position at the label that is the destination of the copy
            var destinationLabelSurface = this.GetLabelSurfaceFromLabelNumber(labelNumbers.Last());
            this.DeselectAllLabelSurfaces();
            this.SelectLabelSurface(destinationLabelSurface);
            this.GoToLabel(destinationLabelSurface.LabelSurfaceNumber);

            // Put into edit mode if this was a set of one zone and the origial item was an RTE
            if (isZoneUsedOnLabel)
            {
                foreach (var i in destinationLabelSurface.Labels)
                {
                    var eb = i.Region.LabelContents.CreateLabelContent(i.LabelNumber).LabelEntities.GetNonContainerEntities();
                    EntityBase item;

                    //for Line-NoTemplate Mode, It has a Wireamrk entitiy which contain original text and a RTE which contain wiremarked text. 
                    //So we need get entity which isn't generated by wiremark
                    if (this.IsLineMode)
                    {
                        // This picks the non-wiremark text entity with the highest line number
                        // that has text. The wiremark-generated copy is skipped so that editing
                        // opens on the original text.
                        item = eb.OfType<RichTextEntity>()
                            .Where(x => !x.IsWiremarkGenerated())
                            .OrderBy(x => x.LineNumber)
                            .ToArray()
                            .Where(x => !string.IsNullOrEmpty(x.Value.Text))
                            .LastOrDefault();
                    }
                    else
                    {
                        item = eb.LastOrDefault();
                    }
                        
                    if (item != null)
                    {
                        var shape = i.FindShapeByLabelEntity(item);
                        if (shape == null)
                            continue;
                        i.SelectLabel();
                        i.SelectTheShape(shape);
                        shape.OpenForEditing();
                        // Only the first label with an editable shape is opened. A missing shape
                        // moves on to the next label instead.
                        return;
                    }

                    if (this.IsLineMode)
                    {
                        var stackedTextShp = i.Children.OfType<StackedTextShape>().FirstOrDefault();
                        if (stackedTextShp != null)
                        {
                            stackedTextShp.OpenFirstLineForEdit();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is designed to copy selected Labels contents to a new printer driver
        /// </summary>
        /// <param name="targetEditorSurface"></param>
        public void CopySelectedLabelsToNewSurface(EditorSurface targetEditorSurface)
        {
            if (this.SelectedLabelSurfaceNumbers.Count <= 0)
                return;

            var labelSurfaces = new SortedList<int, LabelSurface>();
            foreach (var labelSurface in this.SelectedLabelSurfaces)
            {
                labelSurfaces.Add(labelSurface.LabelSurfaceNumber, labelSurface);
            }

            var mapping = new Dictionary<EntityBase, EntityBase>();
            var regionMapping = new Dictionary<Region, Region>();
            // Regions are paired by position: the first source region maps to the first target
            // region and so on. Extra regions on either side get no entry, and a label in an
            // unpaired source region throws KeyNotFoundException at the regionMapping lookup.
            var sourceRegions = this.Regions.GetEnumerator();
            var targetRegions = targetEditorSurface.Regions.GetEnumerator();
            var srcAvailable = sourceRegions.MoveNext();
            var tgtAvailable = targetRegions.MoveNext();
            while (srcAvailable && tgtAvailable)
            {
                regionMapping[sourceRegions.Current] = targetRegions.Current;
                srcAvailable = sourceRegions.MoveNext();
                tgtAvailable = targetRegions.MoveNext();
            }

            var updatedDataSourceIdSet = new List<Guid>();

            //start from 0 label of new driver 
            int newLabelNum = 0;

            int lastLabelNumber = 0;
            int preConvertedLabelNumer = -1;
            // Source surfaces are walked in ascending label-number order because the SortedList is
            // keyed by surface number; the target numbering is packed from 0 in that order, so
            // gaps in the selection are closed up on the new surface.
            foreach (var labelSurface in labelSurfaces
                .Values)   //for each label surface (after attaching Selected arrow button)
            {
                foreach (var label in labelSurface.Labels)  //for each Lable (Actaully, we only have a "defualt label name" now)
                {
                    var sourceRegion = label.Region;
                    var targetRegion = regionMapping[sourceRegion];

                    Guid? zoneId = null;
                    var sourceLabelContent = sourceRegion.LabelContents.Find(label.LabelNumber);
                    if (sourceLabelContent != null)
                    {
                        foreach (var sourceEntity in sourceLabelContent.LabelEntities.GetNonContainerEntities())
                        {
                            EntityBase targetEntity;
                            // An entity already cloned for an earlier label reuses the same target
                            // instance, so an entity shared across labels stays shared on the
                            // target surface instead of being duplicated.
                            if (mapping.ContainsKey(sourceEntity))
                            {
                                targetEntity = mapping[sourceEntity];
                            }
                            else
                            {
                                targetEntity = sourceEntity.Clone();
                                // The clone keeps the source ID so that ID-driven behaviour, such
                                // as auto-increment, continues from the same starting value on the
                                // target surface.
                                targetEntity.ID = sourceEntity.ID; // make sure tasks like auto-inc start where the original started.
                                targetEntity.ParentRegion = targetRegion;
                                mapping[sourceEntity] = targetEntity;

                                if (sourceEntity.SupportsDataBinding && ((IDataBoundEntity)sourceEntity).IsDataBound)
                                {
                                    var dsId = ((IDataBoundEntity)sourceEntity).DataSchemeId;
                                    if (!updatedDataSourceIdSet.Contains(dsId))
                                        updatedDataSourceIdSet.Add(dsId);
                                }
                            }

                            zoneId = sourceRegion.LabelContents.FindZoneIdByLabelEntity(sourceEntity);
                            if (zoneId.HasValue)
                                targetRegion.AddLabelEntity(targetEntity, newLabelNum, newLabelNum, zoneId.Value);
                            else
                                targetRegion.AddLabelEntity(targetEntity, newLabelNum, newLabelNum);
                        }

                        //For next label
                        if (label.LabelNumber > preConvertedLabelNumer + 1)
                        {
                            lastLabelNumber += label.LabelNumber - preConvertedLabelNumer - 1;
                        }

                        //if the label only holds wiremarked zones, create label content if not existed
                        if (sourceLabelContent.LabelEntities.GetNonContainerEntities().Count() == 0 &&
                            sourceLabelContent.LabelEntities.OfType<ZoneContainerEntity>().Where(x => x.IsWiremarked).Count() > 0)
                        {
                            targetRegion.LabelContents.CreateLabelContent(newLabelNum);
                        }

                        var targetLabelContent = targetRegion.LabelContents.Find(newLabelNum);
                        if (targetLabelContent == null)
                        {
                            targetLabelContent = new LabelContent(newLabelNum);
                            targetRegion.LabelContents.Add(targetLabelContent);
                        }

                        //records wiremark info
                        if (targetLabelContent != null)
                        {
                            foreach (ZoneContainerEntity item in sourceLabelContent.LabelEntities.OfType<ZoneContainerEntity>())
                            {
                                // The zone container is looked up with newLabelNum, not the
                                // source label number. The two numbers differ whenever the selection
                                // does not start at 0 or has gaps.
                                var container = targetRegion.GetZoneContainer(item.ZoneId, newLabelNum, true);
                                if (container != null)
                                {
                                    container.VerticalAlignment = item.VerticalAlignment;
                                    container.Rotation = item.Rotation;
                                    container.IsWiremarked = item.IsWiremarked;
                                    container.LineNumberOfLastOriginalText = item.LineNumberOfLastOriginalText;
                                }
                            }

                            targetLabelContent.OverrideLabelLength = sourceLabelContent.OverrideLabelLength;
                        }
                    }

                    preConvertedLabelNumer = label.LabelNumber;
                }

                newLabelNum++;
            }

            var sourceDesign = this.ActiveRegion.OwnerDesign;
            var targetDesign = targetEditorSurface.ActiveRegion.OwnerDesign;
            // Only data schemes used by copied, data-bound entities are brought across, each one
            // at most once. A scheme the target design already has is left untouched and is not
            // replaced.
            foreach (var sourceSchemeId in updatedDataSourceIdSet)
            {
                if (!targetDesign.HasDataScheme(sourceSchemeId))
                    targetDesign.AddDataScheme(sourceDesign.GetDataScheme(sourceSchemeId).Clone());
            }

            targetEditorSurface.AddLabelsToMatchUdf();
            targetEditorSurface.UpdateLabelsToUdf();
        }

        /// <summary>
        /// Clone the selected label(s) and place clones after the last label.  E.g., the cloned label 
        /// will use the next n available label numbers.
        /// </summary>
        public void DuplicateSelectedLabels()
        {
            //final logic is go through selected items and duplicate one by one.
            //For example: we need duplicate #1,#3,#5. that means we need duplicate #1, then duplicate
            //#3, and then duplicate#5. And Final result is #1,#2,#3,#4,#5,#6
            if (this.SelectedLabelSurfaceNumbers.Count > 0)
            {
                // Copies are placed after the highest selected number, one slot further each time.
                // For example, with {1,3,5} the copies go to 6, 7 and 8, and the originals keep
                // their numbers because every insert lies after them.
                int maxLabelNumber = this.SelectedLabelSurfaceNumbers.Max();
                List<int> selectedLabelNumbers = this.SelectedLabelSurfaceNumbers.ToList();
                selectedLabelNumbers.Sort(); //sort it in Accending order

                //after each duplicate operation, duplicately inserted label copied to next line(to be included in SelectedLabels).
                //So, currentDuplicatedCount is index of next one that to be duplicated
                int currentDuplicatedCount = 0;
                foreach (int selectedLabelNumber in selectedLabelNumbers)
                {
                    this.DeselectAllLabelSurfaces();
                    this.SelectLabelSurface(selectedLabelNumber);
                    this.CopyLabelTo(maxLabelNumber + currentDuplicatedCount + 1);

                    currentDuplicatedCount++;
                }

                //Final end of SelectLabel should be the original
                this.DeselectAllLabelSurfaces();
                foreach (int selectedLabelNumber in selectedLabelNumbers)
                {
                    // The originals keep their numbers, so that with {1,3,5} and 3
                    // copies the selection becomes {1,3,5} again. This relies on the numbering that
                    // CopyLabelTo leaves behind.
                    this.SelectLabelSurface(selectedLabelNumber);
                }
            }
        }

        /// <summary>
        /// This selects the first label surface because RealizeAndLayoutLabelSurface and 
        /// GetLabelSurfaceFromLabelNumberInternal (called on it) accomplishes more than what this 
        /// method name indicates!
        /// </summary>
        public void SelectFirstLabelSurface()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            // Label 0 may not be realized yet. In that case it is realized and laid out first, so
            // that there is a surface to select.
            LabelSurface labelSurface = this.GetLabelSurfaceFromLabelNumberInternal(0);
            if (labelSurface == null)
            {
                labelSurface = this.RealizeAndLayoutLabelSurface(0);
            }
            if (labelSurface != null)
            {
                this.SelectLabelSurface(labelSurface);

                // Select the first label in the label surface as well.
                if (labelSurface.Labels.Count > 0)
                {
                    labelSurface.Labels[0].SelectLabel();
                }
            }
        }

        /// <summary> Gets a value indicating whether this instance can copy label to. </summary>
        /// <returns> True if we can copy label to, false if not. </returns>
        public bool CanCopyLabelTo()
        {
            bool result = false;
            if (this.SelectedLabelSurfaceNumbers.Count == 1)
            {
                result = true;
            }
            return result;
        }
       
        /// <summary>
        /// Inserts the last label in SelectedLabelSurfaceNumbers
        /// </summary>
        public void InsertLabel(bool withTemplate)
        {
            // The printer doesn't allow retension of data in labels when there are no labels yet, so
            // there are exceptions that are triggered when we attempt to insert a label when there are none.
            if (this.LabelDesign != null &&
                this.SelectedLabelSurfaceNumbers.Count > 0)
            {
                var lastLabel = this.SelectedLabelSurfaceNumbers.Last();
                this.InsertLabel(lastLabel, withTemplate);
            }
        }
        public void InsertLabel(int labelNumber, bool withTemplate, int? fromLabelNumber = null, bool makeNewLabelEmpty = false)
        {
            using (DeclareChangeBlock())
            {
                var qtyBefore = this.DisplayRowCount;
                foreach (var region in this.LabelDesign.Regions)
                {
                    LabelContent lc = null;

                    // fromLabelNumber picks which existing label the sample content is based on.
                    // When it is null, the factory chooses its own base.
                    if (fromLabelNumber != null)
                    {
                        lc = LabelContentFactory.GetSampleLabelContent(region, labelNumber, LabelContentGenerationMode.BasedOnLabelN, fromLabelNumber);
                    }
                    else
                    {
                        lc = LabelContentFactory.GetSampleLabelContent(region, labelNumber, LabelContentGenerationMode.BasedOnLabelN, null);
                    }

                    // Emptying is skipped in line mode, so there a requested empty label still
                    // keeps its sample entities.
                    if (makeNewLabelEmpty && !this.IsLineMode)
                        lc.LabelEntities.Clear();

                    UdfLabelContentHelper.AddCopiedEntitiesToInsertedLabel(region, labelNumber, lc);
                    // The last index passed is the region's content count minus one, taken after
                    // the new content was added.
                    UdfObjectHelper.AddTemplateItemsToNewLabels(region.OwnerDesign, labelNumber, region.LabelContents.Count() - 1, region.OwnerDesign.IsLineMode());
                    PushUndoItem(new InsertLabelHistoryItem(this, region, labelNumber));
                }

                // Template items are added only when a template lays out at least one label. Each
                // created entity and each wiremark record gets its own undo item.
                if (withTemplate && LabelDesign.GetMaxTemplateLayoutLabels() > 0)
                {
                    var templateObjectRetentionInfo = UdfObjectOperations.AddTemplateItemsToNewLabels(this.LabelDesign, labelNumber, labelNumber, this.IsLineMode);
                    var createdEntities = templateObjectRetentionInfo.OfType<CreatedEntity>().ToList();
                    if (createdEntities.Count > 0)
                        PushUndoItem(new CreateShapeHistoryItem(this.IsLineMode, createdEntities));

                    var wiremarkInfos = templateObjectRetentionInfo.OfType<AddWiremarkInfoHistoryItem>().ToList();
                    // Wiremark undo items apply the surface's current default properties when they
                    // are replayed.
                    wiremarkInfos.ForEach(x => x.ApplyProperties = y => this.DefaultProperties.Apply(y));
                    if (wiremarkInfos.Count > 0)
                        wiremarkInfos.ForEach(x => PushUndoItem(x));
                }

                this.UpdateLabelsToUdf(labelNumber);

                // The undo item records only the change in row count, so it can be reversed by the
                // same amount.
                var qtyDelta = this.DisplayRowCount - qtyBefore;
                this.PushUndoItem(new ChangeDisplayRowCountHistoryItem(this, qtyDelta));
            }

            // Update label surfaces to new array of labels
            this.RefreshView();
        }

        #region deleting

        /// <summary>
        /// Delete the selected label surface. Selection is changed to the previous label surface, if
        /// available.
        /// </summary>
        public void DeleteLabels()
        {
            if (this.LabelDesign == null)
            {
                return;
            }
            if (this.SelectedLabelSurfaceNumbers.Count == 0)
            {
                return;
            }
            // Make a copy of the collection of selected label numbers and sort it in Ascending order.
            List<int> selectedLabelNumbers = this.SelectedLabelSurfaceNumbers.ToList();
            selectedLabelNumbers.Sort();

            using (DeclareChangeBlock())
            {
                var design = this.LabelDesign;
                // The schemes are snapshotted before deletion so that a scheme left unused by it
                // can be removed and recorded for undo.
                var dataSchemes = design.GetDataSchemes(x => true).ToArray();

                foreach (Region region in this.LabelDesign.Regions)
                {
                    //We must create delete history items from the highest to lowest label number.
                    IEnumerable<int> tmpNumbers = Enumerable.Reverse(selectedLabelNumbers.ToArray());

                    // Empty-content cleanup is held back while labels are deleted one by one and
                    // is run once when the block ends.
                    using (var supppressRemove = region.LabelContents.SuppressRemoveEmptyContents())
                    {
                        foreach (int selectedLabelNumber in tmpNumbers)
                        {
                            // Wiremark, rotation and alignment are captured before DeleteLabel,
                            // because afterwards that label's state has gone.
                            WiremarkState wiremarkState = new WiremarkState(this, selectedLabelNumber);
                            RotationState rotationState = new RotationState(this, selectedLabelNumber);
                            VerticalAlignmentState vertialAlignmentState = new VerticalAlignmentState(this, selectedLabelNumber);

                            RemovedContent removedContent = region.DeleteLabel(selectedLabelNumber);

                            this.PushUndoItem(new DeleteLabelsHistoryItem(this, region, removedContent, wiremarkState, rotationState, vertialAlignmentState));
                            RaiseLabelDeletedEvent(selectedLabelNumber);
                        }
                    }
                    region.LabelContents.RemoveEmptyContents();
                }

                foreach (var ds in dataSchemes)
                {
                    design.RemoveSchemeIfNotUsed(ds.SchemeId);
                    if (design.GetDataScheme(ds.SchemeId) == null)
                        this.PushUndoItem(new RemoveDbDataSourceHistoryItem(design, ds));
                }
            }

            if (selectedLabelNumbers.Count > 0)
            {
                this.UpdateLabelsToUdf(selectedLabelNumbers.First());
            }

            LabelSurface lastDeselectedLabelSurface = this.SelectedLabelSurfaces.FirstOrDefault();
            this.DeselectAllLabelSurfaces();

            // The selection moves to the surface before the first selected one and is clamped at
            // 0. Nothing moves if nothing was selected.
            int newSelectedLabelSurface = (lastDeselectedLabelSurface?.LabelSurfaceNumber ?? 0) - 1;
            if (newSelectedLabelSurface < 0)
            {
                newSelectedLabelSurface = 0;
            }

            if (lastDeselectedLabelSurface != null)
            {
                this.GoToLabel(newSelectedLabelSurface);
            }

            this.RefreshView();

            // Update DisplayRows just as precaution, but this probably will not change the issue, since the event of last DeselectAllLabelSurfaces() added is trigger by surfaceLabel.IsSelectedChanged 
            // which been abandoned in EditorCanvas.LabelSurfaces_CollectionChanged.
            this.DisplayRowCount = (int)Math.Ceiling(
                            (double)this.ActiveRegion.LabelContents.Count() /
                            (double)this.DisplayColumnCount);

            // Announce to UIAutomation that the layout has completely changed.
            this.OnChildItemsChanged(new EditorSurfaceItemsChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Only Delete the selected label surface based on Selected LabelnumberList .  
        /// </summary>
        public void DeleteLabels(List<int> labelNumbersToDelete)
        {
            if (this.LabelDesign == null)
                return;
            if (labelNumbersToDelete.Count == 0)
                return;

            // Sort the label numbers in Ascending order.
            labelNumbersToDelete.Sort();

            using (DeclareChangeBlock())
            {
                var design = this.LabelDesign;
                var dataSchemes = design.GetDataSchemes(x => true).ToArray();

                foreach (Region region in this.LabelDesign.Regions)
                {
                    //We must create delete history items from the highest to lowest label number.
                    IEnumerable<int> tmpNumbers = Enumerable.Reverse(labelNumbersToDelete.ToArray());

                    using (region.LabelContents.SuppressRemoveEmptyContents())
                    {
                        foreach (int selectedLabelNumber in tmpNumbers)
                        {
                            WiremarkState wiremarkState = new WiremarkState(this, selectedLabelNumber);
                            RotationState rotationState = new RotationState(this, selectedLabelNumber);
                            VerticalAlignmentState vertialAlignmentState = new VerticalAlignmentState(this, selectedLabelNumber);

                            RemovedContent removedContent = region.DeleteLabel(selectedLabelNumber);

                            this.PushUndoItem(new DeleteLabelsHistoryItem(this, region, removedContent, wiremarkState, rotationState, vertialAlignmentState));
                            RaiseLabelDeletedEvent(selectedLabelNumber);
                        }
                    }
                    region.LabelContents.RemoveEmptyContents();
                }

                foreach (var ds in dataSchemes)
                {
                    design.RemoveSchemeIfNotUsed(ds.SchemeId);
                    if (design.GetDataScheme(ds.SchemeId) == null)
                        this.PushUndoItem(new RemoveDbDataSourceHistoryItem(design, ds));
                }
            }

            if(LabelDesign.TemplateRegions.Count > 0)
            {
                // This starts at int.MinValue so that the largest label count over all regions
                // wins.
                int MaxLableCount = int.MinValue;
                foreach (var region in this.Regions)
                {
                    MaxLableCount = Math.Max(MaxLableCount, region.LabelContents.GetLabelQty());
                }

                // Template slots are the rows times the horizontal quantity. When there are more
                // slots than labels, template items are added to the remaining label numbers from
                // MaxLableCount up to the last slot.
                int TemplateCount = DisplayRowCount * ActiveRegion.PageProperties.HorizontalQty;

                if (TemplateCount > MaxLableCount)
                {
                    UdfObjectOperations.AddTemplateItemsToNewLabels(this.LabelDesign, MaxLableCount, TemplateCount - 1, this.IsLineMode);
                }
            }

            if (labelNumbersToDelete.Count > 0)
            {
                this.UpdateLabelsToUdf(labelNumbersToDelete.First());
            }

            LabelSurface lastDeselectedLabelSurface = this.SelectedLabelSurfaces.FirstOrDefault();
            this.DeselectAllLabelSurfaces();

            int newSelectedLabelSurface = (lastDeselectedLabelSurface?.LabelSurfaceNumber ?? 0) - 1;
            if (newSelectedLabelSurface < 0)
            {
                newSelectedLabelSurface = 0;
            }

            if (lastDeselectedLabelSurface != null)
            {
                this.GoToLabel(newSelectedLabelSurface);
            }

            this.RefreshView();

            // Update DisplayRows just as precaution, but this probably will not change the issue, since the event of last DeselectAllLabelSurfaces() added is trigger by surfaceLabel.IsSelectedChanged 
            // which been abandoned in EditorCanvas.LabelSurfaces_CollectionChanged.
            this.DisplayRowCount = (int)Math.Ceiling(
                            (double)this.ActiveRegion.LabelContents.Count() /
                            (double)this.DisplayColumnCount);

            // Announce to UIAutomation that the layout has completely changed.
            this.OnChildItemsChanged(new EditorSurfaceItemsChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary> Enumerates get label surfaces in this collection. </summary>
        /// <returns> An enumerator that allows foreach to be used to process get label surfaces in this collection. </returns>
        public IEnumerable<LabelSurface> GetLabelSurfaces()
        {
            return this.InternalChildren.OfType<LabelSurface>();
        }

        /// <summary>
        /// Delete a range of labels. This provides no Undo behavior. The labelRange is a UDF label 
        /// range that may have several ranges expressed.
        /// </summary>
        private void DeleteRangeOfLabelsNoUndo(LabelRange labelRange, Region region)
        {
            //Order by descending because when ranges are specified as individual label numbers they are expected to be in ascending order
            var labelsInDescendingOrder = labelRange.Labels.OrderByDescending(number => number);

            // Deleting from the highest number down keeps the remaining numbers in the range valid
            // as labels shift.
            using (region.LabelContents.SuppressRemoveEmptyContents())
            {
                foreach (var labelNumber in labelsInDescendingOrder)
                {
                    region.DeleteLabel(labelNumber);
                }
            }
            region.LabelContents.RemoveEmptyContents();
        }

        private LabelRange RemoveBlankLabelsAfterCurrentLabel(int labelNumber)
        {
            LabelRange removedRange = new LabelRange();
            // The label before labelNumber is the lowest boundary, so labelNumber itself can be
            // removed if it is blank. The scan only raises this value.
            int leastLabelNumberToRemove = labelNumber - 1;
            int latestNonEmptyLabel = 0;
            foreach (var sourceRegion in this.Regions)
            {
                if (sourceRegion.LabelContents.Count > 0)
                    latestNonEmptyLabel = Math.Max(latestNonEmptyLabel, sourceRegion.LabelContents.Last().LabelNumber);
            }

            bool containsNonEmptyBlock = false;
            // The scan walks down from the highest label and stops at the first one that holds
            // content, so only a blank run at the end of the labels is removed.
            for (int currentLabel = latestNonEmptyLabel; currentLabel >= labelNumber && !containsNonEmptyBlock; currentLabel--)
            {
                bool content_IsEmptyOrStreamed = true;
                foreach (var sourceRegion in this.Regions)
                {
                    var lc = sourceRegion.LabelContents.Find(currentLabel);
                    if (lc != null)
                    {
                        // RFID data counts as content even when there are no entities.
                        if (lc.RfidData != null)
                        {
                            content_IsEmptyOrStreamed = false;
                        }
                        foreach (var le in lc.LabelEntities.GetNonContainerEntities())
                        {
                            RichTextEntity rte = le as RichTextEntity;
                            if (rte != null)
                            {
                                if (!string.IsNullOrEmpty(rte.Value.Text))
                                    content_IsEmptyOrStreamed = false;
                            }
                            else
                            {
                                //non rte type
                                content_IsEmptyOrStreamed = false;
                            }
                        }
                        // In line mode, a zone with rotation or alignment other than the default
                        // keeps an otherwise empty label.
                        if (content_IsEmptyOrStreamed && this.IsLineMode)
                        {
                            // if any text entity has rotation or vertical alignment different from default, just return false, it's not a blank text.
                            foreach (var z in lc.LabelEntities.OfType<ZoneContainerEntity>())
                            {
                                if ((z.Rotation != 0) || (z.VerticalAlignment != PrintEngine.UDF.VerticalTextAlignmentType.Top))
                                {
                                    content_IsEmptyOrStreamed = false;
                                    break;
                                }
                            }
                        }

                        if (!content_IsEmptyOrStreamed)
                        {
                            if (lc.LabelNumber > leastLabelNumberToRemove)
                            {
                                leastLabelNumberToRemove = lc.LabelNumber;
                                // DO NOT remove this label, because the current label itself is not removed
                                containsNonEmptyBlock = true;
                                break;
                            }
                        }
                    }
                }
            }

            //if we have a contiguous range to remove, remove them
            int maxLabelNumber = latestNonEmptyLabel;
            // This holds when at least one trailing label is blank. The range runs from just after
            // the last label with content up to the highest label.
            if ((leastLabelNumberToRemove + 1 <= maxLabelNumber))
            {
                removedRange.AddLabelRange((leastLabelNumberToRemove + 1), maxLabelNumber, 1);

                // In line mode with templates, while not editing a template, nothing is deleted,
                // but the range is still returned.
                bool isbasictemplatemode = this.IsLineMode && !this.IsEditingTemplate && this.LabelDesign.TemplateRegions.Count > 0;
                foreach (var sourceRegion in Regions)
                {
                    if (!isbasictemplatemode)
                    {
                        // Trailing content is preserved only for the duration of the range delete
                        // and is reset straight afterwards.
                        sourceRegion.LabelContents.PreserveTrailingContent = true;
                        DeleteRangeOfLabelsNoUndo(removedRange, sourceRegion);
                        sourceRegion.LabelContents.PreserveTrailingContent = false;
                    }
                }
            }
            else
            {
                foreach (var sourceRegion in Regions)
                {
                    // We can get empty contents if a blank label is with a line mode template
                    sourceRegion.LabelContents.RemoveEmptyContents();
                }
            }

            this.SetAllPrintableVisuals();
            return removedRange;
        }
        #endregion

        public void GoToLabel(int labelNumber)
        {
            // In line mode a missing label is created from the label before it, or from label 0,
            // before scrolling to it.
            if(this.IsLineMode && ActiveRegion.LabelContents.Find(labelNumber) == null)
            {
                ActiveRegion.LabelContents.InsertLabelFromLabel(ActiveRegion, Math.Max(0, labelNumber - 1), labelNumber);
            }

            this.GoToLabel(
                labelNumber,
                new Rect(new Point(0, 0), this.GetChildSize()));
        }

        public void GoToLabel(int labelNumber, Rect visibleRect)
        {
            this.MakeVisible(labelNumber, visibleRect);
            this.SelectLabelSurface(labelNumber);
        }

        private void RemoveTemplateObjects(Region region, Guid templateObjectId, int[] labelNumbers)
        {
            //No reason to proceed if id is none
            if (templateObjectId == Guid.Empty)
                return;

            foreach (var labelNumber in labelNumbers)
            {
                //Look into the label content of this label
                var labelContent = region.LabelContents.Find(labelNumber);
                if (labelContent != null)
                {
                    //Get entities matching the template being deleted
                    foreach (var entity in labelContent.LabelEntities
                                                       .GetNonContainerEntities()
                                                       .Where(x => x.TemplateObjectId == templateObjectId)
                                                       .ToArray())
                    {
                        //Get zoneContainers 
                        var firstZone = region.LabelContents.FindZoneIdByLabelEntity(entity);
                        // The last original-text line is kept only for wiremarked zones, so that
                        // undo can restore the zone.
                        int? lineNumberOfLastOriginalText = null;
                        if (firstZone != null)
                        {
                            var zone = labelContent.LabelEntities.FindZoneContainer((Guid)firstZone);
                            if (zone != null && zone.IsWiremarked)
                            {
                                lineNumberOfLastOriginalText = zone.LineNumberOfLastOriginalText;
                            }
                        }

                        //This method creates an undo step
                        region.RemoveLabelEntites(new EntityBase[] { entity }, true, labelNumber);

                        //Add that step
                        PushUndoItem(new DeleteSelectionHistoryItem(new DeletedEntity(entity,
                                                                                      region,
                                                                                      labelNumber,
                                                                                      firstZone,
                                                                                      lineNumberOfLastOriginalText)));
                    }
                }
            }
        }
    }
}
