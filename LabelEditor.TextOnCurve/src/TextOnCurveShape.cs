using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.UDF;
using PrintEngine.BuildUDF;
using PrintEngine.UDF.Extensions;

namespace LabelEditor.TextOnCurve
{
    /// <summary>
    /// Canvas shape for text laid along an arc through three points; the points and text settings
    /// live on the underlying PolyPolyLineEntity and are read and written through the adapter.
    /// </summary>
    public class TextOnCurveShape : ShapeBase
    {
        #region Variables To Refactor To Adapter
        /// <summary>
        /// Every property in this region forwards to the adapter, so a change here writes straight
        /// into the entity's stored properties.
        /// </summary>
        private readonly TextOnCurveAdapter _adapter;
        /// <summary>
        /// Get Label Entity Property
        /// </summary>
        private PolyPolyLineEntity PolyPolyLineEntity
        {
            get
            {
                return LabelEntity as PolyPolyLineEntity;
            }
        }

        /// <summary>
        /// Point 1 Property
        /// </summary>
        public Point Point1 {
            get { return _adapter.Point1; }
            set { _adapter.Point1 = value; }
        }

        /// <summary>
        /// Point 2 Property
        /// </summary>
        public Point Point2 {
            get { return _adapter.Point2; }
            set { _adapter.Point2 = value; }
        }

        /// <summary>
        /// Point 3 Property
        /// </summary>
        public Point Point3 {
            get { return _adapter.Point3; }
            set { _adapter.Point3 = value; }
        }

        public string Text
        {
            get { return _adapter.Text; }
            set { _adapter.Text = value; }
        }

        public string FontFamily
        {
            get { return _adapter.FontFamily; }
            set { _adapter.FontFamily = value; }
        }

        public double FontSize
        {
            get { return _adapter.FontSize; }
            set { _adapter.FontSize = value; }
        }

        public TextAlignment TextAlignment
        {
            get { return _adapter.TextAlignment; }
            set { _adapter.TextAlignment = value; }
        }

        public TextOnCurveOrientation TextOrientation
        {
            get { return _adapter.TextOrientation; }
            set { _adapter.TextOrientation = value; }
        }
        #endregion
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        /// <param name="labelEntity"></param>
        public TextOnCurveShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            // The direct cast throws for any entity that is not a PolyPolyLineEntity, so this
            // shape must only be built for that entity type.
            _adapter = new TextOnCurveAdapter((PolyPolyLineEntity)(labelEntity));
        }


        /// <summary>
        /// Draw the shape.
        /// </summary>
        public override void Draw(SyranexDrawingContext drawingContext)
        {
            // Rendering goes through the poly-polyline renderer because the text and the arc are
            // both stored as polylines on the entity.
            var renderer = PrintEngine.Renderers.RendererFactory.GetRenderer(PolyPolyLineTool.ToolGuid);
            
            var renderOverrides = new PrintEngine.Renderers.RenderOverride
            {
                OverrideForeColor = GetDrawColor(LabelEntity.ForeColor),
                DrawTransparentBackground = true,
            };

            renderer.Render(drawingContext, LabelEntity, PrintEngine.Renderers.DrawMode.Screen, renderOverrides);

            // draw the selection outline if needed
            DrawSelectionOutline(drawingContext);
        }

        protected override void DrawSelectionOutline(SyranexDrawingContext drawingContext, Color color)
        {
            // Get the zoom factor from the containing label.
            var args = new GetZoomFactorEventArgs(HandleBase.GetZoomFactorEvent, this);
            RaiseEvent(args);
            // A missing zoom factor counts as 100 percent, which keeps the division below from
            // ever using zero from this path.
            int zoomFactor = args.ZoomFactor.HasValue ? args.ZoomFactor.Value : 100;

            // Create a pen that is the correct size for the zoom factor.
            double thickness = 1 / (zoomFactor / 100.0);
            Pen selectionOutlinePen = new Pen(new SolidColorBrush(GetSelectionDrawColor(color)), thickness);
            selectionOutlinePen.DashStyle = DashStyles.Dash;

            Point arcCenter = new Point();
            double radius = 0;
            IList<Point> pntArray = null;
            // Points are stored in inches but the outline is drawn in dots, so each one is
            // converted first; a non-zero result means no arc was produced.
            int result = PolyLineHelper.ArcFrom3Points(Point1.InchesToDots(), Point2.InchesToDots(), Point3.InchesToDots(), out arcCenter, out radius, out pntArray);
            // When three points give no arc, for example because they lie on one line, a dashed
            // path through the three points is drawn instead.
            if (result != 0)
            {
                // Fall back to the three points themselves when no arc was built.
                pntArray = new List<Point>();
                pntArray.Add(Point1.InchesToDots());
                pntArray.Add(Point2.InchesToDots());
                pntArray.Add(Point3.InchesToDots());
            }
            var pathGeometry = new PathGeometry();
            var pathFigure = new PathFigure
            {
                StartPoint = Point1.InchesToDots(), Segments = new PathSegmentCollection {new PolyLineSegment {Points = new PointCollection(pntArray)}}
            };

            pathGeometry.Figures.Add(pathFigure);
            // Draw the selection outline
            Rect selectionOutlineRect = BoundsInDots;
            Point rotationCenter = selectionOutlineRect.GetCenter();
            // The rotation pivot must match the one CreateHandles uses, or the outline and the
            // handles would separate on a rotated shape.
            if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.TopLeft)
            {
                rotationCenter = selectionOutlineRect.TopLeft;
            }
            drawingContext.PushTransform(new RotateTransform(Rotation, rotationCenter.X, rotationCenter.Y));
            drawingContext.DrawGeometry(Brushes.Transparent, selectionOutlinePen, pathGeometry);
            drawingContext.Pop();
        }


        /// <summary>
        /// Build the text and circle shapes
        /// </summary>
        public void RebuildPolylines()
        {
            // This regenerates the entity's polylines from the current points and text settings,
            // and should run after any change to them.
            TextOnCurveHelper.RebuildEntity(PolyPolyLineEntity, Point1.InchesToDots(), Point2.InchesToDots(), Point3.InchesToDots(),
                                            Text, FontFamily, FontSize, TextAlignment, TextOrientation);
        }

        /// <summary>
        /// Resize the shape
        /// </summary>
        /// <param name="horizontalFactor"></param>
        /// <param name="verticalFactor"></param>
        public override void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, IShapePreview shapePreview)
        {
            // The base resize runs first, and the preview's points then replace whatever the base
            // computed for the three key points.
            base.ResizeShape(horizontalFactor, verticalFactor, anchorPoint, shapePreview);

            // The direct cast throws for any other preview type, so the null check only skips a
            // missing preview. With no preview the polylines are still rebuilt from the current
            // points.
            var typedShapePreview = (TextOnCurveShapePreview)shapePreview;
            if (typedShapePreview != null)
            {
                // The preview keeps its points in dots, while the entity stores inches.
                Point1 = typedShapePreview.Point1.DotsToInches();
                Point2 = typedShapePreview.Point2.DotsToInches();
                Point3 = typedShapePreview.Point3.DotsToInches();
            }

            RebuildPolylines();
        }


        /// <summary>
        /// Move the position of the shape.
        /// </summary>
        /// <param name="startPosition">The position to move the shape to.</param>
        /// <param name="preserveIsTemplate">If the shape is a template that is within a template.  If true, then the new shapes 
        /// and the original shape will both be marked as template. 
        /// If false, then the new shapes and the parent template shape will be marked none-template.</param>
        public override void MoveShape(Point startPosition, bool preserveIsTemplate)
        {
            // A locked shape ignores the move, and no undo item is recorded for it.
            if (IsLocked)
            {
                return;
            }

            // Store the old properties.
            TextOnCurveSizeState oldTextOnCurveSizeState = new TextOnCurveSizeState(PolyPolyLineEntity);

            // Store the orginial position.
            Point oldPosition = PolyPolyLineEntity.Position.InchesToDots();

            // Move the position of the shape.
            Point offset = new Point(startPosition.X - oldPosition.X, startPosition.Y - oldPosition.Y).DotsToInches();

            // Move this shape first.
            LabelEntity.Position = startPosition.DotsToInches();
            // The key points are absolute, not relative to Position, so each one is shifted by the
            // same offset as the position.
            Point1 = new Point(Point1.X + offset.X, Point1.Y + offset.Y);
            Point2 = new Point(Point2.X + offset.X, Point2.Y + offset.Y);
            Point3 = new Point(Point3.X + offset.X, Point3.Y + offset.Y);

            // Get the new properties.
            TextOnCurveSizeState newTextOnCurveSizeState = new TextOnCurveSizeState(PolyPolyLineEntity);


            // Collect the moved entities.
            var movedEntities = new List<MovedEntity>();
            // The old position is rebuilt from dots, so it can differ slightly from the stored
            // inches value after the round trip.
            movedEntities.Add(new MovedEntity(LabelEntity, oldPosition.DotsToInches(), LabelEntity.Position));

            // Also move the related shapes.
            var relatedPolyPolyLineEntities = ObjectCopiesHelper.GetRelatedEntities(LabelEntity).OfType<PolyPolyLineEntity>();
            foreach (var relatedPolyPolyLineEntity in relatedPolyPolyLineEntities)
            {
                // Every linked copy gets this shape's new position, and its points are shifted by
                // this shape's offset rather than by one computed from its own position.
                relatedPolyPolyLineEntity.Position = startPosition.DotsToInches();

                TextOnCurveAdapter textOnCurveSizeAdapter = new TextOnCurveAdapter(relatedPolyPolyLineEntity);
                textOnCurveSizeAdapter.Point1 = new Point(textOnCurveSizeAdapter.Point1.X + offset.X, textOnCurveSizeAdapter.Point1.Y + offset.Y);
                textOnCurveSizeAdapter.Point2 = new Point(textOnCurveSizeAdapter.Point2.X + offset.X, textOnCurveSizeAdapter.Point2.Y + offset.Y);
                textOnCurveSizeAdapter.Point3 = new Point(textOnCurveSizeAdapter.Point3.X + offset.X, textOnCurveSizeAdapter.Point3.Y + offset.Y);

                // The old position recorded for each copy is this shape's old position, not the
                // copy's own.
                movedEntities.Add(new MovedEntity(relatedPolyPolyLineEntity, oldPosition.DotsToInches(), relatedPolyPolyLineEntity.Position));
            }

            // Notify of the move.
            SelectionMovedEventArgs args = new SelectionMovedEventArgs(ShapeMovedEvent, this, movedEntities);
            RaiseEvent(args);
            // The undo item records only this entity's before and after state; the linked copies
            // are not part of it.
            ToolBase.CurrentEditorSurface.PushUndoItem(new TextOnCurveSizeChangedHistoryItem(PolyPolyLineEntity, oldTextOnCurveSizeState, newTextOnCurveSizeState));
        }

        /// <summary>
        /// Create the handles for the shape.
        /// </summary>
        /// <param name="handleColor">The requested color for a single handle.</param>
        /// <param name="secondaryHandleColor">The requested color for the other handles when a single handle
        /// is colored something else.</param>      
        protected override void CreateHandles(Color handleColor, Color secondaryHandleColor)
        {
            // Remove the old handles.
            DeleteHandles();

            // Only draw the handles when the shape is selected.
            if (!IsSelected)
            {
                return;
            }

            // Shapes in a group or in a multiple selection get no arc handles, so only the
            // container's handles are shown.
            if (ParentGroup != null)
            {
                // Don't draw handles if this shape belongs to a parent group.
                return;
            }

            if (SelectionGroup != null && SelectionGroup.IsMultipleShapeSelection)
            {
                // Don't draw handles if this shape is part of a multiple shape selection.
                return;
            }

            handleColor = GetDrawColor(handleColor);

            // Calculate the rotation offset.
            Rect rotatedBounds = BoundsInDots;

            Point rotationCenter = rotatedBounds.GetCenter();
            if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.TopLeft)
            {
                rotationCenter = rotatedBounds.TopLeft;
            }

            // Handles are placed on the rotated key points, using the same pivot as the selection
            // outline, so they sit where the arc is drawn.
            RotateTransform rotationTransform = new RotateTransform(Rotation, rotationCenter.X, rotationCenter.Y);

            Point handle1 = rotationTransform.Transform(Point1.InchesToDots());
            Point handle2 = rotationTransform.Transform(Point2.InchesToDots());
            Point handle3 = rotationTransform.Transform(Point3.InchesToDots());

            HandleLayer layer = HandleLayer.GetHandleLayer(this);
            // The three handles differ only in Type, which the preview casts back to an
            // ArcHandleType to decide which point to move.
            TextOnCurveHandle handle = new TextOnCurveHandle(this, TextOnCurveResizeTool.ToolGuid);
            handle.Location = handle1;
            handle.AnchorPoint = handle1;
            handle.Cursor = Cursors.SizeAll;
            handle.HandleType = HandleType.Resize;
            handle.HandleColor = handleColor;
            handle.Radius = 4;
            handle.Type = ArcHandleType.First;
            layer.Add(handle);

            handle = new TextOnCurveHandle(this, TextOnCurveResizeTool.ToolGuid);
            handle.Location = handle2;
            handle.AnchorPoint = handle2;
            handle.Cursor = Cursors.SizeAll;
            handle.HandleType = HandleType.Resize;
            handle.HandleColor = handleColor;
            handle.Radius = 4;
            handle.Type = ArcHandleType.Second;
            layer.Add(handle);

            handle = new TextOnCurveHandle(this, TextOnCurveResizeTool.ToolGuid);
            handle.Location = handle3;
            handle.AnchorPoint = handle3;
            handle.Cursor = Cursors.SizeAll;
            handle.HandleType = HandleType.Resize;
            handle.HandleColor = handleColor;
            handle.Radius = 4;
            handle.Type = ArcHandleType.Third;
            layer.Add(handle);

            UpdateHandleSizing();
        }

        protected override void UpdateHandleSizing()
        {
            // Lock and unlock handles
            Adorner[] adorners = HandleLayer.GetHandleLayer(this).GetAdorners(this);
            // Handles are refreshed on every call, so a shape that becomes locked or stops being
            // resizable takes effect here.
            if (adorners != null)
            {
                foreach (var handle in adorners.Cast<HandleBase>())
                {
                    // lock the handle in case the shape (or group parent) is locked
                    handle.IsLocked = IsLocked;

                    // Lock all handles if the entity is not resizable.
                    if (!LabelEntity.CanResize)
                    {
                        handle.AllowResize = false;
                    }
                }
            }
        }

        /// <summary>
        /// Called when the containing entity has been changed.
        /// </summary>
        public override void OnLabelEntityPropertyChanged()
        {
            base.OnLabelEntityPropertyChanged();
            // Any change to the entity's properties regenerates the text and arc, so text or font
            // edits show at once.
            RebuildPolylines();
        }
    }
}
