/*
 * Keeps a label editor surface in step with its label design data and runs its undo history.
 * Property edits spread from one entity to its related, data-bound or mirror-linked entities. The
 * UpdateLabelsToUdf overloads rebuild label surfaces and shapes from the design, and the Undo,
 * Redo and CloneLabel paths end by calling them. Edits are grouped into change blocks.
 * PushUndoItem caps the undo stack, and AddLabelsToMatchUdf grows the row count until the
 * displayed labels cover the longest region.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PrintEngine.BarcodeLibrary;
using PrintEngine.BuildUDF;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;

namespace PrintEngine.LabelEditor
{
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        #region TextOnArc

        /// <summary>
        ///     This is only called if the entity is already a TextOnPathEntity or if it has just been converted. Only TextOnArc
        ///     has text path points so the other properties will not be updated for all other TextOnPaths.
        /// </summary>
        /// <param name="entityToCheck"></param>
        private void UpdateTextOnArcRelatedEntities(EntityBase entityToCheck)
        {
            // Only entities with this fixed shape type id are handled; any other entity, or null,
            // returns at once.
            var polyPolyLineEntity = entityToCheck as PolyPolyLineEntity;

            if (polyPolyLineEntity == null ||
                polyPolyLineEntity.ShapeTypeId != new Guid("220D10C6-7113-4949-AE8E-EEB6ABA03A37"))
            {
                return;
            }

            // Each value keeps this default when its key is missing: zero points, empty strings,
            // size 0, Left alignment and Outside orientation. Related entities then receive these
            // defaults too.
            var point1 = new Point();
            var point2 = new Point();
            var point3 = new Point();
            var text = "";
            var font = "";
            var fontSize = 0.0;
            var alignment = TextAlignment.Left;
            var orientation = TextOnCurveOrientation.Outside;

            if (polyPolyLineEntity.ContainsPointPropertyKey("TextOnCurvePoint1Key"))
            {
                point1 = polyPolyLineEntity.GetPointProperty("TextOnCurvePoint1Key");
            }

            if (polyPolyLineEntity.ContainsPointPropertyKey("TextOnCurvePoint2Key"))
            {
                point2 = polyPolyLineEntity.GetPointProperty("TextOnCurvePoint2Key");
            }

            if (polyPolyLineEntity.ContainsPointPropertyKey("TextOnCurvePoint3Key"))
            {
                point3 = polyPolyLineEntity.GetPointProperty("TextOnCurvePoint3Key");
            }

            if (polyPolyLineEntity.ContainsStringPropertyKey("TextOnCurveTextKey"))
            {
                text = polyPolyLineEntity.GetStringProperty("TextOnCurveTextKey");
            }

            if (polyPolyLineEntity.ContainsStringPropertyKey("TextOnCurveFontFamilyKey"))
            {
                font = polyPolyLineEntity.GetStringProperty("TextOnCurveFontFamilyKey");
            }

            if (polyPolyLineEntity.ContainsDoublePropertyKey("TextOnCurveFontSizeKey"))
            {
                fontSize = polyPolyLineEntity.GetDoubleProperty("TextOnCurveFontSizeKey");
            }

            if (polyPolyLineEntity.ContainsStringPropertyKey("TextOnCurveTextAlignmentKey"))
            {
                // Enum.Parse throws ArgumentException if the stored string is not a member name of
                // TextAlignment. The same holds for the orientation below.
                alignment = (TextAlignment) Enum.Parse(typeof(TextAlignment), polyPolyLineEntity.GetStringProperty("TextOnCurveTextAlignmentKey"));
            }

            if (polyPolyLineEntity.ContainsStringPropertyKey("TextOnCurveOrientationKey"))
            {
                orientation = (TextOnCurveOrientation) Enum.Parse(typeof(TextOnCurveOrientation), polyPolyLineEntity.GetStringProperty("TextOnCurveOrientationKey"));
            }

            // Only related entities that carry the same shape type id get the values copied and
            // are rebuilt. Other related entity types are left unchanged.
            var entities = ObjectCopiesHelper.GetRelatedEntities(LabelDesign, polyPolyLineEntity);

            foreach (var entity in entities)
            {
                var polyPoly = entity as PolyPolyLineEntity;

                if (polyPoly != null && polyPoly.ShapeTypeId == new Guid("220D10C6-7113-4949-AE8E-EEB6ABA03A37"))
                {
                    // The points are stored in inches exactly as read. Only the arguments passed
                    // to RebuildEntity are converted with InchesToDots.
                    polyPoly.SetProperty("TextOnCurvePoint1Key", point1);
                    polyPoly.SetProperty("TextOnCurvePoint2Key", point2);
                    polyPoly.SetProperty("TextOnCurvePoint3Key", point3);
                    polyPoly.SetProperty("TextOnCurveTextKey", text);
                    polyPoly.SetProperty("TextOnCurveFontFamilyKey", font);
                    polyPoly.SetProperty("TextOnCurveFontSizeKey", fontSize);
                    polyPoly.SetProperty("TextOnCurveTextAlignmentKey", alignment.ToString());
                    polyPoly.SetProperty("TextOnCurveOrientationKey", orientation.ToString());

                    TextOnCurveHelper.RebuildEntity(polyPoly, point1.InchesToDots(), point2.InchesToDots(), point3.InchesToDots(), text, font, fontSize, alignment, orientation);
                }

                // This is set once per related entity, whatever its type, so offscreen labels are
                // marked dirty whenever at least one related entity exists.
                m_offscreenLabelsDirty = true;
            }
        }

    #endregion

    #region IEditorSurface Members

        public void UpdateAllDatboundEntitiesFromShape(IShape currentShape, Point? overrideOffset = null)
        {
            // One change block covers every property update below, so they are recorded together.
            using (DeclareChangeBlock())
            {
                foreach (var dataField in GetEntitiesFromShape(currentShape))
                {
                    var shapeProperties = new PropertiesStorage();
                    shapeProperties.LoadFrom(dataField);
                    // Takes the first four characters of the entity type name as a filter. For
                    // example, a RichTextEntity gives "Rich", so cloned properties whose type name
                    // contains "Rich" (such as RichTextProperties) are applied, along with any
                    // EntityProperties. A type name shorter than four characters would make
                    // Substring throw.
                    var entityTypeName = dataField.GetType().Name.ToString().Substring(0, 4);
                    foreach (var propHolder in shapeProperties.PropertyHolders)
                    {
                        var props = propHolder.CloneNewState();

                        if (props.GetType().ToString().Contains(entityTypeName)  || props is EntityProperties)
                        {
                            UpdateBoundEntityProperties(dataField, null, props, overrideOffset);
                        }
                    }
                }
            }
        }

        public void UpdateAllMirrorLinkedEntitiesFromShape(IShape currentShape)
        {
            using (DeclareChangeBlock())
            {
                // Nothing is done unless the shape's entity has dynamic properties and carries the
                // mirror-link key.
                if (currentShape.LabelEntity is EntityWithDynamicProperties && currentShape.LabelEntity.HasMirrorLinkedEntitiesKey())
                {
                    // ToArray takes a snapshot, so the loop walks a fixed list while each
                    // mirror-linked entity is updated. Unlike the data-bound variant, every
                    // property holder is applied with no type filter.
                    foreach (var mirrorLinkedEntity in GetMirrorLinkedEntitiesFromShape(currentShape).ToArray())
                    {
                        var entityProperties = new PropertiesStorage();
                        entityProperties.LoadFrom(mirrorLinkedEntity);

                        foreach (var propHolder in entityProperties.PropertyHolders)
                        {
                            var props = propHolder.CloneNewState();
                            UpdateMirrorLinkedEntityProperties(mirrorLinkedEntity, null, props);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a map from each entity to a snapshot of its original property state. Entities
        /// whose composite properties come out empty are left out of the map.
        /// </summary>
        public IDictionary<EntityBase, IEntityProperties> GetEntityProperties(IEnumerable<EntityBase> entities)
        {
            var entityProperties = new Dictionary<EntityBase, IEntityProperties>();

            var entityArray = entities.ToArray();
            var nonCrossZoneEntities = new List<EntityBase>(entityArray.Length);
            var crossZoneEntities = new Dictionary<ColumnFormatDescription, List<EntityBase>>(entityArray.Length);

            // Data-bound entities are grouped by their ColumnFormatDescription key unless they are
            // object copies across zones or sit in an across-zones layout manager. Every other
            // entity, including all non-data-bound ones, is handled one by one.
            foreach (var entity in entities)
            {
                var dataBoundEntity = entity as IDataBoundEntity;

                if (dataBoundEntity != null && dataBoundEntity.IsDataBound && !entity.IsEntityObjectCopyAcrossZones() && !IsLayoutManagerAcrossZones(dataBoundEntity))
                {
                    var key = ColumnFormatDescription.FromDataBoundEntity(dataBoundEntity);

                    List<EntityBase> list;
                    if (!crossZoneEntities.TryGetValue(key, out list))
                    {
                        list = new List<EntityBase>();
                        crossZoneEntities[key] = list;
                    }
                    list.Add(entity);
                }
                else
                {
                    nonCrossZoneEntities.Add(entity);
                }
            }

            foreach (var list in crossZoneEntities.Values)
            {
                var propertiesStorageEntity = new PropertiesStorage();
                // Each group reads its properties from its first entity only. Every entity in the
                // group is then mapped to that same CompositeLabelEntityProperties instance.
                propertiesStorageEntity.LoadFrom(list[0]);

                var ep = new CompositeLabelEntityProperties();
                foreach (var propHolder in propertiesStorageEntity.PropertyHolders)
                {
                    ep.Add(propHolder.CloneOriginalState());
                }
                if (!ep.IsEmpty)
                {
                    foreach (var item in list)
                    {
                        entityProperties.Add(item, ep);
                    }
                }
            }

            foreach (var nonCrossZoneEntity in nonCrossZoneEntities)
            {
                var propertiesStorage = new PropertiesStorage();
                propertiesStorage.LoadFrom(nonCrossZoneEntity);

                var ep = new CompositeLabelEntityProperties();
                foreach (var propHolder in propertiesStorage.PropertyHolders)
                {
                    var props = propHolder.CloneOriginalState();

                    // The snapshot drops its RichTextBox reference. For rich text entities the
                    // document is cloned separately through the holder. The cast assumes that
                    // whichever holder yields FontProperties is a FontPropertyHolder. Grouped
                    // entities above skip this clearing.
                    var fontProperties = props as FontProperties;
                    if (fontProperties != null)
                    {
                        fontProperties.RichTextBox = null;

                        var richTextEntity = nonCrossZoneEntity as RichTextEntity;
                        if (richTextEntity != null)
                        {
                            var holder = (FontPropertyHolder) propHolder;
                            ep.RichTextDocument = holder.CloneOriginalRichTextDocument(richTextEntity);
                        }
                    }

                    var richTextProperties = props as RichTextProperties;
                    if (richTextProperties != null)
                    {
                        richTextProperties.RichTextBox = null;
                    }

                    ep.Add(props);
                }
                if (!ep.IsEmpty)
                {
                    entityProperties.Add(nonCrossZoneEntity, ep);
                }
            }

            return entityProperties;
        }

        public void UpdateShapes(IEnumerable<EntityBase> labelEntities)
        {
            foreach (var le in labelEntities)
            {
                // Each shape is re-measured, told its entity changed, and redrawn with its
                // handles. Its handles are then checked against the unprintable area of its own
                // region and label. The cast assumes every shape derives from ShapeBase.
                foreach (var shape in GetShapesForEntity(le))
                {
                    ((UIElement) shape).InvalidateMeasure();
                    shape.OnLabelEntityPropertyChanged();
                    shape.Draw();
                    shape.MoveAndDrawHandles();
                    ((ShapeBase) shape).CheckHandleOnLabel(GetUnprintableRect(shape.Region, shape.OwnerLabelNumber));
                }
            }
        }

        public void UpdateLabelsToUdf()
        {
            // The full int range makes the predicate match every label number.
            UpdateLabelsToUdf(int.MinValue, int.MaxValue);
        }

        public void UpdateLabelsToUdf(int startLabel, int endLabel)
        {
            // Both bounds are inclusive. For example, 3 to 5 updates labels 3, 4 and 5.
            UpdateLabelsToUdf(labelNumber => ((labelNumber >= startLabel) && (labelNumber <= endLabel)));
        }

        public void UpdateLabelsToUdf(Func<int, bool> containsLabelNumber)
        {
            var labels = new List<Label>();

            // Labels are gathered from matching surfaces first, so their shapes can be refreshed
            // after editing is closed.
            foreach (var surface in this.InternalChildren.OfType<LabelSurface>())
            {
                if (!containsLabelNumber(surface.LabelSurfaceNumber))
                {
                    continue;
                }

                foreach (var label in surface.Labels)
                {
                    labels.Add(label);
                }

                surface.UpdateLabelSurfaceToUdf();
            }

            // force shape out of edit mode. must be done before SetAllPrintableVisuals()
            var openShapes = FindOpenShapes();
            foreach (var shape in openShapes)
            {
                var label = shape.Key;
                var labelNum = label.LabelNumber;
                if (!containsLabelNumber(labelNum))
                {
                    continue;
                }

                shape.Value.CloseEditing();
            }

            // The shape refreshes run inside one selection watch scope, and use the no-notify
            // refresh.
            using (SelectionManager.WatchChanges())
            {
                    foreach (var label in labels)
                    {
                        label.RefreshLabelShapesNoNotify();
                    }
            }

            // The printable visuals are set and labels are added only when a design is loaded. The
            // view is refreshed and the event is raised either way.
            if (LabelDesign != null)
            {
                SetAllPrintableVisuals();
                AddLabelsToMatchUdf();
            }

            RefreshView();
            RaiseLabelsUpdatedToUdfEvent();
        }

        #endregion

        #region Labels Add/Remove

        public int AddLabelsToTotal(int numberToAdd)
        {
            // Counts below 1 add nothing and return 0, leaving the row count untouched.
            if (numberToAdd < 1)
            {
                return 0;
            }

            int remainder;
            // Rows are rounded up to whole display rows. For example, 5 labels with 2 columns give
            // remainder 1, so 3 rows. DisplayColumnCount must not be zero, or the division throws.
            Math.DivRem(numberToAdd, DisplayColumnCount, out remainder);

            var rowsToAdd = Math.Max(numberToAdd/DisplayColumnCount, 1);
            if (remainder != 0)
            {
                rowsToAdd = Math.Max((numberToAdd/DisplayColumnCount) + 1, 1);
            }

            DisplayRowCount += rowsToAdd;
            if (DisplayRowCount < 1)
            {
                DisplayRowCount = 1;
            }

            // The row count is clamped to MaxNumberOfRows, and the return value shrinks to the
            // rows actually added. For example, starting at 9 rows with a maximum of 10, adding 3
            // gives 12. That is cut back to 10, and the method returns 1.
            if (DisplayRowCount > MaxNumberOfRows)
            {
                rowsToAdd -= DisplayRowCount - MaxNumberOfRows;      // if it was all accounted for, rowsToAdd will now be negative or zero
                DisplayRowCount = MaxNumberOfRows;
            }

            UpdateScrollInfo();

            return rowsToAdd;
        }

        /// <summary>
        /// The largest LabelContents count over all regions sets the target. For example, regions
        /// holding 4 and 7 labels with 5 displayed give 2 labels to add.
        /// </summary>
        public int AddLabelsToMatchUdf()
        {
            var maxNumLabels = 0;

            foreach (var region in LabelDesign.Regions)
            {
                maxNumLabels = Math.Max(maxNumLabels, region.LabelContents.Count());
            }

            var labelsToAdd = maxNumLabels - TotalNumberOfLabels;

            if (labelsToAdd > 0)
            {
                var rowsAdded = AddLabelsToTotal(labelsToAdd);

                // The Reset notification is raised only when rows were requested. The return value
                // is the clamped number of rows added, which may be zero.
                OnChildItemsChanged(new EditorSurfaceItemsChangedEventArgs(NotifyCollectionChangedAction.Reset));

                return rowsAdded;
            }
            return 0;
        }

        public void SetAllPrintableVisuals()
        {
            // When a template is running, rows are grown before visuals are set, so surfaces exist
            // for every label in the design.
            if (IsRunningTemplate)
            {
                AddLabelsToMatchUdf();
            }

            // The foreach casts each child to LabelSurface, so every internal child must be one.
            // Otherwise InvalidCastException is thrown.
            foreach (LabelSurface child in InternalChildren)
            {
                child.SetPrintableVisual();
            }
        }

        #endregion

        #region Auto-Size

        public bool CanAutoChangePartWidth()
        {
            if (!CanAutoUpdateRepeatLength())
            {
                return false;
            }

            // Width cannot auto-change when output is TopEdgeLeft. This is on top of the
            // repeat-length rules.
            if (PartInfo.OutputOrientation == LabelOutputOrientation.TopEdgeLeft)
            {
                return false;
            }

            return true;
        }

        public bool CanAutoChangePartHeight()
        {
            if (!CanAutoUpdateRepeatLength())
            {
                return false;
            }

            // Height cannot auto-change when output is LeftEdgeUp. This is on top of the
            // repeat-length rules.
            if (PartInfo.OutputOrientation == LabelOutputOrientation.LeftEdgeUp)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Auto-sizing needs the feature enabled and a continuous, non-preprinted part with one
        /// row, one column and at most one zone.
        /// </summary>
        public bool CanAutoUpdateRepeatLength()
        {
            if (!AllowAutoSizeLabels)
            {
                return false;
            }

            // A multi-zone part can't be automatically expanded since it would require expanding the length of all zones to keep them all aligned.
            if (!PartInfo.IsContinuous || PartInfo.IsPrePrinted || PartInfo.RowsPerSheet != 1 || PartInfo.ColumnsPerSheet != 1 || PartInfo.Zones.Count > 1)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region UserDragDrop

        /// <summary>
        ///     Is the DataBoundEntity a source or a data driven Zone.
        /// </summary>
        /// <param name="dataBoundEntity"></param>
        /// <returns></returns>
        public static bool IsLayoutManagerAcrossZones(IDataBoundEntity dataBoundEntity)
        {
            // Returns false when the entity has no parent region or design, when the scheme is not
            // found, or when the scheme has no LayoutManagerId string.
            if (dataBoundEntity.ParentRegion != null && dataBoundEntity.ParentRegion.OwnerDesign != null)
            {
                var scheme = dataBoundEntity.ParentRegion.OwnerDesign.GetDataScheme(dataBoundEntity.DataSchemeId);
                string value;
                if (scheme != null && scheme.DynamicProperties.TryGetStringProperty("LayoutManagerId", out value))
                {
                    // The stored string must equal the constant's ToString result exactly, since
                    // this is a case-sensitive ordinal comparison.
                    if (value == Constants.DragDropAcrossZonesLayoutManagerId.ToString())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        ///     Returns the position of the first crossZone entity in the shape.
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static Point? GetPositionOfFirstCrossZoneShapeEntity(IShape shape)
        {
            Point? position = null;

            if (shape == null)
            {
                return null;
            }

            // The shape's own entity is checked first. Failing that, group children are tried in
            // order, one level deep. Null means no matching entity was found.
            if (IsCrossZoneNonUniqueDataBoundEntity(shape.LabelEntity))
            {
                position = shape.LabelEntity.Position;
            }
            else
            {
                var shapeGroupBase = shape as ShapeGroupBase;
                if (shapeGroupBase != null)
                {
                    foreach (var childShape in shapeGroupBase.Shapes)
                    {
                        if (!IsCrossZoneNonUniqueDataBoundEntity(childShape.LabelEntity))
                        {
                            continue;
                        }

                        position = childShape.LabelEntity.Position;
                        break;
                    }
                }
            }

            return position;
        }

        public static bool IsCrossZoneNonUniqueDataBoundEntity(EntityBase entity)
        {
            if (entity == null)
            {
                return false;
            }

            var dataBoundEntity = entity as IDataBoundEntity;

            // Because && binds tighter than ||, this is true for any entity that is an object copy
            // across zones. It is also true for a non-unique data-bound entity whose scheme uses
            // the across-zones layout manager.
            return dataBoundEntity != null && ((!dataBoundEntity.IsUnique && IsLayoutManagerAcrossZones(dataBoundEntity))) || entity.IsEntityObjectCopyAcrossZones();
        }

        /// <summary>
        /// Returns null when there is no previous position or the shape has no cross-zone entity.
        /// Otherwise it returns new minus previous: for example, (1, 2) to (1.5, 2) gives (0.5, 0).
        /// </summary>
        public static Point? CalculateCrossZoneDataBoundEntityOffset(Point? previousPosition, IShape shape)
        {
            Point? offset = null;
            if (previousPosition != null)
            {
                var newPosition = GetPositionOfFirstCrossZoneShapeEntity(shape);
                if (newPosition != null)
                {
                    var offsetX = newPosition.Value.X - previousPosition.Value.X;
                    var offsetY = newPosition.Value.Y - previousPosition.Value.Y;
                    offset = new Point(offsetX, offsetY);
                }
            }

            return offset;
        }

        #endregion

        #region Undo Methods

        /// <summary>
        ///     Indicates that changes to the label are starting to occur and CommitChange() or RollbackChange() needs to be called
        /// </summary>
        public void BeginChange(object callerId)
        {
            // The callerId identifies the owner of the block, and the same id must be passed to
            // EndChange and HasOpenChangeBlock.
            UndoHistory.BeginChangeBlock(callerId);
        }

        /// <summary>
        ///     Stores the previous state of the label on the undo stack - It also resets for the Redo logic
        ///     BeginChange() or BeginChangeNoRedoClear() needs to be called first
        /// </summary>
        public void EndChange(object callerId)
        {
            UndoHistory.EndChangeBlock(callerId);
        }

        /// <summary>
        /// Passes straight through to UndoHistory.ClearChangeBlock, with no caller id.
        /// </summary>
        public void ClearChanges()
        {
            UndoHistory.ClearChangeBlock();
        }

        /// <summary>
        ///     Determines if a given change block owner is actively waiting for changes to record.
        /// </summary>
        /// <param name="callerId"></param>
        /// <returns></returns>
        public bool HasOpenChangeBlock(object callerId)
        {
            return UndoHistory.HasOpenChangeBlock(callerId);
        }

        /// <summary>
        /// Declares a change block and returns it as a disposable.
        /// </summary>
        /// <returns></returns>
        public IDisposable DeclareChangeBlock()
        {
            // Callers wrap the result in a using statement, as this class does, so its Dispose
            // runs even if the body throws.
            return new ChangeBlock(this);
        }

        /// <summary>
        /// Pushes new item onto undo stack and drops the bottom item if we have exceeded capacity.
        /// </summary>
        /// <param name="historyItem"></param>
        public void PushUndoItem(IHistoryItem historyItem)
        {
            // Items that support it are given this surface before being stored, so they can act on
            // it when undone or redone.
            var surfaceExtendableItem = historyItem as IHistoryItemEx;
            if (surfaceExtendableItem != null)
            {
                surfaceExtendableItem.EditorSurface = this;
            }

            // When the stack is full, only the first MaximumUndoCapacity - 1 items in enumeration
            // order are kept. For a Stack these are the newest. The copy into newStack reverses
            // them, and pushing them back reverses them again, so their order is restored. For
            // example, with A on top of B, C and D and a capacity of 3, A and B stay, C and D are
            // dropped, and the new item then makes three.
            if (UndoHistory.UndoStack.Count >= MaximumUndoCapacity)
            {
                // We need to remove something from the bottom that is not accessible.
                Stack<IHistoryItem> newStack = new Stack<IHistoryItem>(UndoHistory.UndoStack.Take(MaximumUndoCapacity - 1));
                UndoHistory.UndoStack.Clear();
                foreach (var item in newStack)
                {
                    UndoHistory.UndoStack.Push(item);
                }
            }

            UndoHistory.Push(historyItem);
        }

        public void Redo()
        {
            Redo(false);
        }
        public void Redo(bool deselectShapes)
        {
            // Open shapes are closed only when a text editor is open. Undo, by contrast, always
            // closes them.
            if (IsTextEditorOpenForEditing())
            {
                CloseOpenShapes();
            }

            if (deselectShapes)
            {
                DeselectAllShapes();
                DeselectAllLabelSurfaces();
            }

            var historyItems = new List<IHistoryItem>();
            
            // Only one step is redone. Labels named by the affected items are collected without
            // duplicates, and their repeat length is checked with true here and false in Undo.
            if (UndoHistory.Redo( 1, historyItems))
            {
                var affectedLabels = historyItems
                    .OfType<IHistoryAffectedLabels>()
                    .SelectMany(x => x.GetAffectedLabels())
                    .Distinct();
                CheckAutoRepeatLengthForLabels(affectedLabels, true);
                // UpdateLabelsToUdf rebuilds every label from the design after the history change.
                UpdateLabelsToUdf();
                RefreshView();
            }
        }

        public bool CanRedo()
        {
            return UndoHistory.CanRedo();
        }

        public void Undo()
        {
            Undo(false);
        }

        /// <summary>
        /// Calls a different Undo overload on the history, passing only the selection flag, and
        /// skips the label refresh that Undo(bool) performs.
        /// </summary>
        public void RemoveLastHistoryItem(bool isUndoSelection)
        {
            UndoHistory.Undo(isUndoSelection);
        }
        public void Undo(bool deselectShapes)
        {
            CloseOpenShapes();

            if (deselectShapes)
            {
                DeselectAllShapes();
                DeselectAllLabelSurfaces();
            }

            var historyItems = new List<IHistoryItem>();
            // Only one step is undone. The post-processing runs only when the history reports
            // success.
            if (UndoHistory.Undo(1, historyItems, true))
            {
                var affectedLabels = historyItems
                    .OfType<IHistoryAffectedLabels>()
                    .SelectMany(x => x.GetAffectedLabels())
                    .Distinct();
                CheckAutoRepeatLengthForLabels(affectedLabels, false);
                UpdateLabelsToUdf();
                RefreshView();
            }
        }

        public bool CanUndo()
        {
            // This is also true while the initialization change block is open, even if the undo
            // stack is empty.
            return UndoHistory.CanUndo() || UndoHistory.HasOpenChangeBlock(InitializationUndoHistoryBlockKey);
        }

        public void ClearUndoHistory()
        {
            // Both stacks are emptied. Any open change block is left alone.
            UndoHistory.ClearUndoStack();
            UndoHistory.ClearRedoStack();
        }

        public int GetUndoCount()
        {
            // Counts only the pushed items, not open change blocks.
            return UndoHistory.UndoStack.Count;
        }

        #endregion

        #region Clone Label

        public void CloneLabel(int labelNumber, int labelNumberToInsert, bool saveSelection)
        {
            var createdEntities = new List<EntityBase>();

            // All inserts, clones and the row change are recorded inside one change block, each
            // through its own history item.
            using (DeclareChangeBlock())
            {
                // For each region, insert a new blank label
                foreach (var region in Regions)
                {
                    // A blank label is inserted at the target number in every region, even regions
                    // where the source label has no contents.
                    region.InsertLabel(labelNumberToInsert);
                    PushUndoItem(new InsertLabelHistoryItem(this, region, labelNumberToInsert));
                }

                // Move all selections forwards
                SelectionManager.AdjustSelectionListForInsertedLabel(labelNumberToInsert);

                // For each region, grab the label entities in the label to clone, and clone each shape entity there
                foreach (var region in Regions)
                {
                    // Regions with no label at labelNumber get only the blank insert.
                    var label = region.LabelContents.Find(labelNumber);

                    if (label != null)
                    {
                        foreach (var labelEntity in label.LabelEntities.GetNonContainerEntities())
                        {
                            // Only non-container entities are cloned here. The list of entities
                            // created so far is passed along with each call.
                            var createdEntity = UdfObjectOperations.CloneAndAddShapeEntities(labelNumber, labelNumberToInsert, createdEntities, region, labelEntity, IsLineMode);

                            if (saveSelection)
                            {
                                // When selection is kept, a clone is selected only if its source
                                // entity was selected on the source label.
                                var selectedShapeEntity = SelectionManager.IsEntitySelectedOnLabel(labelEntity, labelNumber, region);

                                if (selectedShapeEntity)
                                {
                                    SelectionManager.SelectLabelEntity(createdEntity.LabelEntity, labelNumberToInsert, region);
                                }
                            }

                            createdEntities.Add(createdEntity.LabelEntity);
                            PushUndoItem(new CreateShapeHistoryItem(IsLineMode, new[] { createdEntity }));
                        }

                        foreach (var zoneContainerEntity in label.LabelEntities.OfType<ZoneContainerEntity>()) // Update wiremark info for newly created label
                        {
                            // Wiremarked zone containers are copied by fetching the container for
                            // the new label and copying the wiremark flag and last-original-line
                            // number onto it. The recorded action applies DefaultProperties to an
                            // entity.
                            if (zoneContainerEntity.IsWiremarked)
                            {
                                var newRegionContainer = region.GetZoneContainer(zoneContainerEntity.ZoneId, labelNumberToInsert, true);
                                newRegionContainer.IsWiremarked = true;
                                newRegionContainer.LineNumberOfLastOriginalText = zoneContainerEntity.LineNumberOfLastOriginalText;

                                Action<EntityBase> orientation = (x =>
                                {
                                    DefaultProperties.Apply(x);
                                });
                                PushUndoItem(new AddWiremarkInfoHistoryItem(region, labelNumberToInsert, zoneContainerEntity.ZoneId, orientation));
                            }
                        }
                    }
                }

                // Rows are added if the insert made the design longer than the display. The row
                // change is recorded even when zero rows are added.
                var rowsAdded = AddLabelsToMatchUdf();

                PushUndoItem(new ChangeDisplayRowCountHistoryItem(this, rowsAdded));
            }

            // Runs after the change block is disposed, so the labels are rebuilt from the finished
            // design.
            UpdateLabelsToUdf();

            // Select the new shape entities
            if (saveSelection)
            {
                // After the rebuild, every cloned entity is selected on the new label, including
                // clones whose source was not selected.
                foreach (var shapeEntity in createdEntities)
                {
                    SelectionManager.SelectLabelEntity(shapeEntity, labelNumberToInsert, shapeEntity.ParentRegion);
                }
            }
        }

        #endregion

        #region Copy Label

        public void CopyLabelTo(int labelNumber)
        {
            // Wraps the single label number in an array and passes it to the array overload, with
            // false and true as its remaining arguments.
            var allSelectedLabels = new[] { labelNumber };

            CopyLabelTo(allSelectedLabels, false, true);
        }

        #endregion
    }
}
