namespace PrintEngine.LabelEditor
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.UDF;
    using UIElement = System.Windows.UIElement;

    /// <summary>
    /// Drags the selected object or selection group with a preview. The real shape is hidden during
    /// the drag and moved only on mouse up.
    /// </summary>
    public class MoveTool : ToolBaseWithShapePreview
    {
        #region  Statics/Constants

        public static readonly Guid ToolGuid = new Guid("93758ADA-4CE6-47DC-9C85-AA3D92B2E080");
        #endregion

        #region  Properties

        private Point PreviousPoint { get; set; }

        /// <summary>
        /// This always returns false, so the current label cannot change during a move.
        /// </summary>
        public override bool AllowCurrentLabelToChange
        {
            get { return false; }
        }

        #endregion

        #region  CTor

        public MoveTool()
        {
        }
        #endregion


        #region Override Methods
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // GetPosition is called before the null check on CurrentLabel, so a null label is
            // passed to GetPosition here.
            Point mouseDownPoint = e.GetPosition(CurrentLabel);

            if (CurrentLabel == null)
            {
                return;
            }

            mouseDownPoint = CurrentLabel.SnapPointToGrid(mouseDownPoint);

            if (CurrentDrawObject is null)
            {
                return;
            }

            /*
             * We need to make sure we use the label's SelectionGroup so
             * that we can move multiple objects at once, the CurrentDrawObject
             * from the ToolBase will be the first shape that was hit testing
             * so we need to get the shape from the SelectionGroup instead
             * if one exists
             */
            if (CurrentDrawObject.SelectionGroup != null && 
                CurrentDrawObject.SelectionGroup.Shapes.Count > 1)
            {
                // With more than one shape selected, the whole group of the label is moved in
                // place of the single shape that was hit.
                CurrentDrawObject = CurrentLabel.SelectionGroup;
            }

            if (!(CurrentDrawObject).CanMove && !CurrentLabel.EditorSurfaceProperties.IsEditingTemplate)
            {
                return;
            }

            // PreviousPoint is only set when the object can move, or when a template is being
            // edited. In every other case the previous value stays.
            PreviousPoint = mouseDownPoint;
       }


        public override void OnMouseMove(MouseEventArgs e)
        {
            //Check to see if the shape is allowed to be moved.
            if (!(CurrentDrawObject).CanMove && !CurrentLabel.EditorSurfaceProperties.IsEditingTemplate)
            {
                return;
            }

            Point currentPoint = e.GetPosition(CurrentLabel);


            if (e.LeftButton == MouseButtonState.Pressed)
            {
                /*
                 * We need to tell the object that it is starting
                 * to be moved as the first thing that happens
                 * during the drag
                 */
                CurrentDrawObject.OnMovingStarted();

                // Nothing moves until the mouse has travelled past a small threshold, so a plain
                // click does not start a drag.
                if (IsPointPastMoveLimit(currentPoint))
                {
                    /*
                     * We need to create a new instance of the shape preview
                     * when the object is first dragged
                     */
                    if (ShapePreview == null)
                    {
                        CreateShapePreview();
                    }

                    if (ShapePreview != null)
                    {
                    
                        // The point is snapped and kept on the label before the step is measured,
                        // so each offset runs between two snapped points.
                        currentPoint = CurrentLabel.SnapPointToGrid(currentPoint);
                        //constrain the move point to the boundaries of the label
                        currentPoint = CurrentLabel.ConstrainPointToLabel(currentPoint);

                        // Repeated events at the same snapped point cause no redraw and no ruler
                        // update.
                        if (!currentPoint.Equals(PreviousPoint))
                        {
                            var offSetX = currentPoint.X - PreviousPoint.X;
                            var offSetY = currentPoint.Y - PreviousPoint.Y;
                            // The preview is moved by the step first. Its rotated bounds are then
                            // pushed back inside the label, and the difference in Position is
                            // applied as a second offset.
                            ShapePreview.OffsetPreview(offSetX, offSetY);

                            var Offsetpoint = CurrentLabel.ConstrainRectToLabel(ShapePreview.RotatedBounds).Transform(ShapePreview.Position);
                            ShapePreview.OffsetPreview(Offsetpoint.X - ShapePreview.Position.X, Offsetpoint.Y - ShapePreview.Position.Y);
                            /*
                             * We need to add the test for ToolBase.CurrentLabel.SnapToObjects
                             * before processing any other code to move the label pretty -
                             * it was causing the centering lines to be drawn all the time
                             * even if the CurrentLabel.SnapToObjects was false
                             */
                            if(CurrentEditorSurface.SnapToObjects)
                                CurrentLabel.snapObjectToOtherObjects(ShapePreview, currentPoint);
                           

                            ShapePreview.Draw();

                            // PreviousPoint is updated only after a move has been made, so the
                            // next step is measured from the last point that was drawn.
                            PreviousPoint = currentPoint;
                            NotifyRulersObjectMoved();
                        }

                    }
                }
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // Nothing is committed when no preview exists, which means a click without a drag
            // moves nothing. The track-line reset and the switch back to the pointer tool still
            // run.
            if ((CurrentDrawObject.CanMove || CurrentLabel.EditorSurfaceProperties.IsEditingTemplate) && ShapePreview != null)
            {
                using (CurrentEditorSurface.DeclareChangeBlock())
                {
                    if (CurrentEditorSurface.SnapToObjects) {
                        CurrentLabel.ClearAlignment(ShapePreview);
                        CurrentLabel.RemoveOldALignmentLines();
                    }
                    /*
                     * We need to check for the existance of any cross-zone movement
                     * that will be happening to the shape that should also inform
                     * any dependent shapes to move as well, so we have to look for
                     * it before moving the shape that is being moved; after we can
                     * then apply the offset to any dependent shapes
                     */
                    var originalPosition = EditorSurface.GetPositionOfFirstCrossZoneShapeEntity(CurrentDrawObject);

                    /*
                     * We need to use our own Offset value here and not what
                     * the result of the Move() method would be because the
                     * Move() will return the offset calculated based upon
                     * the the moved object's Position property which may
                     * have changed e.g. moved to the Template zone during the
                     * drag of the object
                     */
                    Point? previousOffset = null;
                    // The real shape jumps to where the preview ended. The cross-zone offset is
                    // worked out from the position captured before this move.
                    CurrentDrawObject.MoveShape(ShapePreview.Position, false);
                    previousOffset = EditorSurface.CalculateCrossZoneDataBoundEntityOffset(originalPosition, CurrentDrawObject);

                    /*
                     * After we apply the translation to the shape, we need
                     * to see if the offset of the shape being translated caused
                     * a change of zone, if so, we need to update any dependent
                     * shapes to also be moved as well
                     */
                    if ((CurrentLabel.Region.OwnerDesign != null) && (CurrentLabel.Region.OwnerDesign.TemplateRegions.Count > 0))
                    {
                        // Printable visuals are refreshed only for designs that have template
                        // regions, since only there can a move change zone.
                        CurrentEditorSurface.SetAllPrintableVisuals();
                    }

                    CurrentDrawObject.MoveAndDrawHandles();

                    /*
                     * We need to check to assure that the DrawObject is within the
                     * appropriate bounds of the label when the Shape is moving in
                     * order to set the Permission error state property if a drawn
                     * handle might not be visible as in the case without this flag
                     * set for a raised text shape on a a miscellaneous shape
                     * (e.g. Radiation Symbol in Standard Industrial)
                     */
                    if (CurrentDrawObject.LabelEntity != null)
                        CurrentDrawObject.CheckHandleOnLabel(((EditorSurface)CurrentEditorSurface).GetUnprintableRect(CurrentDrawObject.Region, 
                                                             CurrentDrawObject.OwnerLabelNumber));

                    // Full opacity is restored, undoing the hide done when the preview was
                    // created.
                    SetDrawObjectOpacity(CurrentDrawObject, 1.0);
           
                    CurrentEditorSurface.UpdateAllDatboundEntitiesFromShape(CurrentDrawObject, previousOffset);
                    CurrentEditorSurface.UpdateAllRelatedShapes(CurrentDrawObject);

                    // The preview is removed inside the change block, after dependent and related
                    // shapes have been updated.
                    CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
                    ShapePreview = null;

                }
                
               }

            CurrentLabel?.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty, false));
            
            // The move tool always gives way to the pointer tool after mouse up, whether or not
            // anything moved.
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
           
            CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);

            /*
             * We need to tell any shapes that implements the
             * IMovable interface that the move operation 
             * completed
             */
            CurrentDrawObject.OnMovingFinished();
        }

        public override Cursor GetToolCursor()
        {
            return Cursors.SizeAll;
        }

        #endregion

        #region  Methods

        /// <summary>
        /// The distance is measured as |dx| + |dy| in label units against 4 divided by zoom. At a
        /// zoom of 2 the limit is 2, so dx = 1 and dy = 1.5 passes it.
        /// </summary>
        protected bool IsPointPastMoveLimit(Point point)
        {
            var xOffset = Math.Abs(AnchorPoint.X - point.X);
            var yOffset = Math.Abs(AnchorPoint.Y - point.Y);
            
            // The threshold is measured from AnchorPoint, not from PreviousPoint.
            return ((xOffset + yOffset) > (4.0 / CurrentEditorSurface.ZoomFactor));
        }

        private void CreateShapePreview()
        {
            // We have moved beyond the bounds of the object that was hit tested
            // so we need to create a shape that will be on the layer above the
            // label and be used to visualize the moving object as it is dragged

            this.ShapePreview = ShapePreviewFactory.GetShape(CurrentDrawObject.ConfigTypeId);
            if (ShapePreview == null)
            {
                return;
            }

            this.ShapePreview.Rotation = CurrentDrawObject.Rotation;

            var lineShape = CurrentDrawObject as ILineShape;
            /*
             * Special Handling for Line Shape
             */
            if (lineShape != null)
            {
                // The line ends are held relative to the shape's top-left corner, like the other
                // preview points.
                var point1 = lineShape.Point1.InchesToDots();
                var point2 = lineShape.Point2.InchesToDots();
                // The offset subtracts the bounds in dots from points that have already been
                // converted to dots.
                point1.Offset(-CurrentDrawObject.BoundsInDots.X, -CurrentDrawObject.BoundsInDots.Y);
                point2.Offset(-CurrentDrawObject.BoundsInDots.X, -CurrentDrawObject.BoundsInDots.Y);
                this.ShapePreview.Points.Clear();
                this.ShapePreview.Points.Add(point1);
                this.ShapePreview.Points.Add(point2);

            }

            this.ShapePreview.CloneLabelEntity(CurrentDrawObject);

            /*
                 * We need to call this method to properly update the Position
                 * and Bounds of the Shape for the ShapePreviewShape class so
                 * that they are correctly initialized
                 */
            ShapePreview.SetInitialState(CurrentDrawObject.BoundsInDots.TopLeft, CurrentDrawObject.BoundsInDots.Width, CurrentDrawObject.BoundsInDots.Height);

            /*
                  * When the ShapePreview is cloned, alignmentAnchor is also cloned which causes a problem in aligning
                  * shapes with one that moves in the next operation, so we have to set the alignmentAnchor to a not on the visual point that will not be used
                  * */
            ShapePreview.alignmentAnchor = new Point(-1000, -1000);


            CurrentLabel.AddPreviewShape(ShapePreview);


            // The real object is hidden and its handles removed, so only the preview shows during
            // the drag.
            SetDrawObjectOpacity(CurrentDrawObject, 0);
            CurrentDrawObject.DeleteHandles();
        }

        private void NotifyRulersObjectMoved()
        {
            Rect rotatedBounds = ShapePreview.RotatedBounds;
            /*
             * Fix for DblSided Label and MoveTool
             * Why Comparing with _Top: Code tries to determine which label is TOP, hence comparing shape with that label
             * Why Checking for Visibility: If TOP label is not-Visible then the object is being moved on the Bottom label[Label[1]]
             *                                  in that case we should ignore the [LabelHeight] offset being added to the rettangle Top
             * */
            if (CurrentLabel.PartInfo.IsDoubleSided && CurrentLabel.ParentLabelSurface.Labels[1] == CurrentLabel
               && CurrentLabel.ParentLabelSurface.Labels[0].Visibility == Visibility.Visible)
            {
                // On a double-sided part with a visible top label, the bottom label sits beneath
                // it. Its ruler bounds are moved down by the label's height to match.
                rotatedBounds.Offset(0, CurrentLabel.ActualHeight);
            }
            CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, rotatedBounds, true));
        }
        #endregion
    }
}
