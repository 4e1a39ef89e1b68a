/*
 * Implements the editor surface's wiremark toggle, the length and width changes of continuous
 * label parts, cut-length enforcement, navigation to a shape, the loading, swapping and closing of
 * parts and designs, and per-label error checks. State is shared through PartInfo, LabelDesign,
 * ActiveRegion and Regions. Many members read these without null checks; Display sets them and
 * Close sets them back to null. Size changes edit a clone of PartInfo, assign it, and resize line
 * mode zone containers where needed. They then call RecreateLabelSurfaces and
 * UpdateRegionFromPartInfo so that surfaces and regions follow the new part, with lengths arriving
 * in inches and stored scaled by 10000. The wiremark toggle widens the selection to related
 * entities, flips wiremark state under suppressed selection events with a single undo entry, and
 * then restores the earlier selection.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelEditor.ExtensionMethods;
using PrintEngine.LabelPartsDB;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Properties;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using ColorType = PrintEngine.Common.ColorType;
using Colors = System.Windows.Media.Colors;
using Panel = System.Windows.Controls.Panel;
namespace PrintEngine.LabelEditor
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using ObjectCopiesHelper = BuildUDF.ObjectCopiesHelper;
    using Point = System.Windows.Point;
    using Rect = System.Windows.Rect;
    using Size = System.Windows.Size;

    /// <summary>
    /// EditorSurface handles all the displaying and interaction with labels.
    /// </summary>
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        /// <summary>
        /// Toggles wire mark mode for all entities that can be wiremarked
        /// </summary>
        public void ToggleWireMarkMode(bool removeBlankLabels)
        {
            // The stacked text shapes collected here are the ones whose zone containers get their
            // wiremark state flipped inside the suppressed block below.
            var shapesToSelect = new List<IStackedTextShape>();
            // Becomes true when a stacked text is open for editing or has selected lines. In that
            // case the label-level undoable toggle is skipped and only the collected stacked
            // shapes are toggled.
            bool openForEditing = false;
            // A snapshot of the selection taken before it is widened below. This snapshot is what
            // gets reselected at the end, minus wiremark-generated rich text when a zone stops
            // wiremarking.
            var selectedShapes = GetSelectedShapes().ToList();
            var selectedWiremarkShapes = new List<IShape>();

            // GetSelectedShapes is queried again here instead of reusing the snapshot. The loop
            // widens the selection so that entities tied to a selected one are toggled together
            // with it.
            foreach (IShape selectedShape in GetSelectedShapes())
            {
                EntityBase selectedShapeEntity = selectedShape.LabelEntity;

                // Only data-bound entities with a non-empty data scheme id pull in other entities.
                // Guid.Empty adds nothing through this branch.
                if (selectedShapeEntity != null && selectedShapeEntity is IDataBoundEntity dataBoundEntity && dataBoundEntity.DataSchemeId != Guid.Empty)
                {
                    // Rich text that wiremarking already generated is excluded, so generated lines
                    // are not picked up as related entities.
                    IEnumerable<RichTextEntity> relatedRichTextEntities = ActiveRegion
                        .GetDataAllBoundEntites(dataBoundEntity.DataSchemeId)
                        .OfType<RichTextEntity>()
                        .Where(e => !e.IsWiremarkGenerated());

                    foreach (RichTextEntity relatedRichTextShape in relatedRichTextEntities)
                    {
                        // The label number comes from the entity's first content. The entity is
                        // selected only when it is not already selected on that label, so nothing
                        // is selected twice.
                        if (!SelectionManager.IsEntitySelectedOnLabel(
                                relatedRichTextShape,
                                relatedRichTextShape.Contents.FirstOrDefault().LabelNumber,
                                relatedRichTextShape.ParentRegion))
                        {
                            SelectionManager.SelectLabelEntity(
                                entity: relatedRichTextShape,
                                labelNumber: relatedRichTextShape.Contents.FirstOrDefault().LabelNumber,
                                region: relatedRichTextShape.ParentRegion);

                            // The owning label surface is selected too, which feeds the
                            // SelectedLabelSurfaceNumbers count checked below.
                            SelectLabelSurface(relatedRichTextShape.Contents.FirstOrDefault().LabelNumber);
                        }
                    }
                }

                // Copies found by ObjectCopiesHelper are selected the same way, except that any
                // copy whose Contents is empty is skipped because it has no label number to select
                // on.
                IEnumerable<EntityBase> relatedShapes = ObjectCopiesHelper.GetRelatedEntities(selectedShapeEntity);

                foreach (EntityBase relatedShape in relatedShapes)
                {
                    if (relatedShape.Contents.FirstOrDefault() != null &&
                        !SelectionManager.IsEntitySelectedOnLabel(
                            relatedShape,
                            relatedShape.Contents.FirstOrDefault().LabelNumber,
                            relatedShape.ParentRegion))
                    {
                        SelectionManager.SelectLabelEntity(
                            entity: relatedShape,
                            labelNumber: relatedShape.Contents.FirstOrDefault().LabelNumber,
                            region: relatedShape.ParentRegion);
                        
                        SelectLabelSurface(relatedShape.Contents.FirstOrDefault().LabelNumber);
                    }
                }
            }

            // Stacked text is inspected only when exactly one label surface is selected. With zero
            // or several, openForEditing stays false and the whole selection goes through the
            // undoable label-level toggle.
            if (SelectedLabelSurfaceNumbers.Count == 1)
            {
                var regenerationLabel = SelectedLabelSurfaces.First().GetLabelForRegion(this.ActiveRegion);

                // The first stacked text open for editing wins and the search stops, so at most
                // one shape is collected this way.
                foreach (IStackedTextShape stackedTextShape in regenerationLabel.GetShapes().OfType<IStackedTextShape>())
                {
                    if (stackedTextShape.IsOpenForEditing)
                    {
                        shapesToSelect.Add(stackedTextShape);
                        openForEditing = true;
                        break;
                    }
                }

                // Otherwise every stacked text with at least one selected line is collected, which
                // can be more than one shape.
                if (!openForEditing)
                {
                    foreach (IStackedTextShape stackedShape in regenerationLabel.GetShapes().OfType<IStackedTextShape>())
                    {
                        if (stackedShape.SelectedLineNumbers.Count() > 0)
                        {
                            shapesToSelect.Add(stackedShape);
                            openForEditing = true;
                        }
                    }
                }
            }

            // Selection-changed notifications are held back while wiremark state and label shapes
            // change, so handlers do not run against partial state.
            using (this.SelectionChangedController.SuppressSelectionChanged())
            {
                if (!openForEditing)
                {
                    // Label-level path: the returned items record the start or stop of wiremark.
                    // CreateWireMarkUndoHistoryItems wraps them into one undo entry before
                    // UpdateLabelsToUdf writes the labels back.
                    IEnumerable<IHistoryItem> wiremarkStartOrStopHistoryItems = this.SetWiremarkModeForSelectedLabelsWithUndo();
                    CreateWireMarkUndoHistoryItems(wiremarkStartOrStopHistoryItems);
                    UpdateLabelsToUdf();
                }

                foreach (IStackedTextShape shape in shapesToSelect)
                {
                    // Pending edits in the stacked text's child shapes are committed first, so
                    // typed text is in place before the zone's wiremark state changes.
                    foreach (IShape closeEdit in shape.Shapes)
                    {
                        if (closeEdit.IsOpenForEditing)
                        {
                            closeEdit.CommitEditingChanges();
                        }
                    }

                    if (shape.LabelEntity is ZoneContainerEntity zoneContainer)
                    {
                        // IsWiremarked decides the direction: a wiremarked zone is stopped and any
                        // other zone is started.
                        if (zoneContainer.IsWiremarked)
                        {
                            // Wiremark-generated rich text in the snapshot is collected and
                            // removed from it, so the final reselection does not include generated
                            // lines of a zone that is stopping.
                            for (int i = 0; i < selectedShapes.Count; i++)
                            {
                                var richTextShape = selectedShapes[i];
                                var richtTextEntity = richTextShape.LabelEntity as RichTextEntity;
                                if (richtTextEntity != null && richtTextEntity.IsWiremarkGenerated())
                                {
                                    selectedWiremarkShapes.Add(richTextShape);
                                }
                            }

                            selectedShapes.RemoveAll(s => selectedWiremarkShapes.Contains(s));
                            zoneContainer.StopWireMark();

                            // GetLabel takes a region index, so the position of the zone's parent
                            // region in Regions is looked up. Labels that come back null are
                            // skipped by the null-conditional call.
                            var regionIndex = Regions.ToList().IndexOf(zoneContainer.ParentRegion);
                            foreach (var lc in zoneContainer.Contents)
                            {
                                GetLabel(lc.LabelNumber, regionIndex)?.RefreshLabelShapesNoNotify();
                            }

                            // After the stop, every zone container in every region whose last used
                            // line number is below zero is stopped as well. ToList copies each
                            // LabelContents before it is iterated.
                            foreach (var region in Regions)
                            {
                                foreach (var lc in region.LabelContents.ToList())
                                {
                                    foreach (var z in lc.LabelEntities.OfType<ZoneContainerEntity>())
                                    {
                                        if (z.GetLastUsedLineNumber() < 0)
                                        {
                                            z.StopWireMark();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Starting mirrors the stop path: the chosen zone starts first, then
                            // every other zone container whose last used line number is below zero
                            // is started, and the chosen zone's labels are refreshed last.
                            zoneContainer.StartWireMark();

                            foreach (var region in Regions)
                            {
                                foreach (var lc in region.LabelContents.ToList())
                                {
                                    foreach (var z in lc.LabelEntities.OfType<ZoneContainerEntity>())
                                    {
                                        // Equals keeps the chosen zone out of this pass, since it
                                        // was already started above.
                                        if (!zoneContainer.Equals(z) && z.GetLastUsedLineNumber() < 0)
                                        {
                                            z.StartWireMark();
                                        }
                                    }
                                }
                            }

                            var regionIndex = Regions.ToList().IndexOf(zoneContainer.ParentRegion);
                            foreach (var lc in zoneContainer.Contents)
                            {
                                GetLabel(lc.LabelNumber, regionIndex)?.RefreshLabelShapesNoNotify();
                            }
                        }  
                    }
                }
            }

            // Everything is deselected and then the snapshot is reselected, so the widening done
            // at the start does not remain as the user's selection.
            this.DeselectAllShapes();
            this.DeselectAllLabelSurfaces();
            foreach (IShape shape in selectedShapes)
            {
                // Shapes that are already selected are skipped. Each other shape is selected in
                // ActiveRegion on its owner label, and removeBlankLabels is passed on to
                // SelectLabelSurface.
                if (!shape.IsSelected)
                {
                    this.SelectionManager.SelectLabelEntity(shape.LabelEntity, shape.OwnerLabelNumber, this.ActiveRegion);
                    this.SelectLabelSurface(shape.OwnerLabelNumber, removeBlankLabels);
                }
            }
        }

        /// <summary>
        /// Convenience overload that passes removeBlankLabels as true.
        /// </summary>
        public void ToggleWireMarkMode()
        {
            ToggleWireMarkMode(true);
        }

        /// <summary>
        /// Wraps the start or stop items in one SuppressRemoveEmptyContentsHistoryItem per region
        /// and groups them all under a single SuppressSelectionChangedHistoryItem, so one undo step
        /// reverses the whole toggle.
        /// </summary>
        public void CreateWireMarkUndoHistoryItems(IEnumerable<IHistoryItem> wiremarkStartOrStopHistoryItems)
        {
            //SuppressRemoveEmptyContentsHistoryItem for Label Contents is created because when we change wiremark on line 0 when we have 
            //removed empty labels, EmptyLabelContentsRemoved history items for lines 1,2,3... are also not a member of CompositeHistoryItem, so the undo will not work correctly
            var suppressRemoveEmptyContentsHistoryItems = this.Regions
                .Select(region => new SuppressRemoveEmptyContentsHistoryItem(region, wiremarkStartOrStopHistoryItems));

            // Select is deferred, so the per-region items are built only when the sequence is
            // enumerated, not when the statement above runs.
            this.PushUndoItem(new SuppressSelectionChangedHistoryItem(suppressRemoveEmptyContentsHistoryItems));
        }

        /// <summary>
        /// Turns a full page length in inches into a printable length by removing the unprintable
        /// margin twice, then hands the result to SetPrintableLength.
        /// </summary>
        public bool SetPageLength(double length)
        {
            bool setPageLength = false;
            // UnPrintableTop is stored scaled by 10000 and is converted to inches here, and the
            // same margin is taken off for both the top and the bottom. Example: UnPrintableTop
            // 500 gives 0.05, so a length of 2.0 yields a printable height of 1.9.
            double unPrintableTopInInches = System.Convert.ToDouble(PartInfo.UnPrintableTop) / 10000d;
            double printableheight = length - (2 * unPrintableTopInInches);
            // A result under 0.1 is raised to 0.1, so a very short or even negative length still
            // gives a small positive printable height.
            if (printableheight < 0.1)
            {
                printableheight = 0.1;
            }
            this.SetPrintableLength(printableheight);
            return setPageLength;
        }

        /// <summary>
        /// Applies only to continuous parts. For any other part nothing changes and false is
        /// returned.
        /// </summary>
        public bool SetPrintableLength(double length)
        {
            if (!this.PartInfo.IsContinuous)
                return false;

            // The length in inches becomes stored units, and Convert.ToInt32 rounds the result.
            // Example: 2.5 becomes 25000.
            int newheight = System.Convert.ToInt32(length * 10000);
            // A clone is edited and then assigned, so the PartInfo setter receives a new object
            // rather than an edited one.
            LabelPartInfo modifiedPartInfo = this.PartInfo.Clone();
            int oldheight = this.PartInfo.Height;
            modifiedPartInfo.Height = newheight;
            foreach (var zone in modifiedPartInfo.Zones)
            {
                // Only zones exactly as tall as the old part follow the new height. Example: old
                // 40000 and new 30000 turn a 40000 zone into 30000 but leave a 20000 zone alone.
                if (zone.Height == oldheight)
                    zone.Height = newheight;
            }
            this.PartInfo = modifiedPartInfo;

            // Line mode zone containers are resized before the surfaces are recreated, so the new
            // surfaces see the updated sizes.
            if (this.IsLineMode)
            {
                this.UpdateLineModeZonesForLength(length);
            }

            this.RecreateLabelSurfaces();
            // Each region is refreshed from the new part after the surfaces are recreated.
            foreach (var region in this.LabelDesign.Regions)
            {
                this.PartInfo.UpdateRegionFromPartInfo(region);
            }
            return true;
        }

        /// <summary>
        /// updates line mode regions to fit printable zone
        /// </summary>
        private void UpdateLineModeZonesForLength(double lengthInInches, int? labelNumber = null)
        {
            if (!this.IsLineMode)
            {
                return;
            }

            // Orientation decides which axis the length runs along: LeftToRight puts the length in
            // height and the part width in width, and TopToBottom does the reverse. The fallback
            // below assigns Width from height and Height from width.
            double height = PartInfo.OutputOrientation == LabelOutputOrientation.LeftToRight ? lengthInInches : PartInfo.Width.PartDimensionInInches();
            double width = PartInfo.OutputOrientation == LabelOutputOrientation.LeftToRight ? PartInfo.Width.PartDimensionInInches() :  lengthInInches;

            // Zones that have printable bounds from the part take those bounds and position. A
            // zone with no matching ZoneID falls back to the computed size.
            var zoneBounds = PartInfo.GetPrintableZoneBoundsInInchesForLabelContent();

            foreach (var region in LabelDesign.Regions)
            {
                foreach (var zoneContainer in region.LabelEntities.OfType<ZoneContainerEntity>())
                {
                    var infoForZone = zoneBounds.FirstOrDefault(z => z.ZoneID == zoneContainer.ZoneId);
                    if (infoForZone != null)
                    {
                        zoneContainer.ZoneBounds = new Rect(infoForZone.Bounds.TopLeft, infoForZone.Bounds.BottomRight);
                        zoneContainer.Position = infoForZone.Bounds.TopLeft;

                    }
                    else
                    {
                        // Example: LeftToRight with length 3 and part width 1 gives Width 3 and
                        // Height 1.
                        zoneContainer.Width = height;
                        zoneContainer.Height = width;
                    }
                    // Lines are added or removed to fit the new size before the container is fixed
                    // in size and its text is rearranged.
                    zoneContainer.AddRemoveLinesToStackedText();
                    zoneContainer.IsFixedSize = true;
                    zoneContainer.ArrangeTextItems();

                    // Each rich text line is refitted to the container width and aligned to the
                    // container's X position, keeping its own Y.
                    foreach (RichTextEntity entity in zoneContainer.LabelEntities)
                    {
                        entity.SetRichTextWidthForZoneContainer();
                        entity.Position = new Point(zoneContainer.Position.X, entity.Position.Y);
                    }

                    foreach (var content in zoneContainer.Contents)
                    {
                        // Without auto sizing, per-label length overrides, such as those set by
                        // ApplyLabelLengthsForLineMode, are cleared.
                        if (!AutoSizeLabel)
                        {
                            content.OverrideLabelLength = null;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// updates zone container sizes according to the input parameters
        /// doesn't updatelabelsurfaces or regions
        /// </summary>
        /// <param name="labelLengthMap">key is label number and value is label size in inches</param>
        public void ApplyLabelLengthsForLineMode(Dictionary<int, double> labelLengthMap)
        {
            // Only continuous parts in line mode take per-label lengths. Any other part, a null
            // map or an empty map returns without changes.
            if (!this.PartInfo.IsContinuous || !IsLineMode)
            {
                return;
            }

            if (labelLengthMap == null || !labelLengthMap.Any())
            {
                return;
            }

            // Each map entry is applied in every region, and a label number with no content in a
            // region is skipped there.
            foreach (var region in LabelDesign.Regions)
            {
                foreach (var labelNumberAndLength in labelLengthMap)
                {
                    var labelNumber = labelNumberAndLength.Key;
                    var labelSize = labelNumberAndLength.Value;
                    var lc = region.LabelContents.Find(labelNumber);
                    if (lc != null)
                    {
                        // The length is stored scaled by 10000, and the cast truncates. Example:
                        // 1.23456 inches becomes 12345.
                        lc.OverrideLabelLength = (int)(labelSize * 10000);

                        double height, width;
                        // Uses the same axis rule as UpdateLineModeZonesForLength. Example:
                        // LeftToRight, the map {2: 1.5} and a part width of 0.5 give
                        // OverrideLabelLength 15000, zone Width 1.5 and zone Height 0.5.
                        if (PartInfo.OutputOrientation == LabelOutputOrientation.LeftToRight)
                        {
                            height = labelSize;
                            width = PartInfo.Width.PartDimensionInInches();
                        }
                        else
                        {
                            height = PartInfo.Width.PartDimensionInInches();
                            width = labelSize;
                        }
                        // Unlike UpdateLineModeZonesForLength, zone bounds and positions stay
                        // unchanged here; only sizes, lines and text widths are updated.
                        foreach (var z in lc.LabelEntities.OfType<ZoneContainerEntity>())
                        {

                            z.Width = height;
                            z.Height = width;
                            z.AddRemoveLinesToStackedText();
                            z.IsFixedSize = true;
                            z.ArrangeTextItems();
                            foreach (RichTextEntity entity in z.LabelEntities)
                            {
                                entity.SetRichTextWidthForZoneContainer();
                            }
                        }
                    }
                }
            }
        }

        

        /// <summary>
        /// Sets the printable width of a continuous part in inches. A non-positive width or a
        /// non-continuous part leaves everything unchanged and returns false.
        /// </summary>
        public bool SetPrintableWidth(double width)
        {
            bool setPrintableWidth = false;
            if (this.PartInfo.IsContinuous && width > 0)
            {
                this.PartInfo = this.PartInfo.Clone();
                this.PartInfo.Width = System.Convert.ToInt32(width * 10000);
                // The web width is the printable width plus the left unprintable margin on both
                // sides. Example: width 2 gives 20000, and with UnPrintableLeft 625 the WebWidth
                // is 21250.
                this.PartInfo.WebWidth = this.PartInfo.Width + this.PartInfo.UnPrintableLeft * 2;
                this.RecreateLabelSurfaces();
                // Only the first region is refreshed from the part and has its line mode zone
                // widths updated.
                this.PartInfo.UpdateRegionFromPartInfo(this.LabelDesign.Regions[0]);
                this.UpdateLineModeZoneWidth(LabelDesign.Regions[0]);
                setPrintableWidth = true;
            }
            return setPrintableWidth;
        }

        /// <summary>
        /// updated zone container widths for line mode when printable width is changed
        /// </summary>
        private void UpdateLineModeZoneWidth(UDF.Region region)
        {
            // Zone widths follow the part only for continuous TopToBottom line mode; in every
            // other case they are left alone.
            if (!IsLineMode || !PartInfo.IsContinuous || PartInfo.OutputOrientation != LabelOutputOrientation.TopToBottom)
            {
                return;
            }

            foreach (var zoneContainerEntity in region.LabelEntities.OfType<ZoneContainerEntity>())
            {
                // The stored width is converted to inches, for example 20000 becomes 2.0, and
                // every line is then resized to match.
                zoneContainerEntity.Width = PartInfo.Width / 10000d;
                zoneContainerEntity.UpdateAllLinesWidth();
            }
        }

        /// <summary>
        /// Searches for the first entity that can be cut and, if one is found, limits the page
        /// length to MaxCutLength. Otherwise, full-colour parts get their length limit put back to
        /// MaxPrinterLength.
        /// </summary>
        public void EnforceCutLength()
        {
            foreach (Region region in Regions)
            {
                foreach (EntityBase entity in region.LabelEntities)
                {
                    // Members of a group are checked without the label-number condition that
                    // applies to top-level entities below.
                    if (entity is GroupEntity)
                    {
                        foreach (EntityBase enities in (entity as GroupEntity).EntityList)
                        {
                            if (enities.CanCut)
                            {
                                
                                // With auto sizing the page is set to the cut length outright.
                                // Without it, only a page longer than the cut length is shortened.
                                if (AutoSizeLabel)
                                {
                                    SetPageLength(MaxCutLength);
                                }
                                else
                                {
                                    //reduce label size to cut length only if current length
                                    //is more than cutting length
                                    if (PartInfo.Height / 10000d > MaxCutLength)
                                    {
                                        // Example: Height 80000 is 8 inches, so with MaxCutLength
                                        // 6 the page is set to 6, while a 5 inch page stays as it
                                        // is.
                                        SetPageLength(MaxCutLength);
                                    }
                                }
                               
                                // The first cuttable entity ends the search, and MaxLabelLength
                                // records that the cut limit is now in force.
                                MaxLabelLength = MaxCutLength;
                                return;
                            }
                        }
                    }

                    // A top-level entity is considered when it has no content, or when its first
                    // content has a non-negative label number.
                    if (entity.Contents.FirstOrDefault() == null || entity.Contents.FirstOrDefault().LabelNumber >= 0)
                    {
                        if (entity.CanCut)
                        {
                            
                            if (AutoSizeLabel)
                            {
                                SetPageLength(MaxCutLength);
                            }
                            else
                            {
                                //reduce label size to cut length only if current length
                                //is more than cutting length
                                if (PartInfo.Height / 10000d > MaxCutLength)
                                {
                                    SetPageLength(MaxCutLength);
                                }
                            }
                            
                            MaxLabelLength = MaxCutLength;
                            return;
                        }
                    }
                }
            }

            // Reached only when nothing can be cut. When MaxLabelLength already equals
            // MaxPrinterLength, nothing is changed, so the restore happens only when switching
            // back.
            if ((PartInfo != null) && (PartInfo.ColorType == PrintEngine.Common.ColorType.FullColor) && (MaxLabelLength != MaxPrinterLength))
            {
                if (AutoSizeLabel)
                {
                    SetPageLength(MaxPrinterLength);
                }
                else
                {
                    // Without auto sizing, a non-zero height is restored to PreviousSetLength
                    // instead of the printer maximum.
                    if (PartInfo.Height != 0)
                    {
                        SetPageLength(PreviousSetLength);
                    }
                }
                
                MaxLabelLength = MaxPrinterLength;
            }
        }

        /// <summary>
        /// Goes to the shape.
        /// </summary>
        /// <param name="labelNumber">
        /// The label number.
        /// </param>
        /// <param name="entityId">
        /// The entity id.
        /// </param>
        /// <returns>
        /// The shape that is located.
        /// </returns>
        public IShape GoToShape(int labelNumber, Guid entityId)
        {
            // Any existing label surface selection is cleared and the requested label is brought
            // into view before the search starts.
            this.DeselectAllLabelSurfaces();
            this.GoToLabel(labelNumber);
            // Only surfaces that are currently children of the panel are searched. If no surface
            // has that number or no shape holds the id, null is returned.
            foreach (var surface in this.InternalChildren.OfType<LabelSurface>())
            {
                if (surface.LabelSurfaceNumber != labelNumber)
                {
                    continue;
                }

                foreach (var label in surface.Labels)
                {
                    foreach (var shape in label.GetShapes())
                    {
                        // In line mode the entity lives inside a stacked text, so the stacked
                        // text's child shapes are searched instead of the top-level shape.
                        if (IsLineMode)
                        {
                            var stackedText = shape as IStackedTextShape;
                            if (stackedText != null)
                            {
                                foreach (var stackedShape in stackedText.Shapes)
                                {
                                    if (stackedShape.ContainsLabelEntityId(entityId))
                                    {
                                        // The match is scrolled into view using its bounds in
                                        // dots, its label and the shape are selected, and
                                        // ActiveRegion switches to the label's region.
                                        this.MakeVisible(stackedShape as Visual, stackedShape.BoundsInDots);

                                        label.SelectLabel();
                                        label.SelectTheShape(stackedShape);
                                        this.ActiveRegion = label.Region;
                                        return stackedShape;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (shape.ContainsLabelEntityId(entityId))
                            {
                                this.MakeVisible(shape as Visual, shape.BoundsInDots);

                                label.SelectLabel();
                                label.SelectTheShape(shape);
                                this.ActiveRegion = label.Region;
                                return shape;
                            }
                        }
                    }
                }
            }
           
            return null;
        }
        
        /// <summary>
        /// Closes the instance of the EditorSurface.
        /// </summary>
        public void Close()
        {
            // Tears down every label surface: each shape is removed from its label's visuals and
            // disposed, then the label's children and the surface's label list are cleared.
            this.DeselectAllLabelSurfaces();
            for (int i = 0; i < this.InternalChildren.Count; i++)
            {
                var labelSurf = this.InternalChildren[i] as LabelSurface;
                if (labelSurf != null)
                {
                    foreach (var label in labelSurf.Labels)
                    {
                        foreach (ShapeBase shapeBase in label.GetShapes())
                        {
                            label.RemoveVisualFromLabel(shapeBase);
                            shapeBase.Dispose();
                        }

                        label.Children.Clear();
                    }

                    labelSurf.Labels.Clear();
                }
            }
            
            // PartInfo and LabelDesign become null, which makes CanClose return false afterwards,
            // and both the undo and redo histories are emptied.
            this.PartInfo = null;
            this.LabelDesign = null;
            ActiveRegion = null;
            UndoHistory.ClearUndoStack();
            UndoHistory.ClearRedoStack();
        }

        /// <summary>
        /// Determines whether closing editor is allowed.
        /// </summary>
        /// <returns>True when closing is allowed, false if active editor is not opened.</returns>
        public bool CanClose()
		{
            // True while either a part or a design is loaded.
            return this.PartInfo != null || this.LabelDesign != null;
		}

        public void ChangeLabelPart(UDF.Design design, LabelPartInfo partInfo, string backgroundImage)
        {
            // The design is updated for the new part before PartInfo is replaced. ActiveRegion
            // must not be null here, because its page properties are read.
            DeselectAllLabelSurfaces();
            UdfObjectOperations.UpdateDesignFromNewPart(design, partInfo, backgroundImage);
            // For vertically continuous portrait pages the vertical quantity sets the column
            // count; otherwise the horizontal quantity does.
            if (ActiveRegion.PageProperties.PageOrientation == PageOrientation.Portrait_VertContinuous)
            {
                this.DisplayColumnCount = ActiveRegion.PageProperties.VerticalQty;
            }
            else
            {
                this.DisplayColumnCount = ActiveRegion.PageProperties.HorizontalQty;  
            }
            
            this.PartInfo = partInfo;
            this.SelectionProperties.LabelProperties.PartInfo = partInfo;
            // The font size check and the measure reset run before the surfaces are recreated, so
            // they both work against the new part.
            this.CheckIfDefaultFontSizeFits();
            this.ResetMeasureEtalon();
            this.RecreateLabelSurfaces();
        }

        public void SwapLabelPart(LabelPartInfo partInfo, bool scaleObjects, bool scaleLabelLength)
        {
            // The original sizes are captured before PartInfo is replaced, because the scaling
            // below needs them.
            var originalHeight = PartInfo.Height;
            var originalwidth = PartInfo.Width;

            this.PartInfo = partInfo;
            if (PartInfo.IsContinuous)
            {
                // For continuous parts the length is either kept or scaled by the width ratio.
                // Example: height 30000 and width 20000 moving to width 40000 give height 60000.
                if (!scaleLabelLength)
                {
                    PartInfo.Height = originalHeight;
                }
                else
                {
                    PartInfo.Height = System.Convert.ToInt32((double)originalHeight * partInfo.Width / originalwidth);
                }
            }
            
            this.SelectionProperties.LabelProperties.PartInfo = partInfo;
            if (scaleObjects)
            {
                // Objects are scaled through a temporary Label built for label 0 of the active
                // region. The factor is the new width over the old one, for example 40000 / 20000
                // = 2.
                var tempLabel = new Label(this.ActiveRegion, 0, this, null);
                tempLabel.RefreshLabelShapesNoNotify();
                double revisedPrintWidth = PartInfo.Width;
                double originalPrintWidth = originalwidth;
                double scale = revisedPrintWidth / originalPrintWidth;
                tempLabel.ScaleShapes(scale);
            }

            // After any scaling, the surfaces are recreated and every region is refreshed from the
            // new part.
            this.RecreateLabelSurfaces();
            foreach (var region in this.LabelDesign.Regions)
            {
                this.PartInfo.UpdateRegionFromPartInfo(region);
            }
        }
        
        /// <summary>
        /// Recreates all label surfaces.
        /// </summary>
        public void RecreateLabelSurfaces()
        {
            // Clears label surface selection, calls CleanUpItems with an empty list, and
            // invalidates measure so WPF runs the panel's measure pass again.
            DeselectAllLabelSurfaces();
            this.CleanUpItems(new List<int>());
            this.InvalidateMeasure();
        }

        public void RemoveBlankLabels()
        {
            var partNumbers = new List<int>();
            // With no active region, or no label contents, the quantity is 0.
            var printableLabelQty = ActiveRegion == null || ActiveRegion.LabelContents == null ? 0 : ActiveRegion.LabelContents.GetPrintableLabelQty();

            // An extra blank row adds one label. Example: 3 printable labels plus the extra row
            // give label numbers 0 to 3 and a DisplayRowCount of 4.
            if (ShowExtraBlankRow)
            {
                printableLabelQty++;
            }


            // The range is built only for a positive count; with 0 the list stays empty and
            // DisplayRowCount becomes 0.
            if (printableLabelQty > 0)
            {
                partNumbers.AddRange(Enumerable.Range(0, printableLabelQty));
            }
            this.DisplayRowCount = printableLabelQty;
            this.CleanUpItems(partNumbers);

        }

        /// <summary>
        /// Loads a new blank design for the part; a null part throws ArgumentNullException.
        /// </summary>
        public void Display(LabelPartInfo partInfo, string backgroundImage)
        {
            if (partInfo == null)
            {
                throw new ArgumentNullException("partInfo");
            }

            this.ResetMeasureEtalon();
            this.PartInfo = partInfo;
            this.SelectionProperties.LabelProperties.PartInfo = partInfo;
            // A new design is created from the part and the background image, replacing any design
            // shown before.
            this.LabelDesign = UdfObjectCreationHelper.CreateNewDesign(this.PartInfo, backgroundImage);
            this.CheckIfDefaultFontSizeFits();
            if (this.LabelDesign.Regions.Count > 0)
            {
                this.ActiveRegion = this.LabelDesign.Regions.First();
            }


            // Several regions switch the view type to Both, while a single region or none uses
            // None.
            if (this.LabelDesign.Regions.Count > 1)
            {
                this.LabelSurfaceViewType = LabelSurfaceViewType.Both;
            }
            else
            {
                this.LabelSurfaceViewType = LabelSurfaceViewType.None;
            }

            if (ActiveRegion != null)
            {
                // For vertically continuous portrait pages the quantities are swapped: the
                // vertical quantity gives columns and the horizontal quantity gives rows.
                if (ActiveRegion.PageProperties.PageOrientation == PageOrientation.Portrait_VertContinuous)
                {
                    DisplayColumnCount = ActiveRegion.PageProperties.VerticalQty;
                    DisplayRowCount = ActiveRegion.PageProperties.HorizontalQty;
                }
                else
                {
                    DisplayColumnCount = ActiveRegion.PageProperties.HorizontalQty;
                    DisplayRowCount = ActiveRegion.PageProperties.VerticalQty;
                }
            }

            this.DeselectAllLabelSurfaces();
            
            // The surfaces are cleaned up with an empty list, and the view is refreshed only once
            // everything above is set.
            this.CleanUpItems(new List<int>());
            this.RefreshView();
            
        }

        public void Display(LabelPartInfo partInfo)
        {
            // Same as the two-argument overload, using an empty background image.
            Display(partInfo, string.Empty);
        }

        /// <summary>
        /// Shows an existing design with its part; either argument being null throws
        /// ArgumentNullException.
        /// </summary>
        public void Display(UDF.Design design, LabelPartInfo partInfo)
        {
            if (design == null)
            {
                throw new ArgumentNullException("design");
            }

            if (partInfo == null)
            {
                throw new ArgumentNullException("partInfo");
            }
            this.ResetMeasureEtalon();
            // The handler is detached from the previous part before it is replaced and attached to
            // the new one. Only one part raises HandlePartInfoPropertyChanged, and passing the
            // same part again does not attach the handler twice.
            if (this.PartInfo != null)
            {
                this.PartInfo.PropertyChanged -= HandlePartInfoPropertyChanged;
            }

            this.PartInfo = partInfo;
            this.SelectionProperties.LabelProperties.PartInfo = partInfo;
            this.PartInfo.PropertyChanged += HandlePartInfoPropertyChanged;
            this.LabelDesign = design;
            this.CheckIfDefaultFontSizeFits();
            if (this.LabelDesign.Regions.Count > 0)
            {
                this.ActiveRegion = this.LabelDesign.Regions.First();
            }


            if (this.LabelDesign.Regions.Count > 1)
            {
                this.LabelSurfaceViewType = LabelSurfaceViewType.Both;
            }
            else
            {
                this.LabelSurfaceViewType = LabelSurfaceViewType.None;
            }

            // ActiveRegion is read here without a null check, so the design must have at least one
            // region.
            if (ActiveRegion.PageProperties.PageOrientation == PageOrientation.Portrait_VertContinuous)
            {
                this.DisplayColumnCount = ActiveRegion.PageProperties.VerticalQty;
            }
            else
            {
                this.DisplayColumnCount = ActiveRegion.PageProperties.HorizontalQty;  
            }
            
            //Calculated the printable labels count
            //by estimating the count with maximum
            //printable labels across the regions
            int printableLabelCount = 0;
            // Keeps a running maximum of printable labels over the regions, for example 5 and 3
            // give 5. A region that generates empty contents and holds more contents than that
            // running count adds one blank label, capped at MaximumSupportedLabels.
            foreach (var region in LabelDesign.Regions)
            {
                printableLabelCount = Math.Max(printableLabelCount, region.LabelContents.GetPrintableLabelQty());
                if (region.GenerateEmptyLabelContents &&
                    region.LabelContents.Count() > printableLabelCount)
                {
                    //Adding one more row for the blank labels
                    //only, when the blank label needs to be
                    //generated
                    printableLabelCount = Math.Min(printableLabelCount + 1, MaximumSupportedLabels);
                }
            }

            // Rows are the label count divided by the column count, rounded up and never below 1.
            // Example: 5 labels in 2 columns give 3 rows, and 0 labels give 1 row.
            this.DisplayRowCount = Math.Max((int)Math.Ceiling(printableLabelCount / (double)DisplayColumnCount) , 1);
            this.RecreateLabelSurfaces();
            this.RefreshView();

            // Label colours are set from the region back colour once the surfaces exist.
            UpdateLabelColorWithRegionBackColor();
        }

        /// <summary>
        /// Returns the largest printable label quantity among the regions, or 0 when there are no
        /// regions.
        /// </summary>
        public int GetPrintableLabelsCount()
        {
            int maxPrintableLabelQty = 0;
            foreach (var region in Regions)
            {
                int printableLabelCount = region.LabelContents.GetPrintableLabelQty();
                if (printableLabelCount > maxPrintableLabelQty)
                {
                    maxPrintableLabelQty = printableLabelCount;
                }
            }

            return maxPrintableLabelQty;
        }

        /// <summary>
        /// Returns 1 when no surface with that number is currently a child of the panel; otherwise
        /// returns the first matching surface's copy count.
        /// </summary>
        public int GetNumberOfCopies(int labelNumber)
        {
            int copiesCount = 1;
            foreach (var surface in InternalChildren.OfType<LabelSurface>())
            {
                if (surface.LabelSurfaceNumber == labelNumber)
                {
                    copiesCount = surface.GetLabelCopies();
                    break;
                }
            }
            
            return copiesCount;
        }

        /// <summary>
        /// An iterator, so the checks run lazily in the order out-of-bounds, barcode, then fixed
        /// rich text bounds. A later check starts only when the caller enumerates that far.
        /// </summary>
        public IEnumerable<EntityErrorState> CheckForLabelErrors(int labelNumber)
        {
            foreach (EntityErrorState item in CheckForOutOfBoundsObjects(labelNumber))
            {
                yield return item;
            }

            foreach (EntityErrorState item in CheckForBarcodeErrors(labelNumber))
            {
                yield return item;
            }

            foreach (EntityErrorState item in CheckFixedRichTextForBounds(labelNumber, true))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Returns true on the first error from any check, and the later checks are not run once an
        /// error is found.
        /// </summary>
        public bool CheckForSingleLabelError(int labelNumber)
        {
            foreach (EntityErrorState item in CheckForOutOfBoundsObjects(labelNumber))
            {
                return true;
            }

            foreach (EntityErrorState item in CheckForBarcodeErrors(labelNumber))
            {
                return true;
            }

            foreach (EntityErrorState item in CheckFixedRichTextForBounds(labelNumber, true))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the full list eagerly. Only regions whose label quantity is greater than the
        /// label number are checked. Each barcode whose renderer rejects its data adds one
        /// InvalidBarcodeData entry, so the same label can collect entries from several regions.
        /// </summary>
        public IEnumerable<EntityErrorState> CheckForBarcodeErrors(int labelNumber)
        {
            var errors = new List<EntityErrorState>();
            foreach (Region region in Regions)
            {
                var lastUsedLabelNumber = region.LabelContents.GetLabelQty();
                if (labelNumber < lastUsedLabelNumber)
                {
                    var labelContent = region.LabelContents.Find(labelNumber);
                    if (labelContent != null)
                    {
                        foreach (var barcodeEntity in labelContent.LabelEntities.OfType<BarcodeEntity>())
                        {
                            // The renderer is chosen by the barcode's type id, and that renderer
                            // decides whether the data is valid.
                            var renderer = RendererFactory.GetRenderer(barcodeEntity.TypeId);
                            if (renderer.IsDataValid(barcodeEntity) == false)
                            {
                                EntityErrorState error = new EntityErrorState();
                                error.LabelNumber = labelNumber;
                                error.EntityId = barcodeEntity.ID;
                                error.EntityTypeId = barcodeEntity.TypeId;
                                error.ErrorState = ErrorState.InvalidBarcodeData;
                                errors.Add(error);
                            }
                        }
                    }
                }
            }

            return errors;
        }

        
    }

    
}
