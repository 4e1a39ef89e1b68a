/*
 * Groups the currently selected shapes so that a multiple selection can be handled as one. Members
 * are linked through their SelectionGroup rather than a parent relation, and the group itself
 * never carries a label entity. Handles exist only for a multiple selection; a single selected
 * shape keeps its own handles.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Shape used for selection of one or more multiple sub-shapes.
    /// </summary>
    public class SelectionShape : ShapeGroupBase
    {
        #region Constructor

        public bool IsMultipleShapeSelection => Shapes.Count > 1;

        public SelectionShape(UDF.EntityBase entity, int labelNumber)
            : base(entity, labelNumber)
        {
            // A non-null entity throws ArgumentException; only null is accepted.
            if (entity != null)
            {
                throw new ArgumentException("SelectionShape should not have a label entity", nameof(entity));
            }
        }
        #endregion

        public override void AddShape(IShape shape)
        {
            if (!Shapes.Contains(shape))
            {
                Shapes.Add(shape);
                InvalidateMeasure();
            }
            // SelectionGroup is set even when the shape was already a member, and duplicates are
            // not added again.
            shape.SelectionGroup = this;
        }

        public override void RemoveShape(IShape shape)
        {
            if (Shapes.Contains(shape))
            {
                Shapes.Remove(shape);
                InvalidateMeasure();
            }
            shape.SelectionGroup = null;
        }

        protected override void CreateHandles(Color handleColor, Color secondaryHandleColor)
        {
            // With no shapes nothing happens, so existing handles are not removed here.
            if (Shapes.Count > 0)
            {
                //Stacked Text does not support multi type selection and Resize operation
                if (Shapes.Any(x => x.ParentGroup is StackedTextShape) || (Shapes[0] is StackedTextShape))
                {
                    return;
                }

                if (IsMultipleShapeSelection)
                {
                    base.CreateHandles(handleColor, secondaryHandleColor);
                }
                else
                {
                    // A single member creates its own handles, so the group clears its own.
                    DeleteHandles();
                }
            }
        }

        public void DisableResizing()
        {
            // This only acts for a multiple selection, the one case where group handles exist.
            if (IsMultipleShapeSelection)
            {
                DisableResizingHandles();
            }
        }

        public override void InvalidateSelectionOutline()
        {
            base.InvalidateSelectionOutline();
            foreach (IShape child in this.Shapes)
            {
                child.InvalidateSelectionOutline();
            }
        }
    }
}
