/*
 * Base shape for containers that hold child shapes and act as one unit on the design surface.
 * AddShape and RemoveShape keep the child list free of duplicates, set each child's ParentGroup,
 * and invalidate layout and rendering. Aggregate properties are derived from the children on every
 * read: bounds are the union of rotated child bounds, the container is locked if any child is
 * locked, and it can move or be selected only if every child allows it. When selected on its own,
 * it places eight resize handles on its bounds, limited by its children's group-resize and
 * aspect-ratio settings.
 */
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor
{
    public class ShapeContainerBase : ShapeBase, IShapeContainer
    {
        /// <summary>
        /// Registered in the static constructor with a default of Guid.Empty.
        /// </summary>
        public static readonly DependencyProperty ZoneIdProperty;

        public Guid ZoneId
        {
            get => (Guid)GetValue(ZoneIdProperty);
            set => SetValue(ZoneIdProperty, value);
        }

        /// <summary>
        /// Returns the live list itself, so adding through it directly skips the ParentGroup update
        /// and invalidation that AddShape performs.
        /// </summary>
        public IList<IShape> Shapes => m_shapes;

        public override Rect BoundsInInches
        {
            get
            {
                // Rect.Empty is the identity for Union, so with no children the result stays
                // Empty.
                Rect boundsInInches = Rect.Empty;

                foreach (IShape child in Shapes)
                {
                    boundsInInches.Union(child.RotatedBoundsInInches);
                }

                return boundsInInches;
            }
        }

        public override bool IsLocked
        {
            get
            {
                bool locked = false;

                // Children must derive from ShapeBase for this cast. One locked child locks the
                // whole container, and an empty container is unlocked.
                foreach (IShape child in Shapes)
                {
                    if (((ShapeBase)child).IsLocked)
                    {
                        locked = true;
                    }
                }

                return locked;
            }
        }

        public override bool CanMove
        {
            get
            {
                bool canMove = true;

                // Every child must allow moving, and an empty container can move.
                foreach (IShape child in Shapes)
                {
                    if (!((ShapeBase)child).CanMove)
                    {
                        canMove = false;
                    }
                }

                return canMove;
            }
        }

        public override bool CanSelect
        {
            get
            {
                // Stops at the first child that cannot be selected; an empty container is
                // selectable.
                foreach (IShape child in Shapes)
                {
                    if(!((ShapeBase)child).CanSelect)
                    {
                        return false;
                    }    
                }
                return true;
            }
        }

        public override bool IsLinkedObject
        {
            get
            {
                bool result = false;
                // Checks the entities from all children and stops at the first one the Region
                // reports as linked.
                foreach (EntityBase udfObject in this.GetLabelObjects())
                {
                    if (Region.IsLabelEntityLinked(udfObject))
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
        }

        static ShapeContainerBase()
        {
            ZoneIdProperty =  DependencyProperty.Register("ZoneId", typeof(Guid), typeof(ShapeContainerBase), new PropertyMetadata(Guid.Empty));
        }

        #region Constructors

        private List<IShape> m_shapes = new List<IShape>();

        public ShapeContainerBase(UDF.EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber) { }

        #endregion

        #region Methods

        protected override void CreateHandles(Color handleColor, Color secondaryHandleColor)
        {
            DeleteHandles();

            // CanGroupResize is the AND of every child's flag. It is recomputed before the
            // selection checks, so it stays current even when no handles are made. For
            // maintainAspectRatio, the last child holding an EntityWithDynamicProperties decides
            // the value.
            bool maintainAspectRatio = false;
            CanGroupResize = true;
            for (int i = 0; i < Shapes.Count; i++)
            {
                CanGroupResize &= Shapes[i].CanGroupResize;
                if (Shapes[i].LabelEntity is EntityWithDynamicProperties)
                {
                    maintainAspectRatio = Shapes[i].LabelEntity.IsMaintainAspectRatio();
                }
            }

            if (!IsSelected)
            {
                return;
            }

            if (ParentGroup != null)
            {
                return;
            }

            if(SelectionGroup != null && SelectionGroup.IsMultipleShapeSelection)
            {
                return;
            }

            // Handles are laid on the container bounds in dots: four corners, then the midpoint of
            // each edge, each paired with its opposite point. For bounds with X 10 and Width 40,
            // centerX is 30.
            Rect bounds = this.BoundsInDots;
            double centerX = bounds.X + bounds.Width / 2;
            double centerY = bounds.Y + bounds.Height / 2;

            RotateTransform rotation = new RotateTransform(0, centerX, centerY);
            bounds = rotation.TransformBounds(bounds);
            // Cursors are chosen for an unrotated handle under the editor surface's current view
            // rotation.
            double viewRotation = GetEditorSurface().LabelViewRotation;

            HandleLayer handleLayer = HandleLayer.GetHandleLayer(this);
            if (handleLayer == null)
            {
                return;
            }
            System.Windows.Input.Cursor horizontalCursor = ShapeBase.GetHandleCursor(HandleType.TopLeft, 0, viewRotation);            
            handleLayer.Add(CreateHandle(bounds.TopLeft, bounds.BottomRight, HandleType.TopLeft, horizontalCursor, handleColor));

            System.Windows.Input.Cursor horizontalCursor1 = ShapeBase.GetHandleCursor(HandleType.BottomRight, 0, viewRotation);
            handleLayer.Add(CreateHandle(bounds.BottomRight, bounds.TopLeft, HandleType.BottomRight, horizontalCursor1, handleColor));

            System.Windows.Input.Cursor horizontalCursor2 = ShapeBase.GetHandleCursor(HandleType.TopRight, 0, viewRotation);
            handleLayer.Add(CreateHandle(bounds.TopRight, bounds.BottomLeft, HandleType.TopRight, horizontalCursor2, handleColor));

            System.Windows.Input.Cursor horizontalCursor3 = ShapeBase.GetHandleCursor(HandleType.BottomLeft, 0, viewRotation);
            handleLayer.Add(CreateHandle(bounds.BottomLeft, bounds.TopRight, HandleType.BottomLeft, horizontalCursor3, handleColor));

            System.Windows.Input.Cursor horizontalCursor4 = ShapeBase.GetHandleCursor(HandleType.TopCenter, 0, viewRotation);
            handleLayer.Add(CreateHandle(new Point(centerX, bounds.Top), new Point(centerX, bounds.Bottom), HandleType.TopCenter, horizontalCursor4, handleColor));

            System.Windows.Input.Cursor horizontalCursor5 = ShapeBase.GetHandleCursor(HandleType.BottomCenter, 0, viewRotation);
            handleLayer.Add(CreateHandle(new Point(centerX, bounds.Bottom), new Point(centerX, bounds.Top), HandleType.BottomCenter, horizontalCursor5, handleColor));

            System.Windows.Input.Cursor horizontalCursor6 = ShapeBase.GetHandleCursor(HandleType.CenterLeft, 0, viewRotation);
            handleLayer.Add(CreateHandle(new Point(bounds.Left, centerY), new Point(bounds.Right, centerY), HandleType.CenterLeft, horizontalCursor6, handleColor));

            System.Windows.Input.Cursor horizontalCursor7 = ShapeBase.GetHandleCursor(HandleType.CenterRight, 0, viewRotation);
            handleLayer.Add(CreateHandle(new Point(bounds.Right, centerY), new Point(bounds.Left, centerY), HandleType.CenterRight, horizontalCursor7, handleColor));

            // Settings go to every adorner on the layer for this shape, each cast to HandleBase.
            // Resizing follows CanGroupResize; when the aspect ratio is kept, every handle keeps
            // the ratio, and Horizontal or Vertical handles cannot resize at all.
            Adorner[] adorners = handleLayer.GetAdorners(this);
            if (adorners != null)
            {
                foreach (HandleBase handle in adorners.Cast<HandleBase>())
                {
                    handle.AllowResize = CanGroupResize;
                    if(maintainAspectRatio)
                    {
                        handle.KeepAspectRatio = true;
                        if(handle is Horizontal || handle is Vertical)
                        {
                            handle.AllowResize = false;
                        }
                    }                   
                }
            }
        }

        protected override Size MeasureCore(Size availableSize)
        {
            // An empty container measures as zero size rather than deferring to the base.
            if (Shapes.Count == 0)
            {
                return new Size(0, 0);
            }

            return base.MeasureCore(availableSize);
        }

        /// <summary>
        /// Does nothing here; derived containers may override it.
        /// </summary>
        public virtual void HandleKeyPress(KeyEventArgs e)
        {

        }

        /// <summary>
        /// Collects the entities of all children by calling each child's own GetLabelObjects, so
        /// nested containers are flattened; the capacity is only a starting size.
        /// </summary>
        public override IEnumerable<UDF.EntityBase> GetLabelObjects()
        {
            List<UDF.EntityBase> labelObjects = new List<UDF.EntityBase>(Shapes.Count);
            foreach (IShape shape in Shapes)
            {
                labelObjects.AddRange(shape.GetLabelObjects());
            }
            return labelObjects;
        }

        #region IShapeGroup Implementation

        public virtual void AddShape(IShape shape)
        {
            if (!Shapes.Contains(shape))
            {
                Shapes.Add(shape);
                InvalidateMeasure();
                InvalidateVisual();
            }
            // ParentGroup is set even when the shape was already present.
            shape.ParentGroup = this;
        }

        public virtual void RemoveShape(IShape shape)
        {
            if (Shapes.Contains(shape))
            {
                Shapes.Remove(shape);
                InvalidateMeasure();
                InvalidateVisual();
            }
            shape.ParentGroup = null;
        }

        /// <summary>
        /// The search stops at the first child that reports the id, and the result is false when
        /// there are no children.
        /// </summary>
        public override bool ContainsLabelEntityId(Guid labelEntityId)
        {
            bool containsId = false;

            foreach (IShape child in Shapes)
            {
                if (containsId)
                {
                    break;
                }

                containsId = child.ContainsLabelEntityId(labelEntityId);
            }

            return containsId;
        }

        public override bool ContainsLabelEntity(UDF.EntityBase labelEntity)
        {
            bool containsLabelEntity = false;

            foreach (IShape child in Shapes)
            {
                if (containsLabelEntity)
                {
                    break;
                }

                containsLabelEntity = child.ContainsLabelEntity(labelEntity);
            }

            return containsLabelEntity;
        }

        /// <summary>
        /// True if any child implementing ISupportText has a value; other children are ignored, and
        /// an empty container returns false.
        /// </summary>
        public bool HasValue()
        {
            bool result =false;
            foreach (IShape shape in Shapes)
            {
                ISupportText textShape = shape as ISupportText;
                if(textShape != null)
                {
                    result |= textShape.HasValue();
                }
            }
            return result;
        }

        public virtual void ArrangeShape(IShape theShape)
        {

        }

        /// <summary>
        /// The shape is passed as the routed event's source.
        /// </summary>
        public virtual void RaiseDeselectionRequest(IShape shape)
        {
            RaiseEvent(new RoutedEventArgs(RequestDeselectionEvent, shape));
        }

        public virtual void RaiseSelectionRequest(IShape shape)
        {
            RaiseEvent(new RoutedEventArgs(RequestSelectionEvent, shape));
        }

        #endregion

        private bool IsAnyShapeInGroupRotated()
        {
            bool result = false;
            foreach (IShape shape in Shapes)
            {
                if (shape.Rotation != 0)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        #endregion
    }
}
