/*
 * Checks a label's regions for entities outside their bounds, for invalid generated images and for
 * fixed rich text that does not fit, and resizes or moves rich text, images and polylines to fit
 * their print zones. The three check methods walk every region in Regions, skip any region whose
 * label quantity is not above the requested label number, and collect EntityErrorState records in
 * one list. The auto-size methods do their work inside a DeclareChangeBlock scope and push undo
 * items for text and position changes. AutoSizeRichText and AutoSizeEntity also use
 * CheckFixedRichTextForBounds to help decide the flag they return. The rotation methods set a new
 * angle on the zone containers of selected line-mode text, then on related containers: those on
 * later labels, those reached through data binding, and those reached through object copies or
 * mirrored ends. They finish with UpdateLabelsToUdf.
 */
using Syranex.GS1;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrintEngine.BarcodeLibrary;
using PrintEngine.BuildUDF;
using PrintEngine.Common;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.Renderers;
using PrintEngine.Renderers.AutoFit;
using PrintEngine.Serialization;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Logic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Point = System.Windows.Point;
using System.Windows.Media.TextFormatting;
using System.Security.Cryptography;
using PrintEngine.LabelEditor.ExtensionMethods;
using PrintEngine.UDF.Extensions;
using System.Runtime.InteropServices;

namespace PrintEngine.LabelEditor
{
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        #region Auto Size Methods for Case Overlaps/ Top & Bottom level wire marked entities
        /// <summary>
        /// Determines if entity is outside of bounds or too small for a given label
        /// </summary>
        /// <param name="labelNumber"></param>
        /// <returns></returns>
        public IEnumerable<EntityErrorState> CheckForOutOfBoundsObjects(int labelNumber)
       {
            // Each region adds its findings to this one list, which UdfObjectOperations fills in
            // place; with no regions, or no region holding the label, the result is empty.
            IList<EntityErrorState> ret = new List<EntityErrorState>();

            foreach (var region in Regions)
            {
                var labelCount = region.LabelContents.GetLabelQty();
                // Only label numbers below the region's quantity are checked: with a quantity of
                // 3, numbers up to 2 pass and 3 is skipped for that region.
                if (labelNumber < labelCount)
                {
                    var lc = region.LabelContents.Find(labelNumber);
                    // Only continuous parts pass MaxLabelLength; other parts use the overload
                    // without that argument.
                    if (PartInfo.IsContinuous)
                    {
                        UdfObjectOperations.CheckLabelContentsForBounds(
                            ret,
                            labelNumber,
                            lc,
                            region,
                            PartInfo,
                            IsLineMode,
                            MaxLabelLength);
                    }
                    else
                    {
                        UdfObjectOperations.CheckLabelContentsForBounds(
                            ret,
                            labelNumber,
                            lc,
                            region,
                            PartInfo,
                            IsLineMode);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Determines if images are out of bounds or too small
        /// </summary>
        public IEnumerable<EntityErrorState> CheckForInvalidImageObjects(int labelNumber)
        {
            // Unlike the other checks, this one builds each EntityErrorState here from the
            // entity's own generated-image error text instead of handing the list to
            // UdfObjectOperations.
            IList<EntityErrorState> ret = new List<EntityErrorState>();

            foreach (var region in Regions)
            {
                var labelCount = region.LabelContents.GetLabelQty();
                if (labelNumber < labelCount)
                {
                    var lc = region.LabelContents.Find(labelNumber);

                    // Find's result is checked before its entities are read; a null content adds
                    // nothing for this region.
                    if (lc != null)
                    {
                        foreach (EntityBase entity in lc.LabelEntities)
                        {
                            var errorString = entity.GetDynamicallyGeneratedImageErrorStateEnum();
                            // A non-empty string is taken as the name of an ErrorState member;
                            // Enum.Parse throws ArgumentException when the text names no member,
                            // so the text and the enum must stay in step.
                            if (errorString != string.Empty)
                            {
                                EntityErrorState state = new EntityErrorState();
                                state.LabelNumber = labelNumber;
                                state.EntityId = entity.ID;
                                state.EntityTypeId = entity.TypeId;
                                state.ErrorState = (ErrorState)Enum.Parse(typeof(ErrorState), errorString);
                                ret.Add(state);
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Finds fixed rich text object thats to big to fit in a case model
        /// </summary>
        /// <param name="labelNumber"></param>
        /// <param name="checkEmptyEntities"></param>
        /// <returns></returns>
        public IEnumerable<EntityErrorState> CheckFixedRichTextForBounds(int labelNumber, bool checkEmptyEntities = true)
        {
            // Same region walk as the other checks; checkEmptyEntities is passed straight through
            // to UdfObjectOperations.
            IList<EntityErrorState> ret = new List<EntityErrorState>();

            foreach (var region in Regions)
            {
                var labelCount = region.LabelContents.GetLabelQty();
                if (labelNumber < labelCount)
                {
                    var lc = region.LabelContents.Find(labelNumber);
                    UdfObjectOperations.CheckFixedRichTextForBounds(
                        ret,
                        labelNumber,
                        lc,
                        region,
                        checkEmptyEntities);
                }
            }
            return ret;
        }

        /// <summary>
        /// Auto size for rich text that is part of a stacked text zone
        /// </summary>
        /// <param name="labelNumber"></param>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public bool AutoSizeStackedText(int labelNumber, Guid entityId)
        {
            // Returns false only when no stacked text on this label holds the entity; once one is
            // found, the method returns true whether or not anything changed.
            var stackedText = GetStackedTextContainingEntity(labelNumber, entityId);
            if (stackedText == null)
            {
                return false;
            }

            bool stackedTextChanged = false;
            RichTextEntity autoFitEntity = null;
            ZoneContainerEntity container = stackedText.GetZoneContainer();
            // The foreach casts every child to RichTextEntity, so a container holding any other
            // entity type throws InvalidCastException here.
            foreach (RichTextEntity entity in container.LabelEntities)
            {
                if (entity.ID == entityId)
                {
                    // AutoFit is set first so the width calculation fits the font to the line.
                    entity.AutoFit = true;
                    entity.SetRichTextWidthForZoneContainer(
                        MinLableLength);

                    autoFitEntity = entity;
                    if (!container.IsWiremarked)
                    {
                        // For a container that is not wiremarked, the fixed line count is enforced
                        // again with adjusting and arranging but without adding or removing lines;
                        // a non-empty returned collection marks the stack as changed.
                        stackedTextChanged = container.EnforceFixedLineCount(
                            container.FixedLineCount,
                            adjust: true,
                            addRemoveLines: false,
                            arrange: true).Count > 0;
                    }

                    // When nothing changed, the loop ends without another ArrangeTextItems call;
                    // otherwise the items are arranged once more before leaving.
                    if (!stackedTextChanged)
                    {
                        break;
                    }

                    container.ArrangeTextItems();
                    break;
                }
            }

            // For a wiremarked container, a changed stack has wiremarking stopped and started
            // again; otherwise only the linked entities' text is refreshed from the auto-fitted
            // entity, which stays null if no child matched entityId.
            if (container.IsWiremarked)
            {
                if (stackedTextChanged)
                {
                    container.StopWireMark(false);
                    container.StartWireMark();
                }
                else
                {
                    container.UpdateWiremarkLinkedEntitiesText(autoFitEntity);
                }
            }
            return true;
        }

        /// <summary>
        /// Autosizes the currently selected rich text object, shrinking its size until it fits.
        /// </summary>
        /// <param name="labelNumber"></param>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public bool AutoSizeRichText(int labelNumber, Guid entityId)
        {
            // Convenience overload with UI updates on and no auto-fit cache, returning the flag
            // from the full overload.
            return AutoSizeRichText(
                labelNumber,
                entityId,
                true,
                null);
        }

        /// <summary>
        /// Autosizes the currently selected rich text object, shrinking its size until it fits.
        /// </summary>
        /// <param name="labelNumber"></param>
        /// <param name="entityId"></param>
        /// <param name="cache"></param>
        public void AutoSizeRichText(int labelNumber, Guid entityId, IDictionary<string, IList<AutoFitData>> cache)
        {
            // Passes the caller's auto-fit cache through with UI updates on; the returned flag is
            // discarded.
            AutoSizeRichText(
                labelNumber,
                entityId,
                true,
                cache);
        }


        /// <summary>
        /// Autosizes the currently selected rich text object, shrinking its size until it fits.
        /// </summary>
        /// <param name="labelNumber"></param>
        /// <param name="entityId"></param>
        /// <param name="updateUI"></param>
        /// <returns></returns>
        public bool AutoSizeRichText(int labelNumber, Guid entityId, bool updateUI, IDictionary<string, IList<AutoFitData>> cache)
        {
            // Starts false, so a design with no regions returns false; each region below
            // overwrites it, so the value returned is the one set for the last region in Regions.
            bool autoSizeError = false;

            // The auto-fit, the undo pushes and the shape updates for all regions run inside one
            // DeclareChangeBlock scope, which is disposed before SelectionProperties is reloaded.
            using (DeclareChangeBlock())
            {
                foreach (var region in Regions)
                {
                    var lc = region.LabelContents.Find(labelNumber);
                    if (lc != null)
                    {
                        var entity = lc.LabelEntities.FindLabelEntity(entityId) as RichTextEntity;
                        if (entity != null)
                        {
                            // Zone items come from PartInfo's zones, or are one item built from
                            // PartInfo when the part has none; see GetZoneItems.
                            var zoneItems = GetZoneItems(region, labelNumber);

                            // Text and position are captured before the fit so that the undo items
                            // below record the values from before the fit.
                            var oldText = entity.Value.Clone();

                            var oldPosition = entity.Position;

                            // The cache may be null, as the shorter overloads pass it; it is
                            // handed on unchanged.
                            var result = UdfObjectOperations.AutoSizeRichTextEntity(region, entity, labelNumber, zoneItems, cache);

                            // Undo items are pushed only for a font size change: first the text
                            // change, then a move item if the fit also shifted the entity. A fit
                            // that moves the entity without changing its font size pushes nothing.
                            if (result.IsFontSizeChanged())
                            {
                                PushUndoItem(new CommandHistory.ShapeTextChangedHistoryItem(entity, oldText, entity.Value.Clone(), labelNumber));

                                if (entity.Position != oldPosition)
                                    this.PushUndoItem(new CommandHistory.MoveSelectionHistoryItem(new CommandHistory.MovedEntity(entity, oldPosition, entity.Position), this));
                            }

                            // Shapes are redrawn whenever the fit reports any result other than
                            // None, not only when the font size changed.
                            if (updateUI && result != AutoFitResult.None)
                                this.UpdateShapes(new List<EntityBase> { entity });

                            var flagSet = result.IsMinimumFontSizeReachedFlagSet();
                            var fontSizeChanged = result.IsFontSizeChanged();
                            // The flag is true when the font size changed and the
                            // minimum-font-size flag is not set; a result with a font size change
                            // and the minimum flag both set gives false.
                            autoSizeError = !flagSet && fontSizeChanged;

                            // When the fit did nothing or hit the line or stacked-text limits, the
                            // fixed rich text bounds check is run. If it reports no error for this
                            // entity, the flag is set to true; otherwise the flag keeps its value.
                            if ((result == AutoFitResult.None || result.HasFlag(AutoFitResult.MaxLinesExceeded) || result.HasFlag(AutoFitResult.StackedTextExceeded)))
                            {
                                var list = CheckFixedRichTextForBounds(labelNumber);
                                if (list != null)
                                {
                                    if (list.FirstOrDefault((error) => entityId == error.EntityId) == null)
                                    {
                                        autoSizeError = true;
                                    }
                                }
                            }
                        }
                        else // entity is null here
                        {
                            // A region whose label content lacks the entity, or holds it as
                            // something other than RichTextEntity, sets the flag to true.
                            autoSizeError = true;
                        }
                    }
                    else // lc is null
                    {
                        // A region with no content for this label also sets the flag to true.
                        autoSizeError = true;
                    }
                }
            }

            if (updateUI)
            {
                // The reload runs after the change block has been disposed, and only when UI
                // updates were asked for.
                SelectionProperties.Reload();
            }
            return autoSizeError;
        }

        /// <summary>
        /// Autosizes the currently selected rich text object, shrinking its size until it fits.
        /// </summary>
        /// <param name="labelNumber"></param>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public bool AutoSizeFixedRichText(int labelNumber, Guid entityId)
        {
            // Same defaults as the two-argument AutoSizeRichText: UI updates on, no cache.
            return AutoSizeFixedRichText(
                labelNumber,
                entityId,
                true,
                null);
        }

        /// <summary>
        /// Autosizes the currently selected rich text object, shrinking its size until it fits.
        /// </summary>
        /// <param name="labelNumber"></param>
        /// <param name="entityId"></param>
        /// <param name="updateUI"></param>
        /// <returns></returns>
        public bool AutoSizeFixedRichText(int labelNumber, Guid entityId, bool updateUI, IDictionary<string, IList<AutoFitData>> cache)
        {
            // Unlike AutoSizeRichText, a missing content or entity leaves this flag unchanged, so
            // it stays false unless some region finds and fits the entity; the value from the last
            // such region is returned.
            bool autoSizeError = false;

            using (DeclareChangeBlock())
            {
                foreach (var region in Regions)
                {
                    var lc = region.LabelContents.Find(labelNumber);
                    if (lc != null)
                    {
                        var entity = lc.LabelEntities.FindLabelEntity(entityId) as RichTextEntity;
                        if (entity != null)
                        {
                            var oldText = entity.Value.Clone();

                            var oldPosition = entity.Position;

                            // Fixed rich text is fitted without zone items, from the region,
                            // entity, label number and cache alone.
                            var result = UdfObjectOperations.AutoSizeFixedRichTextEntity(region, entity, labelNumber, cache);

                            if (result.IsFontSizeChanged())
                            {
                                PushUndoItem(new CommandHistory.ShapeTextChangedHistoryItem(entity, oldText, entity.Value.Clone(), labelNumber));

                                if (entity.Position != oldPosition)
                                    this.PushUndoItem(new CommandHistory.MoveSelectionHistoryItem(new CommandHistory.MovedEntity(entity, oldPosition, entity.Position), this));
                            }

                            // In line mode, a fit with any result other than None restarts
                            // wiremark mode for the zone holding the entity; an entity with no
                            // zone id skips this step.
                            if (result != AutoFitResult.None && IsLineMode)
                            {
                                var zoneId = region.LabelContents.FindZoneIdByLabelEntity(entity);
                                if (zoneId.HasValue)
                                {
                                    var stackedTextHelper = new StackedTextHelper();
                                    stackedTextHelper.Region = region;
                                    stackedTextHelper.ZoneId = zoneId.Value;
                                    stackedTextHelper.LabelNumber = labelNumber;
                                    if (stackedTextHelper.IsWiremarkMode)
                                    {
                                        stackedTextHelper.StopWiremarkMode();
                                        // Wiremark mode is stopped before it is started again, and
                                        // the restart receives a callback that hands its argument
                                        // to DefaultProperties.Apply.
                                        stackedTextHelper.StartWiremarkMode(x => DefaultProperties.Apply(x));
                                    }
                                }
                            }

                            if (updateUI && result != AutoFitResult.None)
                                this.UpdateShapes(new List<EntityBase> { entity });

                            var flagSet = result.IsMinimumFontSizeReachedFlagSet();
                            var fontSizeChanged = result.IsFontSizeChanged();
                            // Same rule as in AutoSizeRichText: true when the font size changed
                            // without the minimum-font-size flag, but no bounds check follows
                            // here.
                            autoSizeError = !flagSet && fontSizeChanged;
                        }
                    }
                }
            }

            if (updateUI)
            {
                SelectionProperties.Reload();
            }
            return autoSizeError;
        }

        /// <summary>
        /// Keeps the given entity inside its print zone.
        /// </summary>
        /// <param name="labelNumber"></param>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public bool AutoSizeEntity(int labelNumber, Guid entityId)
        {
            // Starts false. Only image and ISupportPolyline entities can be adjusted, and the
            // bounds check below can also set it to true.
            bool autoSizeError = false;

            var ls = LabelDesign;
            // Entities marked by the keep-inside step in any region are collected here and redrawn
            // in one UpdateShapes call at the end of the change block.
            List<EntityBase> updateList = new List<EntityBase>();

            using (DeclareChangeBlock())
            {
                foreach (var region in Regions)
                {
                    var lc = region.LabelContents.Find(labelNumber);
                    if (lc != null)
                    {
                        var entity = lc.LabelEntities.FindLabelEntity(entityId);

                        if (entity != null)
                        {
                            var zoneItems = GetZoneItems(region, labelNumber);

                            // When no size comes back, nothing more is done for this region and
                            // the flag is not touched.
                            var result = UdfObjectOperations.GetSizePrintZoneForEntity(region, entity, labelNumber, zoneItems);
                            if (result != null)
                            {
                                // Images and ISupportPolyline entities are kept inside the
                                // returned size, and a true result queues the entity for
                                // redrawing; any other entity type leaves the flag at its earlier
                                // value.
                                if (entity is ImageEntity)
                                {
                                    autoSizeError = KeepInsideImage(entity, result.Value);
                                }
                                else if (entity is ISupportPolyline supportPolyline)
                                {
                                    autoSizeError = KeepInsideSupportPolyline(entity, result.Value, supportPolyline.LineThickness);
                                }

                                if (autoSizeError)
                                {
                                    updateList.Add(entity);
                                }

                                // When nothing was adjusted, the flag becomes true if the fixed
                                // rich text bounds check reports no error for this entity, as in
                                // AutoSizeRichText.
                                if (!autoSizeError)
                                {
                                    var list = CheckFixedRichTextForBounds(labelNumber);
                                    if (list != null)
                                    {
                                        if (list.FirstOrDefault((error) => entityId == error.EntityId) == null)
                                        {
                                            autoSizeError = true;
                                        }
                                    }
                                }
                            }
                        }
                        else // entity is null here
                        {
                            // A region whose label content lacks the entity sets the flag to true.
                            autoSizeError = true;
                        }
                    }
                    else // lc is null
                    {
                        // A region with no content for this label also sets the flag to true.
                        autoSizeError = true;
                    }
                }

                // Called once, inside the change block, and with an empty list when nothing was
                // adjusted.
                UpdateShapes(updateList);
            }
            return autoSizeError;
        }

        /// <summary>
        /// Apply rotation to selection for this line-mode
        /// </summary>
        /// <param name="rotation"></param>
        public void ApplyRotationToLineModeText(double rotation)
        {
            // The rotation runs in three passes inside one change block. The first covers the
            // containers of selected stacked text on the selected label surfaces, the second the
            // matching containers on later labels of the active region, and the third the
            // containers of entities data-bound to the selected text.
            using (this.DeclareChangeBlock())
            {
                // Holds the last container whose stacked text had a selected shape; the later
                // passes use its ZoneId and wiremark state and are skipped while it is null.
                ZoneContainerEntity container = null;

                foreach (var ls in SelectedLabelSurfaces)
                {
                    foreach (var lbl in ls.Labels)
                    {
                        var stackedTextShapes = lbl.GetShapes().Where(x => x is StackedTextShape);
                        foreach (StackedTextShape shape in stackedTextShapes)
                        {
                            // A stacked text counts as selected when any one of its child shapes
                            // is selected.
                            if (shape.Shapes.Any(x => x.IsSelected))
                            {
                                container = shape.LabelEntity as ZoneContainerEntity;
                                // A child entity may appear in several label contents; the loop
                                // gathers, without duplicates, the zone container in each content
                                // that holds the child. FirstOrDefault yields null when no
                                // container holds it, and that null can be added once.
                                var parentContainers = new List<ZoneContainerEntity>();
                                foreach (var entity in container.LabelEntities)
                                {
                                    foreach (LabelContent content in entity.Contents)
                                    {
                                        var parent = content.LabelEntities.FirstOrDefault((ent) => ent is ZoneContainerEntity && ((ZoneContainerEntity)ent).LabelEntities.Contains(entity)) as ZoneContainerEntity;
                                        if (!parentContainers.Contains(parent))
                                        {
                                            parentContainers.Add(parent);
                                        }
                                    }
                                }

                                foreach (ZoneContainerEntity parentContainer in parentContainers)
                                {
                                    // The undo item takes the shape's Rotation as the old value.
                                    // Rotation is set before the line, rotation and arrangement
                                    // calls, so they see the new angle; this pass does not stop
                                    // wiremarking.
                                    this.PushUndoItem(new CommandHistory.RotatedGroupHistoryItem(parentContainer, shape.Rotation, rotation));
                                    parentContainer.Rotation = rotation;
                                    parentContainer.AddRemoveLinesToStackedText(true);
                                    parentContainer.AdjustEntitiesBasedOnRotation();
                                    parentContainer.ArrangeTextItems();
                                }
                            }
                        }
                    }
                }

                if (container != null)
                {
                    var containerList = new List<ZoneContainerEntity>();

                    // Later labels start after the last printable label, or after the selected
                    // label surface when that is further on. For example, LastPrintableLabelNbr 3
                    // gives 4; with surface 5 selected the start moves to 6, and labels 6 to Count
                    // - 1 are searched.
                    var startingLabel = ActiveRegion.LabelContents.LastPrintableLabelNbr + 1;

                    var clickedLabel = 0;
                    // With no selected surface, clickedLabel stays 0, so the start is never below
                    // 1.
                    var activeLabel = Children.OfType<LabelSurface>().FirstOrDefault(l => l.IsSelected);

                    if (activeLabel != null)
                        clickedLabel = activeLabel.LabelSurfaceNumber;

                    if (startingLabel <= clickedLabel)
                        startingLabel = clickedLabel + 1;

                    for (var i = startingLabel; i < this.ActiveRegion.LabelContents.Count; i++)
                    {
                        var content = this.ActiveRegion.LabelContents[i];
                        // On each later label the container with the same ZoneId is taken; labels
                        // without one are skipped.
                        var subsequentContainer = content.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.ZoneId == container.ZoneId);
                        if (subsequentContainer != null)
                        {
                            containerList.Add(subsequentContainer);
                        }
                    }

                    // otherwise wiremarking won't be rotated
                    var boundEntities = (from x in SelectionManager.GetSelectedEntities(ActiveRegion) where x is RichTextEntity select (RichTextEntity)x).ToList();
                    // The data-bound lookup indexes boundEntities[0]; when the container is
                    // wiremarked but nothing is selected this list is empty and the lookup is skipped.
                    if (boundEntities.Count == 1 || container.IsWiremarked)
                    {
                        // Only the first selected rich text entity's data scheme is followed. The
                        // parents of the entities bound to it are added when they are set, and a
                        // parent that is not a ZoneContainerEntity becomes null and is skipped
                        // below.
                        if (boundEntities.Count > 0 && boundEntities[0].DataSchemeId != Guid.Empty)
                        {
                            foreach (var entity in ActiveRegion.GetDataAllBoundEntites(boundEntities[0].DataSchemeId))
                            {
                                if (entity.Parent != null)
                                {
                                    containerList.Add(entity.Parent as ZoneContainerEntity);
                                }
                            }
                        }
                    }

                    // Each collected container gets its own undo item recording its current
                    // Rotation; a wiremarked one is stopped before the layout changes and started
                    // again after them.
                    foreach (var parentContainer in containerList)
                    {
                        if (parentContainer != null)
                        {
                            var stopped = false;

                            this.PushUndoItem(new CommandHistory.RotatedGroupHistoryItem(parentContainer, parentContainer.Rotation, rotation));
                            if (parentContainer.IsWiremarked)
                            {
                                stopped = true;
                                parentContainer.StopWireMark();
                            }

                            parentContainer.Rotation = rotation;
                            // Here AddRemoveLinesToStackedText is called with no argument, unlike
                            // the true passed in the first pass.
                            parentContainer.AddRemoveLinesToStackedText();
                            parentContainer.AdjustEntitiesBasedOnRotation();
                            parentContainer.ArrangeTextItems();

                            if (stopped)
                            {
                                parentContainer.StartWireMark();
                            }
                        }
                    }
                }

                // Runs inside the change block even when no stacked text was selected.
                UpdateLabelsToUdf();
            }
        }

        /// <summary>
        /// Apply rotation changes to entities when in line mode
        /// </summary>
        /// <param name="rotation"></param>
        public void ApplyLineModeRotationToSelectedAndRelated(double rotation)
        {
            using (this.DeclareChangeBlock())
            {
                // Only selected rich text entities in the active region drive this rotation; their
                // parents are cast directly to ZoneContainerEntity, so a parent of any other type
                // throws InvalidCastException.
                var boundEntities = (from x in SelectionManager.GetSelectedEntities(ActiveRegion) where x is RichTextEntity select (RichTextEntity)x).ToList();

                // Distinct keeps one entry per container even when several selected lines share
                // it, so each container gets one undo item here.
                var parentContainers = boundEntities.Select(e => (ZoneContainerEntity)e.Parent).Distinct().ToList();
                foreach (var container in parentContainers)
                {
                    this.PushUndoItem(new CommandHistory.RotatedGroupHistoryItem(container, container.Rotation, rotation));

                    var stopped = false;
                    if (container.IsWiremarked)
                    {
                        stopped = true;
                        container.StopWireMark();
                    }

                    container.Rotation = rotation;
                    // Following the named arguments used in AutoSizeStackedText, the fixed line
                    // count is enforced with adjusting, adding or removing lines, and arranging
                    // all switched on.
                    container.EnforceFixedLineCount(container.FixedLineCount, true, true, true);
                    container.AdjustEntitiesBasedOnRotation();
                    container.ArrangeTextItems();

                    if (stopped)
                    {
                        container.StartWireMark();
                    }
                }

                // Related containers are gathered only when some selected entity had a parent
                // container; any parent already in parentContainers or otherContainers is skipped,
                // so no container is rotated twice by these passes.
                if (parentContainers.Count > 0)
                {
                    var otherContainers = new List<ZoneContainerEntity>();
                    // Only data-bound selected entities contribute schemes, each scheme once;
                    // every entity bound to a scheme in the active region brings in its parent.
                    foreach (var dataSchemeID in boundEntities.Where(t => t.IsDataBound).Select(t => t.DataSchemeId).Distinct())
                    {
                        foreach (var entity in ActiveRegion.GetDataAllBoundEntites(dataSchemeID))
                        {
                            if (entity.Parent != null && !otherContainers.Contains(entity.Parent) && !parentContainers.Contains(entity.Parent))
                            {
                                otherContainers.Add(entity.Parent as ZoneContainerEntity);
                            }
                        }
                    }

                    // Selected entities that are object copies bring in the parents of their
                    // related entities across the label design.
                    foreach (var entity in boundEntities.Where(t => t.IsEntityObjectCopied()))
                    {
                        foreach (var relatedEntity in ObjectCopiesHelper.GetRelatedEntities(this.LabelDesign, entity))
                        {
                            if (relatedEntity.Parent != null && !otherContainers.Contains(relatedEntity.Parent) && !parentContainers.Contains(relatedEntity.Parent))
                            {
                                otherContainers.Add(relatedEntity.Parent as ZoneContainerEntity);
                            }
                        }
                    }

                    if (this.IsDuplicateEnds)
                    {
                        // The copy lets this loop add to otherContainers while walking it; walking
                        // the live list would throw InvalidOperationException. Containers added
                        // during this loop are not themselves scanned for mirror links.
                        foreach (var container in new List<ZoneContainerEntity>(otherContainers))
                        {
                            // Mirror links are looked up from each container's first child only,
                            // and only when that child is rich text.
                            var containerEntity = container.LabelEntities.FirstOrDefault() as RichTextEntity;
                            if (containerEntity != null)
                            {
                                foreach (var entity in ActiveRegion.GetAllMirrorLinkedEntities(containerEntity))
                                {
                                    if (entity.Parent != null && !otherContainers.Contains(entity.Parent) && !parentContainers.Contains(entity.Parent))
                                    {
                                        otherContainers.Add(entity.Parent as ZoneContainerEntity);
                                    }
                                }
                            }
                        }

                        // The selected entities' own mirror-linked entities bring in their parents
                        // as well.
                        foreach (var entity in boundEntities)
                        {
                            foreach (var relatedEntity in ActiveRegion.GetAllMirrorLinkedEntities(entity))
                            {
                                if (relatedEntity.Parent != null && !otherContainers.Contains(relatedEntity.Parent) && !parentContainers.Contains(relatedEntity.Parent))
                                {
                                    otherContainers.Add(relatedEntity.Parent as ZoneContainerEntity);
                                }
                            }
                        }
                    }

                    foreach (var container in otherContainers)
                    {
                        // Null entries come from parents that are not ZoneContainerEntity and are
                        // skipped.
                        if (container != null)
                        {
                            var stopped = false;

                            this.PushUndoItem(new CommandHistory.RotatedGroupHistoryItem(container, container.Rotation, rotation));
                            if (container.IsWiremarked)
                            {
                                stopped = true;
                                container.StopWireMark();
                            }

                            container.Rotation = rotation;
                            container.EnforceFixedLineCount(container.FixedLineCount, true, true, true);
                            container.AdjustEntitiesBasedOnRotation();
                            container.ArrangeTextItems();

                            if (stopped)
                            {
                                container.StartWireMark();
                            }
                        }
                    }
                }
                // Called inside the change block whether or not any container was rotated.
                UpdateLabelsToUdf();
            }

        }
        #endregion

        /// <summary>
        /// The callers in this file reach this only after finding label content for labelNumber; lc
        /// is dereferenced when PartInfo has no zones.
        /// </summary>
        private List<ZoneItem> GetZoneItems(Region region, int labelNumber)
        {
            var zoneItems = new List<ZoneItem>();

            // One ZoneItem is built for each zone of the part.
            foreach (var zone in PartInfo.Zones)
            {
                zoneItems.Add(new ZoneItem(zone, PartInfo));
            }

            var lc = region.LabelContents.Find(labelNumber);
                
            // A part without zones gets one item from a clone of PartInfo, with Height replaced by
            // the label's override length when one is set. For example, Height 100 with an
            // override of 250 gives 250, and with no override it stays 100. The height is set on
            // the clone, not on PartInfo.
            if (zoneItems.Count == 0)
            {
                var partInfo = PartInfo.Clone();
                partInfo.Height = !lc.OverrideLabelLength.HasValue ? partInfo.Height : lc.OverrideLabelLength.Value;
                zoneItems.Add(new ZoneItem(partInfo));
            }

            return zoneItems;
        }

        /// <summary>
        /// Determines if entity is within the bounds of its print zone
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="resultSize"></param>
        /// <returns></returns>
        private bool KeepInsideImage(EntityBase entity, Size resultSize)
        {
            // The keep-inside result is what is returned; the shrink step below does not change
            // it.
            var imageAdjusted = KeepInside(entity, resultSize.Width, resultSize.Height);

            // Images sized to shrink have their bounds refitted to the image after the keep-inside
            // step.
            if (entity is ImageEntity image && image.SizeType == SizingType.Shrink)
                image.SetBoundsToFitImage();

            return imageAdjusted;
        }

        /// <summary>
        /// Determines if entity is within the bounds of its print zone
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="resultSize"></param>
        /// <returns></returns>
        private bool KeepInsideSupportPolyline(EntityBase entity, Size resultSize, double lineThickness)
        {
            // A PolyPolyLineEntity is never adjusted and reports false.
            if (entity is PolyPolyLineEntity)
                return false;

            // 2 * Rotation * PI / 360 is Rotation in radians, so the margin is thickness * sqrt(1
            // + sin(Rotation)). With thickness 2 the margin is 2 at 0 degrees, about 2.83 at 90
            // and 0 at 270.
            double ana = lineThickness * Math.Sqrt(1 + Math.Sin((2 * entity.Rotation * Math.PI) / 360));

            // The size passed shrinks by the full margin in each direction, and half the margin
            // goes to each of the last two arguments; thickness 2 at 0 degrees in a 50 by 20 zone
            // gives 48 by 18 with 1 and 1.
            return KeepInside(entity, resultSize.Width - ana, resultSize.Height - ana, ana * .5, ana * .5);
        }
    }
}
