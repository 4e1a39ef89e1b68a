/*
 * Represents a grid entity on the label editor canvas as a shape that owns a flat list of child
 * shapes, one for each leaf cell that holds content, found by walking nested cell structures. When
 * the grid is added to or removed from a label, it rebuilds or tears down that list and raises a
 * routed event for each child so the child's visual follows. A child that is itself a grid repeats
 * this for its own cells. Resizing copies the preview's column widths and row heights into the
 * grid, redraws the children and raises UpdateLayoutEvent, and moving raises the same event.
 * Constrain clamps handle drags so that no row, row group or column shrinks below its minimum
 * size, and the column handles created between adjacent columns carry the next column's right edge
 * as their outer limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.UDF;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.Renderers;

namespace PrintEngine.LabelEditor
{
    public class GridShape : ShapeBase
    {
        #region Contructors

        public GridShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            // Both flags are set once here; AddContentShapes also turns off group resizing for
            // every child shape it creates.
            AllowReselection = true;
            CanGroupResize = false;
        }

        #endregion
        #region Properties

        /// <summary>
        /// A cast of LabelEntity, so it throws InvalidCastException if the entity is not a
        /// GridEntity.
        /// </summary>
        public GridEntity Grid
        {
            get
            {
                return (GridEntity)LabelEntity;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy. ShapeAddedToLabel clears and refills it, and
        /// GridShapePreview searches it to find the child shape that holds a given cell entity.
        /// </summary>
        public List<IShape> Shapes
        {
            get
            {
                return _shapes;
            }
        }

        /// <summary>
        /// Row group under the point of the last Select, or null when Select ran without a
        /// selection point. Constrain reads it to size GridRowGroupHandle drags.
        /// </summary>
        public PrintEngine.UDF.Ranges.ReadonlyRange SelectedRowsGroup
        {
            get;
            set;
        }
        
        #endregion
        /// <summary>
        /// Raises the bubbling UpdateLayoutEvent with this shape as its source, so ancestors can
        /// react after the grid's geometry changes; ResizeShape and MoveShape call it at their end.
        /// </summary>
        public void RaiseUpdateLayoutEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(UpdateLayoutEvent, this);
            RaiseEvent(args);
        }
        #region Methods
        #region Drawing

        /// <summary>
        /// Draws through the renderer registered for the entity's type id, with the foreground
        /// colour taken from GetDrawColor, a transparent background, and the shared static flag
        /// that decides whether cell content is drawn.
        /// </summary>
        public override void Draw(SyranexDrawingContext drawingContext)
        {
            base.Draw(drawingContext);

            IRenderer renderer = RendererFactory.GetRenderer(LabelEntity.TypeId);
            renderer.Render(
                drawingContext, 
                LabelEntity, 
                DrawMode.Normal, 
                new RenderOverride() 
                    {
                        OverrideForeColor = GetDrawColor(LabelEntity.ForeColor),
                        bDrawGridEntityCellContent = ShapeBase.bDrawGridEntityCellContent,
                        DrawTransparentBackground = true
                    } 
                );            
        }

        #endregion

        #region Resizing

        public override void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, IShapePreview shapePreview)
        {
            base.ResizeShape(horizontalFactor, verticalFactor, anchorPoint, shapePreview);
            // The preview is cast to GridShapePreview; when it is present, its cloned structure's
            // column widths and row heights are copied into this grid so the real cells match what
            // was dragged.
            GridShapePreview gridPreview = (GridShapePreview)shapePreview;
            if (gridPreview != null)
            {
                Grid.Structure.ResizeCells(gridPreview.Grid.Structure.ColumnWidths, gridPreview.Grid.Structure.RowHeights);
            }
            // Each child is redrawn after the cells change size, and only then is the layout event
            // raised.
            _shapes.ForEach(lamEntity => lamEntity.Draw());
            RaiseUpdateLayoutEvent();
        }

        #endregion

        #region Move

        public override void MoveShape(Point startPosition, bool preserveIsTemplate)
        {
            base.MoveShape(startPosition, preserveIsTemplate);
            RaiseUpdateLayoutEvent();
        }

        #endregion

        #region Handles

        protected override void CreateHandles(Color handleColor, Color secondaryHandleColor)
        {
            // A grid with no handles returns before its state is refreshed and before old handles
            // are deleted.
            if (Grid.HandlesVisibility == GridHandlesVisibility.None)
            {
                return;
            }

            // update grid position to figure out where the handle go.            
            Grid.UpdateEntityState(this.OwnerLabelNumber);
            // Old handles are deleted before the selection and permission checks, so a grid that
            // cannot be selected or lacks handle permission ends up with no handles at all.
            DeleteHandles();
            if (!CanSelect || !CheckForPermissionOfHandles())
            {
                return;
            }

            HandleLayer layer = HandleLayer.GetHandleLayer(this);
            // Without a handle layer there is nowhere to put handles, so none are created.
            if (layer == null)
            {
                return;
            }
            
            // Only column-divider handles are created here, all drawn in the secondary colour.
            CreateHeaderColumnHandles(layer, secondaryHandleColor);
        }
        #endregion
        #region Notifications

        public override void ShapeAddedToLabel()
        {
            base.ShapeAddedToLabel();
            // The list is cleared before it is rebuilt, so adding the grid to a label again does
            // not leave duplicate child shapes.
            Shapes.Clear();
            AddContentShapes(Grid.Structure);
        }

        public override void ShapeRemovingFromLabel()
        {
            // Raises VisualRemovingFromLabelEvent once for each child, with the child as the event
            // source; a nested grid first removes its own children through this same method. The
            // _shapes list itself is left intact.
            base.ShapeRemovingFromLabel();
            foreach (var shape in _shapes)
            {
                if (shape is GridShape)
                {
                    shape.ShapeRemovingFromLabel();
                }
                RaiseEvent(new RoutedEventArgs(VisualRemovingFromLabelEvent, shape));
            }
        }

        #endregion

        #region Opacity

        public override void SetOpacity(double opacity)
        {
            base.SetOpacity(opacity);
            // Opacity is passed on to every child shape so the content fades together with the
            // grid.
            foreach (var shape in _shapes)
            {
                shape.SetOpacity(opacity);
            }
        }

        #endregion

        #region Grid specific methods

        public bool UpdateCellContentReference(EntityBase oldEntity, EntityBase newEntity)
        {
            // Starts the search at the grid's top-level structure; the overload below does the
            // recursive walk.
            return UpdateCellContentReference(Grid.Structure, oldEntity, newEntity);
        }

        public override void Select()
        {
            if (this.SelectionPoint != null)
            {
                // SelectionPoint is in dots. After converting it to inches, it is made relative to
                // the grid's top-left corner: a click at (2.5 in, 1.2 in) on a grid positioned at
                // (2.0 in, 1.0 in) looks up the row group at (0.5 in, 0.2 in).
                Point point = this.SelectionPoint.Value.DotsToInches();
                point.Offset(-Grid.Position.X, -Grid.Position.Y);
                SelectedRowsGroup = Grid.Structure.GetRowGroupKeyByPoint(point);
            }
            else
            {
                SelectedRowsGroup = null;
            }
            // SelectedRowsGroup is already current when the base selection logic runs.
            base.Select();
        }

        #endregion

        #region Overrides

        public override bool Contains(Point point)
        {
            // Hit testing is done in inches: the point is converted from dots and tested against
            // the rectangle built from Position, Width and Height. Rect.Contains counts points on
            // the edges as inside.
            point = point.DotsToInches();
            Rect rect = new Rect(Grid.Position.X, Grid.Position.Y, Grid.Width, Grid.Height);
            return rect.Contains(point);
        }

        public override Point Constrain(Point point, Point previousPoint, HandleBase handle)
        {
            // After the base constraint, each handle type adds its own clamp, and a Corner falls
            // under both the vertical and the horizontal rule. In every branch, the drag direction
            // comes from where the handle sits relative to its anchor, and a handle level with its
            // anchor on that axis is pinned to its current coordinate.
            point = base.Constrain(point, previousPoint, handle);
            if (handle is GridVerticalHandle || handle is Corner)
            {
                // Example: if the structure's minimum height converts to 100 dots, a handle below
                // an anchor at Y = 300 cannot be dragged above Y = 400.
                double minHeightInDots = Grid.Structure.GetMinAllowedStructureHeight(GridHandleHelper.MinAllowedCellHeightInInches).InchesToDots();
                if (handle.Location.Y > handle.AnchorPoint.Y)
                {
                    point.Y = Math.Max(point.Y, handle.AnchorPoint.Y + minHeightInDots);
                }
                else if (handle.Location.Y < handle.AnchorPoint.Y)
                {
                    point.Y = Math.Min(point.Y, handle.AnchorPoint.Y - minHeightInDots);
                }
                else
                {
                    point.Y = handle.Location.Y;
                }
            }
            if (handle is GridHorizontalHandle || handle is Corner)
            {
                // Applies the same rule on the X axis, using the structure's minimum width exactly
                // as returned.
                double minWidthInDots = Grid.Structure.GetMinAllowedStructureWidth(GridHandleHelper.MinAllowedCellWidthInDots);
                if (handle.Location.X > handle.AnchorPoint.X)
                {
                    point.X = Math.Max(point.X, handle.AnchorPoint.X + minWidthInDots);
                }
                else if (handle.Location.X < handle.AnchorPoint.X)
                {
                    point.X = Math.Min(point.X, handle.AnchorPoint.X - minWidthInDots);
                }
                else
                {
                    point.X = handle.Location.X;
                }
            }

            // A row-divider handle is clamped on both sides: its own row keeps its minimum height
            // measured from the anchor, and the neighbouring row beyond it keeps its own minimum
            // up to OppositeY.
            GridRowHandle gridRowHandle = handle as GridRowHandle;
            if (gridRowHandle != null)
            {
                double minHeightInDots = Grid.Structure
                    .GetMinAllowedRowHeight(
                    gridRowHandle.RowIndex,
                    gridRowHandle.IsTop ? RowsResizeDirection.Top : RowsResizeDirection.Bottom,
                    GridHandleHelper.MinAllowedCellHeightInInches)
                    .InchesToDots();

                // For a top handle the neighbour's minimum is zero, so only OppositeY limits it.
                // Example for a bottom handle on row 2 anchored at Y = 200 with OppositeY = 500,
                // where row 2 needs 60 dots and row 3 needs 80: a downward drag is held between
                // 260 and 420.
                double oppositeToMinHeightInDots = gridRowHandle.IsTop ?
                    0 :
                    Grid.Structure
                    .GetMinAllowedRowHeight(
                    gridRowHandle.RowIndex + 1,
                    !gridRowHandle.IsTop ? RowsResizeDirection.Top : RowsResizeDirection.Bottom,
                    GridHandleHelper.MinAllowedCellHeightInInches)
                    .InchesToDots();

                if (gridRowHandle.Location.Y > gridRowHandle.AnchorPoint.Y)
                {
                    point.Y = Math.Max(point.Y, gridRowHandle.AnchorPoint.Y + minHeightInDots);
                    point.Y = Math.Min(point.Y, gridRowHandle.OppositeY - oppositeToMinHeightInDots);
                }
                else if (gridRowHandle.Location.Y < gridRowHandle.AnchorPoint.Y)
                {
                    point.Y = Math.Min(point.Y, gridRowHandle.AnchorPoint.Y - minHeightInDots);
                    point.Y = Math.Max(point.Y, gridRowHandle.OppositeY + oppositeToMinHeightInDots);
                }
                else
                {
                    point.Y = gridRowHandle.Location.Y;
                }
            }

            // Applies the same two-sided clamp to a handle on the selected row group, where the
            // group's own minimum is the sum of the minimum heights of its rows. The opposite
            // minimum comes from the adjacent group when there is one, otherwise from the single
            // row next to the group, and it stays zero when the group touches the first or last
            // row.
            GridRowGroupHandle gridRowGroupHandle = handle as GridRowGroupHandle;
            if (gridRowGroupHandle != null)
            {
                double minHeightInDots = Grid.Structure
                    .GetMinAllowedRowsHeights(
                    SelectedRowsGroup,
                    gridRowGroupHandle.IsTop ? RowsResizeDirection.Top : RowsResizeDirection.Bottom,
                    GridHandleHelper.MinAllowedCellHeightInInches)
                    .Values.Sum().InchesToDots();

                double oppositeToMinHeightInDots = 0d;

                if (gridRowGroupHandle.IsTop)
                {
                    // Above the group: use the immediately previous group, otherwise the row just
                    // before Start, unless Start is row 0.
                    PrintEngine.UDF.Ranges.ReadonlyRange oppositeRange = SelectedRowsGroup.ImmediatePrevious;
                    if (oppositeRange != null)
                    {
                        oppositeToMinHeightInDots = Grid.Structure
                            .GetMinAllowedRowsHeights(
                            oppositeRange,
                            gridRowGroupHandle.IsTop ? RowsResizeDirection.Bottom : RowsResizeDirection.Top,
                            GridHandleHelper.MinAllowedCellHeightInInches)
                            .Values.Sum().InchesToDots();
                    }
                    else if (SelectedRowsGroup.Start != 0)
                    {
                        oppositeToMinHeightInDots = Grid.Structure
                            .GetMinAllowedRowHeight(
                            SelectedRowsGroup.Start - 1,
                            !gridRowGroupHandle.IsTop ? RowsResizeDirection.Top : RowsResizeDirection.Bottom,
                            GridHandleHelper.MinAllowedCellHeightInInches)
                            .InchesToDots();
                    }
                }
                else
                { // Bottom
                    // Below the group: use the immediately next group, otherwise row End + 1,
                    // unless End is the last row.
                    PrintEngine.UDF.Ranges.ReadonlyRange oppositeRange = SelectedRowsGroup.ImmediateNext;
                    if (oppositeRange != null)
                    {
                        oppositeToMinHeightInDots = Grid.Structure
                            .GetMinAllowedRowsHeights(
                            oppositeRange,
                            !gridRowGroupHandle.IsTop ? RowsResizeDirection.Top : RowsResizeDirection.Bottom,
                            GridHandleHelper.MinAllowedCellHeightInInches)
                            .Values.Sum().InchesToDots();
                    }
                    else if (SelectedRowsGroup.End != Grid.Structure.RowCount - 1)
                    {
                        oppositeToMinHeightInDots = Grid.Structure
                            .GetMinAllowedRowHeight(
                            SelectedRowsGroup.End + 1,
                            !gridRowGroupHandle.IsTop ? RowsResizeDirection.Top : RowsResizeDirection.Bottom,
                            GridHandleHelper.MinAllowedCellHeightInInches)
                            .InchesToDots();
                    }
                }

                if (gridRowGroupHandle.Location.Y > gridRowGroupHandle.AnchorPoint.Y)
                {
                    point.Y = Math.Max(point.Y, gridRowGroupHandle.AnchorPoint.Y + minHeightInDots);
                    point.Y = Math.Min(point.Y, gridRowGroupHandle.OppositeY - oppositeToMinHeightInDots);
                }
                else if (gridRowGroupHandle.Location.Y < gridRowGroupHandle.AnchorPoint.Y)
                {
                    point.Y = Math.Min(point.Y, gridRowGroupHandle.AnchorPoint.Y - minHeightInDots);
                    point.Y = Math.Max(point.Y, gridRowGroupHandle.OppositeY + oppositeToMinHeightInDots);
                }
                else
                {
                    point.Y = gridRowGroupHandle.Location.Y;
                }
            }

            // The handle sits between column i and column i + 1. The left column keeps its minimum
            // width from AnchorPoint, its left edge, and the right column keeps its own minimum up
            // to OppositeX, its right edge. Example: with the anchor at X 100, OppositeX at 400
            // and minimums of 50 and 70, a rightward drag stays between 150 and 330.
            GridColumnHandle gridColumnHandle = handle as GridColumnHandle;
            if (gridColumnHandle != null)
            {
                double minWidthInDotsToTheLeft = Grid.Structure.GetMinAllowedColumnWidth(gridColumnHandle.ColumnIndex, GridHandleHelper.MinAllowedCellWidthInDots);
                double minWidthInDotsToTheRight = Grid.Structure.GetMinAllowedColumnWidth(gridColumnHandle.ColumnIndex + 1, GridHandleHelper.MinAllowedCellWidthInDots);

                if (gridColumnHandle.Location.X > gridColumnHandle.AnchorPoint.X)
                {
                    point.X = Math.Max(point.X, gridColumnHandle.AnchorPoint.X + minWidthInDotsToTheLeft);
                    point.X = Math.Min(point.X, gridColumnHandle.OppositeX - minWidthInDotsToTheRight);
                }
                else if (gridColumnHandle.Location.X < gridColumnHandle.AnchorPoint.X)
                {
                    point.X = Math.Min(point.X, gridColumnHandle.AnchorPoint.X - minWidthInDotsToTheLeft);
                    point.X = Math.Max(point.X, gridColumnHandle.OppositeX + minWidthInDotsToTheRight);
                }
                else
                {
                    point.X = gridColumnHandle.Location.X;
                }
            }
            return point;
        }

        #endregion
        #region Automation

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Supplies the grid-specific peer, which exposes the child shapes and the Grid
            // pattern.
            return new GridShapeAutomationPeer(this);
        }

        #endregion
        #endregion
        #region Private methods

        #region Handles

        /// <summary>
        /// Creates one handle per interior column boundary, so a grid with n columns gets n - 1
        /// handles, and it creates none when the grid has no rows. Bounds come from the structure
        /// relative to the grid, are offset by Grid.Position, and are then converted from inches to
        /// dots.
        /// </summary>
        private void CreateHeaderColumnHandles(HandleLayer layer, Color secondaryHandleColor)
        {
            if (Grid.Structure.RowCount > 0)
            {

                Rect gridTopRowBoundsInDots = Rect.Offset(
                    Grid.Structure.GetRowBounds(0),
                    Grid.Position.X,
                    Grid.Position.Y)
                    .InchesToDots();

                // Every column handle is placed at the top edge of row 0.
                double gridTopRowTopBoundInDots = gridTopRowBoundsInDots.Top;

                for (int i = 0; i < Grid.Structure.ColumnCount - 1; i++)
                {

                    Rect columnBoundsInDots = Rect.Offset(
                        Grid.Structure.GetColumnBounds(i),
                        Grid.Position.X,
                        Grid.Position.Y)
                        .InchesToDots();

                    // Right column point
                    Point columnRightPointInDots = new Point(columnBoundsInDots.X + columnBoundsInDots.Width, gridTopRowTopBoundInDots);

                    // Left column point
                    Point columnLeftPointInDots = new Point(columnBoundsInDots.X, gridTopRowTopBoundInDots);


                    // Next column bounds
                    Rect nextColumnBoundsInDots = Rect.Offset(
                        Grid.Structure.GetColumnBounds(i + 1),
                        Grid.Position.X,
                        Grid.Position.Y)
                        .InchesToDots();

                    // Right column point
                    Point nextColumnRightPointInDots = new Point(nextColumnBoundsInDots.X + nextColumnBoundsInDots.Width, gridTopRowTopBoundInDots);
                    // Location is the right edge of column i and AnchorPoint is that column's left
                    // edge; OppositeX, the right edge of column i + 1, is the outer limit
                    // Constrain uses.
                    GridColumnHandle columnHandle = new GridColumnHandle(this)
                    {
                        Location = columnRightPointInDots,
                        AnchorPoint = columnLeftPointInDots,
                        Cursor = System.Windows.Input.Cursors.SizeWE,
                        HandleColor = secondaryHandleColor,
                        Radius = Constants.HandleRadius,
                        IsLocked = IsLocked,
                        ColumnIndex = i,
                        OppositeX = nextColumnRightPointInDots.X
                    };

                    layer.Add(columnHandle);
                }

            }
        }

        #endregion
        #region Notifications

        private void AddContentShapes(GridStructure structure)
        {
            // Walks columns, then rows. A parent cell recurses into its sub-structure, so content
            // from nested structures joins this grid's own list, while leaf cells with no entity
            // are skipped.
            for (int iColumn = 0; iColumn < structure.ColumnCount; iColumn++)
            {
                for (int iRow = 0; iRow < structure.RowCount; iRow++)
                {
                    if (structure[iColumn, iRow].IsParentCell)
                    {
                        AddContentShapes(structure[iColumn, iRow].Structure);
                    }
                    else if (structure[iColumn, iRow].LabelEntity != null)
                    {
                        // The shape type comes from the cell entity's ShapeTypeId, and every new
                        // shape is announced with AddVisualToLabelEvent. A child that is itself a
                        // grid then builds its own children.
                        IShape shape = ShapeFactory.GetShape(structure[iColumn, iRow].LabelEntity.ShapeTypeId, structure[iColumn, iRow].LabelEntity, OwnerLabelNumber);                        
                        shape.CanGroupResize = false;
                        _shapes.Add(shape);
                        RaiseEvent(new RoutedEventArgs(AddVisualToLabelEvent, shape));
                        if (shape is GridShape)
                        {
                            shape.ShapeAddedToLabel();
                        }                        
                    }
                }
            }
        }
        #endregion

        #region Grid's shapes referencing

        /// <summary>
        /// Depth-first search in column-then-row order. Only the first leaf cell whose entity ==
        /// oldEntity is changed, and true is returned at once; the result is false when no cell
        /// matches. The child shapes in _shapes are not touched.
        /// </summary>
        public bool UpdateCellContentReference(GridStructure structure, EntityBase oldEntity, EntityBase newEntity)
        {
            for (int iColumn = 0; iColumn < structure.ColumnCount; iColumn++)
            {
                for (int iRow = 0; iRow < structure.RowCount; iRow++)
                {
                    if (structure[iColumn, iRow].IsParentCell)
                    {
                        if (UpdateCellContentReference(structure[iColumn, iRow].Structure, oldEntity, newEntity))
                        {
                            return true;
                        }
                    }
                    else if (structure[iColumn, iRow].LabelEntity == oldEntity)
                    {
                        structure[iColumn, iRow].LabelEntity = newEntity;
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion
        #endregion
        #region Fields

        /// <summary>
        /// Child shapes owned by this grid, filled by AddContentShapes and used for removal,
        /// opacity, redraw and automation.
        /// </summary>
        private List<IShape> _shapes = new List<IShape>();
        /// <summary>
        /// Registered as "UpdateLayout" on GridShape with bubble routing, so handlers on any
        /// ancestor element receive it.
        /// </summary>
        public static readonly RoutedEvent UpdateLayoutEvent =
            EventManager.RegisterRoutedEvent(
            "UpdateLayout",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
             typeof(GridShape));
        #endregion        
    }    
}
