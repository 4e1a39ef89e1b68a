/*
 * Lets the user resize or move the selected shape or selection on a label by dragging one of its
 * handles. On mouse down, a preview shape is cloned from the current draw object, the real object
 * is hidden, and the rich texts are captured. Each mouse move constrains and snaps the pointer,
 * then lets the active handle reshape the preview. Mouse up applies the preview's size and
 * position to the real object, spreads fit-to-frame and data-bound changes, and raises a resized
 * event built from before and after snapshots. It then removes the preview and switches back to
 * the pointer tool. The snapshot helpers all walk the same entity set, so their dictionaries share
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.BuildUDF;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// State shared across the three mouse events lives in Handle, PreviousPoint, originalTexts and
    /// the inherited ShapePreview. Handle is assigned from outside this class and must be non-null
    /// before OnMouseMove runs with the left button pressed and a preview present, because it is
    /// dereferenced there without a check.
    /// </summary>
    public class ResizeTool : ToolBaseWithShapePreview, IResizeTool
    {
        // The identifier of this tool
        public static readonly Guid ToolGuid = new Guid("41C44F4C-5758-49A6-8926-9CE113DB7E1F");
        /// <summary>
        /// Rich-text snapshots taken at mouse down, keyed by every selected entity and its related
        /// copies, with null for entities that are not rich text. OnMouseUp passes them as the
        /// "before" texts of the resized event, so they must be captured before any edit reaches
        /// the entities.
        /// </summary>
        private Dictionary<EntityBase, RichTextDocument> originalTexts;

        /// <value>The current handle that is being moved by the mouse</value>
        public HandleBase Handle { get; set; }

        /// <value>The point that the mouse was last at</value>
        protected Point PreviousPoint { get; set; }


        #region Overridden Properties

        /// <summary>
        /// Always false while this tool is active.
        /// </summary>
        public override Boolean AllowCurrentLabelToChange
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region CTOR
        /// <summary>
        /// Initializes a new instance of the ResizeTool class.
        /// </summary>
        public ResizeTool()
        {
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// This method is called when the user presses the mouse button inside of the area of this tool.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            // The mouse position is taken relative to the current label, the same frame that
            // OnMouseMove uses, so the deltas between the two stay consistent.
            base.OnMouseDown(e);

            // Calculate the position where the mouse is clicked.
            Point point = e.GetPosition(ToolBase.CurrentLabel);

            // The factory picks the preview type from the draw object's configuration type. If it
            // returns null, no preview is set up: OnMouseMove then only records points, and
            // OnMouseUp returns right after its base call.
            ShapePreview = ShapePreviewFactory.GetShape(CurrentDrawObject.ConfigTypeId);

            // Captured here, before any move event can change wrapping or text, so the "before"
            // texts in the resized event reflect the state at the start of the drag. This happens
            // even when no preview is created.
            this.originalTexts = GetRichTexts();

            // When a shape is found
            if (ShapePreview != null)
            {
                // Copy all the properties of the currentDrawObject into the cloned shape.
                ShapePreview.CloneLabelEntity(CurrentDrawObject);

                // Apply the same rotation to the ShapePreview.
                ShapePreview.Rotation = CurrentDrawObject.Rotation;

                // Reset the anchor points of the preview shape.
                ShapePreview.resizedAnchorTop = -1000;
                // All four resize anchors of the preview are set to the same value before
                // SetInitialState seeds its geometry.
                ShapePreview.resizedAnchorLeft = -1000;

                ShapePreview.resizedAnchorRight = -1000;
                ShapePreview.resizedAnchorBottom = -1000;

                // Seeds the preview with the draw object's current top-left, width and height in
                // dots, so the handle's first reshaping starts from the object's real geometry
                // rather than from the clone's defaults.
                ShapePreview.SetInitialState(CurrentDrawObject.BoundsInDots.TopLeft, CurrentDrawObject.BoundsInDots.Width, CurrentDrawObject.BoundsInDots.Height);

                // Make the current draw object transparent.
                ToolBase.SetDrawObjectOpacity(CurrentDrawObject, 0);

                // Remove the old handles and distance lines from the EditorCanvas.
                CurrentDrawObject.DeleteHandles();

                // Add the preview shape to the EditorCanvas
                ToolBase.CurrentLabel.AddPreviewShape(ShapePreview);
            }

            // Store the point for future mouse move events
            PreviousPoint = point;
        }

        /// <summary>
        /// Does work only while the left button is pressed and a preview exists. The point passes
        /// through a fixed pipeline: snap to grid, constrain to label, constrain by handle,
        /// constrain to the object's minimums, and optionally lock the aspect ratio with Shift.
        /// Each later step can override an earlier one. The preview is reshaped only when the final
        /// point differs from the previous one, and PreviousPoint is updated on every call, pressed
        /// or not.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e)
        {
            // When the button is not pressed, this raw, unsnapped point is what gets stored as
            // PreviousPoint.
            Point point = e.GetPosition(ToolBase.CurrentLabel);

            if (e.LeftButton == MouseButtonState.Pressed && ShapePreview != null)
            {
                // Calculate the new point for the mouse.
                point = ToolBase.CurrentLabel.SnapPointToGrid(point);

                // To prevent the Gs1 HRI from wrapping we can't allow resizing, 
                // however we still need the ResizeTool handles, to stop interfering when Shift pressed while scalling.
                if (this.CurrentDrawObject is RichTextShape shapeHri)
                {
                    // Both casts read the same LabelEntity. The second one repeats the first so
                    // that the null check below covers both values the helpers need.
                    var richText = shapeHri.LabelEntity as RichTextEntity;
                    // For GS1 free human-readable text, wrapping is switched off and auto-fit on
                    // at every move event. These settings go onto the real draw object, not the
                    // preview.
                    if (richText != null && BarcodeHumanReadableEntitiesHelper.IsGs1FreeHumanReadableText(richText))
                    {
                        // Can only be null if the LabelEntity is not a RichTextEntity, which the
                        // check above already rules out; it is checked again together with the
                        // barcode below.
                        var hri = shapeHri.LabelEntity as RichTextEntity;
                        var barcode = BarcodeHumanReadableEntitiesHelper.GetAssociatedBarcodeEntity(hri);

                        // Set on every move event while the drag continues, not once per drag.
                        shapeHri.IsWrapText = false;
                        shapeHri.AutoFit = true;

                        if (hri != null && barcode != null)
                        {
                            // When the barcode has no IsGs1HriMultiline key, multiline defaults to
                            // true, so DisableMultiLine becomes false. If the key exists and holds
                            // false, DisableMultiLine becomes true.
                            var isGs1HriMultiline = barcode.ContainsBooleanPropertyKey("IsGs1HriMultiline") ? barcode.GetBoolProperty("IsGs1HriMultiline") : true;
                            hri.DisableMultiLine = !isGs1HriMultiline;
                        }
                    }
                    else if (!shapeHri.IsWrapText)
                    {
                        // Any other rich-text shape that is not wrapping gets wrapping and
                        // auto-fit switched back on. Shapes already wrapping are left untouched.
                        shapeHri.IsWrapText = true;
                        shapeHri.AutoFit = true;
                    }
                }

                // Called on each pressed move with a preview, not only on the first one. The three
                // constraints that follow run in a fixed order: label bounds, then the handle's
                // own limit (which depends on whether the preview is rotated), then the object's
                // minimum size measured against PreviousPoint. The last one has the final say.
                CurrentDrawObject.OnMovingStarted();
                
                // Constrain the point to be on the label.
                point = ToolBase.CurrentLabel.ConstrainPointToLabel(point);

                // Constrain the point to prevent flipping anchors
                point = Handle.Constrain(ShapePreview.IsRotated, point);

                // Constrain the mouse point to the minimums of the drawobject.
                point = CurrentDrawObject.Constrain(point, PreviousPoint, Handle);

                // When the user presses the shift button
                if (ToolBase.IsShiftButtonPressed)
                {
                    // Check if the user uses the lower right anchorpoint to resize the object.
                    if (Handle.HandleType == HandleType.BottomRight)
                    {
                        // Calculate the width and height that are chosen by the mouse.
                        var width = point.X - PreviousPoint.X;
                        // With Shift held, only the bottom-right handle may resize, and it keeps
                        // the aspect ratio; every other handle gets PreviousPoint back, so nothing
                        // changes. The signed deltas are compared. For example, a move of (+5,
                        // −20) counts as "more horizontal", because 5 > −20.
                        var height = point.Y - PreviousPoint.Y;

                        // When the mouse moved more horizontally
                        if (width > height)
                        {
                            // The zero-width guard avoids dividing by zero below. With zero width,
                            // the point is left as the earlier constraints produced it.
                            if (CurrentDrawObject.BoundsInDots.Width > 0)
                            {
                                // Calculate the Y position that should be used, so the shape will maintain the same ratio.
                                var ratio = (point.X - CurrentDrawObject.BoundsInDots.X) / CurrentDrawObject.BoundsInDots.Width;
                                // The preview's Y is derived from the ratio of the new width to
                                // the original width. For example, with bounds X=100, Y=40, width
                                // 200, height 50 and the mouse at X=500, the ratio is
                                // (500−100)/200 = 2, so point.Y = 40 + 2·50 = 140 and the height
                                // doubles with the width.
                                point.Y = CurrentDrawObject.BoundsInDots.Y + ratio * CurrentDrawObject.BoundsInDots.Height;

                                // Check if the new Y position falls inside of the label.
                                if (ToolBase.CurrentLabel.ConstrainPointToLabel(point) != point)
                                {
                                    // If keeping the ratio would push the point off the label, the
                                    // whole move is discarded for this event. The equality check
                                    // below then skips the reshape.
                                    point = PreviousPoint;
                                }
                            }
                        }
                        else
                        {
                            // Calculate the X position that should be used, so the shape will maintain the same ratio.
                            if (CurrentDrawObject.BoundsInDots.Height > 0)
                            {
                                // Also used when the two deltas are equal. This mirrors the width
                                // branch: X is derived from the vertical ratio, and zero height is
                                // guarded against.
                                var ratio = (point.Y - CurrentDrawObject.BoundsInDots.Y) / CurrentDrawObject.BoundsInDots.Height;
                                point.X = CurrentDrawObject.BoundsInDots.X + ratio * CurrentDrawObject.BoundsInDots.Width;

                                // Check if the new X position falls inside of the label.
                                if (ToolBase.CurrentLabel.ConstrainPointToLabel(point) != point)
                                {
                                    // Same fallback as in the width branch: a ratio-locked point
                                    // that leaves the label cancels this event's change.
                                    point = PreviousPoint;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No distortion allowed. The shape remains the same.
                        point = PreviousPoint;
                    }
                }

                // Check if the point is not the same as the previous point.
                if (!point.Equals(PreviousPoint))
                {
                    // Global constraints are used to resize the labelobject on the label.
                    var constrainObjectsOnLabel = ToolBase.CurrentLabel.ConstrainObjectsOnLabel;
                    // The label's rendered ActualWidth and ActualHeight give the size the handle
                    // clamps against when ConstrainObjectsOnLabel is enabled.
                    var labelSize = new Size(ToolBase.CurrentLabel.ActualWidth, ToolBase.CurrentLabel.ActualHeight);

                    // Resize the shape based upon the new coordinates.
                    Handle.HandleThePreview(point, ShapePreview, constrainObjectsOnLabel, labelSize);
                    
                    // Moving the shape should not be allowed to use the object constraint!
                    if (!(Handle is Move))
                    {
                        // For resize handles, the rotated bounds are pushed back inside the label.
                        // The returned translation is applied to the preview's position, so a
                        // rotated preview that grew past an edge slides back in rather than being
                        // cut.
                        var translation = ToolBase.CurrentLabel.ConstrainRectToLabel(ShapePreview.RotatedBounds);
                        ShapePreview.Move(translation.Transform(ShapePreview.Position));
                    }

                    // Snap the shape to the other objects on the label.
                    if (ToolBase.CurrentEditorSurface.SnapToObjects)
                    {
                        // Snapping uses the constrained mouse point and can adjust the preview
                        // after the label constraint has already been applied.
                        ToolBase.CurrentLabel.snapResizedObjectToOtherObjects(ShapePreview, point);
                    }
                }

                // Draw the shape.
                ShapePreview.Draw();

                // Updates the ruler track lines with the preview's rotated bounds on every pressed
                // move that has a preview, even when the point did not change. OnMouseUp clears
                // them with Rect.Empty and false.
                ToolBase.CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, ToolBase.CurrentLabel, ShapePreview.RotatedBounds, true));
            }

            // Store the point for the next delta move
            PreviousPoint = point;
        }

        /// <summary>
        /// This method is called when the user releases the mouse button. This method will 
        /// also move the shape to the correct position.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Everything below needs a preview. A drag without one, for example because the
            // factory returned null at mouse down, leaves the tool active and skips the switch
            // back to the pointer tool.
            base.OnMouseUp(e);

            // Only move the shape when the ShapePreview exists.
            if (ShapePreview == null)
                return;

            // The whole commit, from geometry and properties to related updates and the resized
            // event, runs inside one change block on the editor surface.
            using (ToolBase.CurrentEditorSurface.DeclareChangeBlock())
            {
                // The "before" snapshots are taken here, ahead of any geometry change. The "after"
                // snapshots are taken at the event call using the same entity traversal, so both
                // sets carry matching keys.
                var previousSizes = GetSizes();
                var previousPoint1 = this.GetPoint1();
                var previousPoint2 = this.GetPoint2();
                // Only the rich texts come from mouse down; sizes, points and densities are all
                // captured at this point.
                var previoudDensities = GetDensities();

                // oldAnchor stays null in the Move branch, and
                // CalculateCrossZoneDataBoundEntityOffset still receives it below.
                Point? oldAnchor = null;
                Point? newAnchorOffset = null;
                // Set only when a fit-to-frame barcode has its frame size rewritten, so the copy
                // to data-bound entities further down is skipped for every other shape.
                bool setFitToFrameInDataBoundEntities = false;
                BarcodeEntity barcodeEntity = null;

                // Under the Move handle, only line shapes get new geometry in this block. Their
                // endpoints are rebuilt from the preview's points.
                if (Handle is Move)
                {
                    ILineShape lineShape = CurrentDrawObject as ILineShape;
                    if (null != lineShape)
                    {
                        // The preview points are relative to the preview's position, so they are
                        // offset into absolute dots. For example, with position (50,20) and points
                        // (0,0) and (30,10), the endpoints become (50,20) and (80,30), and the
                        // top-left becomes (50,20).
                        Point p1 = ShapePreview.Points[0];
                        Point p2 = ShapePreview.Points[1];

                        p1.Offset(ShapePreview.Position.X, ShapePreview.Position.Y);
                        p2.Offset(ShapePreview.Position.X, ShapePreview.Position.Y);

                        var x = Math.Min(p1.X, p2.X);
                        var y = Math.Min(p1.Y, p2.Y);

                        var newTopLeft = new Point(x, y);
                        // The top-left is passed in dots, while the endpoints are stored in inches
                        // through DotsToInches.
                        lineShape.MoveShape(newTopLeft, false);
                        lineShape.Point1 = p1.DotsToInches();
                        lineShape.Point2 = p2.DotsToInches();
                    }
                }
                else
                {
                    // The anchor is captured before ResizeShape and MoveShape change the object,
                    // so the offset computed after them reflects the resize.
                    oldAnchor = EditorSurface.GetPositionOfFirstCrossZoneShapeEntity(CurrentDrawObject);
                    // The scale is the ratio of the preview size to the original size in dots. For
                    // example, a preview 300 dots wide over an original 200 dots gives scaleX =
                    // 1.5.
                    var scaleX = ShapePreview.Width / CurrentDrawObject.BoundsInDots.Width;
                    var scaleY = ShapePreview.Height / CurrentDrawObject.BoundsInDots.Height;

                    var barcodeShape = CurrentDrawObject as BarcodeShape;
                    // A fit-to-frame barcode also gets its new frame size in inches written as
                    // properties before ResizeShape runs.
                    if (barcodeShape != null && barcodeShape.UdfBarcode != null && barcodeShape.UdfBarcode.IsFitToFrame)
                    {
                        barcodeEntity = barcodeShape.UdfBarcode;

                        var newWidthInches = ShapePreview.Width.DotsToInches();
                        var newHeightInches = ShapePreview.Height.DotsToInches();
                        barcodeEntity.SetProperty("FitToFrameWidth", newWidthInches);
                        barcodeEntity.SetProperty("FitToFrameHeight", newHeightInches);

                        setFitToFrameInDataBoundEntities = true;
                    }

                    // Resize the shape.
                    CurrentDrawObject.ResizeShape(scaleX, scaleY, ShapePreview.Bounds.TopLeft.DotsToInches(), ShapePreview);

                    // Runs after ResizeShape, so a GS1 HRI that was scaled below its minimum font
                    // size is enlarged again before the shape is positioned.
                    EnforceMinimumGs1HriFontSize(CurrentDrawObject); // Enlarge the size to the min allowed.

                    // And now move it to the correct position.
                    CurrentDrawObject.MoveShape(ShapePreview.Bounds.TopLeft, false);
                }
                // Runs for both branches. The offset feeds the data-bound update below, so it must
                // follow the geometry change.
                newAnchorOffset = EditorSurface.CalculateCrossZoneDataBoundEntityOffset(oldAnchor, CurrentDrawObject);
                // Move the handles of the resized object
                CurrentDrawObject.MoveAndDrawHandles();

                // Remove the opacity.
                ToolBase.SetDrawObjectOpacity(CurrentDrawObject, 1.0f);

                // Copies the barcode's new frame size to every other data-bound entity using the
                // same data scheme, column and format index, as narrowed by RelatedEntitiesFilter.
                // The values are read back from the properties written above.
                if (setFitToFrameInDataBoundEntities && barcodeEntity != null && barcodeEntity.IsDataBound)
                {
                    double? fitToFrameWidth = null;
                    if (barcodeEntity.ContainsDoublePropertyKey("FitToFrameWidth"))
                    {
                        fitToFrameWidth = barcodeEntity.GetDoubleProperty("FitToFrameWidth");
                    }

                    double? fitToFrameHeight = null;
                    if (barcodeEntity.ContainsDoublePropertyKey("FitToFrameHeight"))
                    {
                        fitToFrameHeight = barcodeEntity.GetDoubleProperty("FitToFrameHeight");
                    }

                    if (fitToFrameWidth != null && fitToFrameHeight != null)
                    {
                        // The filter restricts which entities sharing the same data source receive
                        // the new frame size.
                        var sameDataEntities = barcodeEntity.ParentRegion.GetDataAllBoundEntities(
                            barcodeEntity.DataSchemeId,
                            barcodeEntity.DataColumn,
                            barcodeEntity.ColumnFormatIndex,
                            RelatedEntitiesFilter(barcodeEntity));

                        foreach (EntityWithDynamicProperties entity in sameDataEntities)
                        {
                            // Both values are non-null here, because the branch is entered only
                            // when both keys were found.
                            entity.SetProperty("FitToFrameWidth", fitToFrameWidth.Value);
                            entity.SetProperty("FitToFrameHeight", fitToFrameHeight.Value);
                        }
                    }
                }

                // Update the databound objects that are related to this group of shapes.
                ToolBase.CurrentEditorSurface.UpdateAllDatboundEntitiesFromShape(CurrentDrawObject, newAnchorOffset);
                // Runs after the data-bound update, so related shapes see the final geometry of
                // the resized object.
                ToolBase.CurrentEditorSurface.UpdateAllRelatedShapes(CurrentDrawObject);

                // Delete the ShapePreview
                ToolBase.CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);

                // Alignment cleanup is needed only when snapping to objects is enabled, matching
                // the snapping done during OnMouseMove. ClearResizing still receives the preview,
                // so it must run before the field is set to null.
                if (ToolBase.CurrentEditorSurface.SnapToObjects)
                {
                    ToolBase.CurrentLabel.ClearResizing(ShapePreview);
                    ToolBase.CurrentLabel.RemoveOldALignmentLines();
                }

                ShapePreview = null;

                // The "before" values come from the snapshots above, except for the texts, which
                // come from mouse down. The "after" values are gathered fresh here, once all
                // geometry and property changes are done.
                ToolBase.CurrentLabel.RaiseSelectionResizedEvent(GetResizedEntities(
                    previousSizes, 
                    GetSizes(), 
                    previousPoint1, 
                    GetPoint1(),
                    previousPoint2, 
                    GetPoint2(),
                    previoudDensities, 
                    GetDensities(),
                    this.originalTexts,
                    GetRichTexts()));
            }

            // Clears the ruler track lines that OnMouseMove drew.
            ToolBase.CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, ToolBase.CurrentLabel, Rect.Empty, false));

            // Switch back to the pointer tool
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            // The cursor comes from the newly selected pointer tool, not from this tool.
            ToolBase.CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);

            // Called after the tool switch, on the same draw object that was resized.
            CurrentDrawObject.OnMovingFinished();
        }

        /// <summary>
        /// Walks a selection recursively. Only rich-text shapes that are human-readable text and
        /// GS1 free HRI get their minimum font size enforced; every other shape returns without any
        /// change.
        /// </summary>
        private static void EnforceMinimumGs1HriFontSize(IShape shape)
        {
            if (shape is SelectionShape selectionShape)
            {
                foreach (var item in selectionShape.Shapes)
                {
                    EnforceMinimumGs1HriFontSize(item);
                }

                return;
            }

            if (!(shape is RichTextShape richTextShape))
            {
                return;
            }

            if (!BarcodeHumanReadableEntitiesHelper.IsHumanReadableText(richTextShape))
            {
                return;
            }

            if (!BarcodeHumanReadableEntitiesHelper.IsGs1FreeHumanReadableText(richTextShape.UdfRichText))
            {
                return;
            }

            BarcodeHumanReadableEntitiesHelper.EnforceMinimumHriFontSize(richTextShape.UdfRichText);
        }

        /// <summary>
        /// Maps each selected entity, and each entity related to it, to its barcode density, or to
        /// 0 when it is not a barcode. An entity that is already present keeps its first value, so
        /// one reached both as a selection member and as a related copy is added only once.
        /// </summary>
        private Dictionary<EntityBase, Double> GetDensities()
        {
            var densities = new Dictionary<EntityBase, Double>();

            // For a selection, every member shape's entity and its related copies are collected.
            // Otherwise the single draw object's entity and its copies are collected.
            if (this.CurrentDrawObject is SelectionShape)
            {
                var selectionShape = this.CurrentDrawObject as SelectionShape;

                if (selectionShape != null)
                {
                    foreach (var shape in selectionShape.Shapes)
                    {
                        EntityBase entity = shape.LabelEntity;

                        if (!densities.ContainsKey(entity))
                        {
                            var barcodeEntity = entity as BarcodeEntity;

                            // Non-barcode entities get 0, so every entity in the traversal has a
                            // key, which GetResizedEntities needs for its lookups.
                            densities.Add(entity, barcodeEntity == null ? 0 : barcodeEntity.Density);

                            var relatedEntities = ObjectCopiesHelper.GetRelatedEntities(entity);
                            foreach (var relatedEntity in relatedEntities)
                            {
                                barcodeEntity = relatedEntity as BarcodeEntity;

                                if (!densities.ContainsKey(relatedEntity))
                                {
                                    densities.Add(relatedEntity, barcodeEntity == null ? 0 : barcodeEntity.Density);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // The dictionary starts empty, so this check always passes for the single-shape
                // case.
                EntityBase entity = this.CurrentDrawObject.LabelEntity;

                if (!densities.ContainsKey(entity))
                {
                    var barcodeEntity = entity as BarcodeEntity;

                    densities.Add(entity, barcodeEntity == null ? 0 : barcodeEntity.Density);

                    var relatedEntities = ObjectCopiesHelper.GetRelatedEntities(entity);
                    foreach (var relatedEntity in relatedEntities)
                    {
                        barcodeEntity = relatedEntity as BarcodeEntity;

                        if (!densities.ContainsKey(relatedEntity))
                        {
                            densities.Add(relatedEntity, barcodeEntity == null ? 0 : barcodeEntity.Density);
                        }
                    }
                }
            }

            return densities;
        }

        /// <summary>
        /// Maps each selected and related entity to the Clone() of its rich-text Value, or to null
        /// when it is not rich text. It uses the same traversal and first-wins rule as the other
        /// snapshots, so the keys line up.
        /// </summary>
        private Dictionary<EntityBase, RichTextDocument> GetRichTexts()
        {
            var texts = new Dictionary<EntityBase, RichTextDocument>();

            if (this.CurrentDrawObject is SelectionShape)
            {
                var selectionShape = this.CurrentDrawObject as SelectionShape;

                if (selectionShape != null)
                {
                    foreach (var shape in selectionShape.Shapes)
                    {
                        EntityBase entity = shape.LabelEntity;

                        if (!texts.ContainsKey(entity))
                        {
                            var richTextEntity = entity as RichTextEntity;

                            // Clone() is stored rather than the live Value, so this snapshot is a
                            // separate instance from the one the entity holds.
                            texts.Add(entity, richTextEntity == null ? null : richTextEntity.Value.Clone());

                            var relatedEntities = ObjectCopiesHelper.GetRelatedEntities(entity);
                            foreach (var relatedEntity in relatedEntities)
                            {
                                richTextEntity = relatedEntity as RichTextEntity;

                                if (!texts.ContainsKey(relatedEntity))
                                {
                                    texts.Add(relatedEntity, richTextEntity == null ? null : richTextEntity.Value.Clone());
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                EntityBase entity = this.CurrentDrawObject.LabelEntity;

                if (!texts.ContainsKey(entity))
                {
                    var richTextEntity = entity as RichTextEntity;

                    texts.Add(entity, richTextEntity == null ? null : richTextEntity.Value.Clone());

                    var relatedEntities = ObjectCopiesHelper.GetRelatedEntities(entity);
                    foreach (var relatedEntity in relatedEntities)
                    {
                        richTextEntity = relatedEntity as RichTextEntity;

                        if (!texts.ContainsKey(relatedEntity))
                        {
                            texts.Add(relatedEntity, richTextEntity == null ? null : richTextEntity.Value.Clone());
                        }
                    }
                }
            }

            return texts;
        }

        /// <summary>
        /// Collects the first endpoint of each selected and related entity. Non-line entities map
        /// to the default point (0,0), so every key is present.
        /// </summary>
        private Dictionary<EntityBase, Point> GetPoint1()
        {
            var sizes = new Dictionary<EntityBase, Point>();

            if (this.CurrentDrawObject is SelectionShape)
            {
                var selectionShape = this.CurrentDrawObject as SelectionShape;

                if (selectionShape != null)
                {
                    foreach (var shape in selectionShape.Shapes)
                    {
                        EntityBase entity = shape.LabelEntity;

                        if (!sizes.ContainsKey(entity))
                        {
                            sizes.Add(entity, GetEntityPoint1(entity));

                            var relatedEntities = ObjectCopiesHelper.GetRelatedEntities(entity);

                            foreach (var relatedEntity in relatedEntities)
                            {
                                if (!sizes.ContainsKey(relatedEntity))
                                {
                                    sizes.Add(relatedEntity, GetEntityPoint1(relatedEntity));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                EntityBase entity = this.CurrentDrawObject.LabelEntity;

                if (!sizes.ContainsKey(entity))
                {
                    sizes.Add(entity, GetEntityPoint1(entity));
                    var relatedEntities = ObjectCopiesHelper.GetRelatedEntities(entity);

                    foreach (var relatedEntity in relatedEntities)
                    {
                        if (!sizes.ContainsKey(relatedEntity))
                        {
                            sizes.Add(relatedEntity, GetEntityPoint1(relatedEntity));
                        }
                    }
                }
            }

            return sizes;
        }

        /// <summary>
        /// Same traversal as GetPoint1, but for the second endpoint.
        /// </summary>
        private Dictionary<EntityBase, Point> GetPoint2()
        {
            var sizes = new Dictionary<EntityBase, Point>();

            if (this.CurrentDrawObject is SelectionShape)
            {
                var selectionShape = this.CurrentDrawObject as SelectionShape;

                if (selectionShape != null)
                {
                    foreach (var shape in selectionShape.Shapes)
                    {
                        EntityBase entity = shape.LabelEntity;

                        if (!sizes.ContainsKey(entity))
                        {
                            sizes.Add(entity, GetEntityPoint2(entity));

                            var relatedEntities = ObjectCopiesHelper.GetRelatedEntities(entity);

                            foreach (var relatedEntity in relatedEntities)
                            {
                                if (!sizes.ContainsKey(relatedEntity))
                                {
                                    sizes.Add(relatedEntity, GetEntityPoint2(relatedEntity));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                EntityBase entity = this.CurrentDrawObject.LabelEntity;

                if (!sizes.ContainsKey(entity))
                {
                    sizes.Add(entity, GetEntityPoint2(entity));
                    var relatedEntities = ObjectCopiesHelper.GetRelatedEntities(entity);

                    foreach (var relatedEntity in relatedEntities)
                    {
                        if (!sizes.ContainsKey(relatedEntity))
                        {
                            sizes.Add(relatedEntity, GetEntityPoint2(relatedEntity));
                        }
                    }
                }
            }

            return sizes;
        }

        /// <summary>
        /// Line entities return their stored Point1, and every other entity returns (0,0), so the
        /// before and after values stay equal for shapes without endpoints.
        /// </summary>
        private static Point GetEntityPoint1(EntityBase entity)
        {
            if (entity is LineEntity)
            {
                var shape = entity as LineEntity;
                return shape.Point1;
            }

            return new Point();
        }

        /// <summary>
        /// Line entities return Point2, and all others return (0,0).
        /// </summary>
        private static Point GetEntityPoint2(EntityBase entity)
        {
            if (entity is LineEntity)
            {
                var shape = entity as LineEntity;
                return shape.Point2;
            }

            return new Point();
        }

        /// <summary>
        /// Builds one record per key in previousSizes, pairing the old and new size, location,
        /// endpoints, density and text. Every other dictionary is read by indexer, so each must
        /// contain all of previousSizes' keys, or a KeyNotFoundException is thrown. The keys match
        /// as long as the selection and related copies did not change between the two snapshots.
        /// </summary>
        private static IEnumerable<ResizedEntity> GetResizedEntities(
            Dictionary<EntityBase, Rect> previousSizes, 
            IDictionary<EntityBase, Rect> newSizes, 
            IDictionary<EntityBase, Point> prevPoint1,
            IDictionary<EntityBase, Point> newPoint1,
            IDictionary<EntityBase, Point> prevPoint2,
            IDictionary<EntityBase, Point> newPoint2,
            IDictionary<EntityBase, Double> prevDensities,
            IDictionary<EntityBase, Double> newDensities,
            IDictionary<EntityBase, RichTextDocument> prevTexts,
            IDictionary<EntityBase, RichTextDocument> newTexts)
        {
            var resizedEntities = new List<ResizedEntity>();

            // Output order follows the enumeration order of previousSizes.
            foreach (KeyValuePair<EntityBase, Rect> pair in previousSizes)
            {
                ResizedEntity resizedEntity = new ResizedEntity(
                    pair.Key, 
                    pair.Value.Size, 
                    newSizes[pair.Key].Size, 
                    pair.Value.Location,
                    newSizes[pair.Key].Location, 
                    prevPoint1[pair.Key], 
                    newPoint1[pair.Key], 
                    prevPoint2[pair.Key], 
                    newPoint2[pair.Key],
                    prevDensities[pair.Key],
                    newDensities[pair.Key],
                    prevTexts[pair.Key],
                    newTexts[pair.Key]);
                
                resizedEntities.Add(resizedEntity);
            }

            return resizedEntities;
        }

        /// <summary>
        /// Collects the position and size of each selected and related entity, using the same
        /// traversal and first-wins rule as the other snapshot helpers. Its key set drives
        /// GetResizedEntities.
        /// </summary>
        private Dictionary<EntityBase, Rect> GetSizes()
        {
            var sizes = new Dictionary<EntityBase, Rect>();

            if (this.CurrentDrawObject is SelectionShape)
            {
                var selectionShape = this.CurrentDrawObject as SelectionShape;

                if (selectionShape != null)
                {
                    foreach (var shape in selectionShape.Shapes)
                    {
                        EntityBase entity = shape.LabelEntity;

                        if (!sizes.ContainsKey(entity))
                        {
                            sizes.Add(entity, GetEntityRect(entity));

                            var relatedEntities = ObjectCopiesHelper.GetRelatedEntities(entity);

                            foreach (var relatedEntity in relatedEntities)
                            {
                                if (!sizes.ContainsKey(relatedEntity))
                                {
                                    sizes.Add(relatedEntity, GetEntityRect(relatedEntity));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                EntityBase entity = this.CurrentDrawObject.LabelEntity;

                if (!sizes.ContainsKey(entity))
                {
                    sizes.Add(entity, GetEntityRect(entity));
                    var relatedEntities = ObjectCopiesHelper.GetRelatedEntities(entity);

                    foreach (var relatedEntity in relatedEntities)
                    {
                        if (!sizes.ContainsKey(relatedEntity))
                        {
                            sizes.Add(relatedEntity, GetEntityRect(relatedEntity));
                        }
                    }
                }
            }

            return sizes;
        }

        /// <summary>
        /// Builds the rect from the entity's own Position, Width and Height, in the units the
        /// entity stores them in.
        /// </summary>
        private static Rect GetEntityRect(EntityBase entity)
        {
            return new Rect(entity.Position.X, entity.Position.Y, entity.Width, entity.Height);
        }

        /// <summary>
        /// Builds the predicate used to pick which data-bound entities receive the fit-to-frame
        /// size. The copy ids are read once, when the predicate is built. Unique or non-data-bound
        /// entities get a predicate that accepts everything.
        /// </summary>
        private static Func<EntityBase, bool> RelatedEntitiesFilter(EntityBase entity)
        {
            var dataBoundEntity = entity as IDataBoundEntity;

            bool isCopyAcrossZones = entity.IsEntityObjectCopyAcrossZones();
            bool isObjectCopied = entity.IsEntityObjectCopied();
            Guid standardObjectCopyId = Guid.Empty;
            entity.GetObjectCopiedId(out standardObjectCopyId);
            Guid acrossZonesObjectCopyID = entity.GetAcrossZonesObjectCopyId();

            // Only a non-unique data-bound source narrows the set by copy ids; every other case
            // accepts all candidates.
            if (dataBoundEntity != null && !dataBoundEntity.IsUnique)
            {
                Guid tempGuid = Guid.Empty;

                // Checks run in order. An across-zones copy matches only an equal across-zones id.
                // Otherwise, an object copy matches only an equal copied id. Otherwise, any
                // non-unique data-bound entity is accepted.
                return new Func<EntityBase, bool>(e =>
                {
                    var relatedEntity = e as EntityWithDynamicProperties;

                    if (isCopyAcrossZones)
                    {
                        if (acrossZonesObjectCopyID == relatedEntity.GetAcrossZonesObjectCopyId())
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    if (isObjectCopied)
                    {
                        // An entity without a copied id returns false here, even if it is
                        // data-bound.
                        if (relatedEntity.GetObjectCopiedId(out tempGuid))
                        {
                            if (standardObjectCopyId == tempGuid)
                            {
                                return true;
                            }
                        }

                        return false;
                    }

                    var relatedDataBoundEntity = e as IDataBoundEntity;

                    return relatedDataBoundEntity != null && !relatedDataBoundEntity.IsUnique;
                });
            }
            else
            {
                // Accepts every entity that GetDataAllBoundEntities returns.
                return new Func<EntityBase, bool>(e => true);
            }
        }
        #endregion
    }
}
