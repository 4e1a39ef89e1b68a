/*
 * Draws a drag-and-drop highlight over a shape as a 2-unit outline of AdornerBounds, green when
 * DropAllowed is true and red otherwise. The outline is rotated by Rotation about the point given
 * by GetMiddleX and GetMiddleY. The constructor takes the bounds and rotation from the adorned
 * element before WPF calls OnRender.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor;

public class DragDropDecorator : Adorner
{
    public bool DropAllowed { get; set; }
    public Rect AdornerBounds { get; set; }

    //Rotation of the shape
    public double Rotation { get; set; }

    /// <summary>
    /// Leaves AdornerBounds at the default zero-size Rect and Rotation at 0 unless a caller sets
    /// them.
    /// </summary>
    public DragDropDecorator(UIElement adornedElement)
    : base(adornedElement)
    {
        DropAllowed = false;
    }

    public DragDropDecorator(UIElement adornedElement, bool dropAllowed)
        : base(adornedElement)
    {
        DropAllowed = dropAllowed;
        if (adornedElement is StackedTextShape StackedTextShape)
        {
            // Only the line under the pointer is highlighted, using the hovered line index to pick
            // one label entity; Rotation stays 0 on this path.
            AdornerBounds = StackedTextShape
                            .GetZoneContainer()
                            .LabelEntities[StackedTextShape.CurrentHoveredOverLine]
                            .GetBoundsInDots();
        }
        else
        {
            AdornerBounds = (adornedElement as ShapeBase).BoundsInDots;
            Rotation = (adornedElement as ShapeBase).Rotation;
        }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        if (DropAllowed)
        {
            // The Pop below undoes this push, so the rotation does not carry into later drawing.
            drawingContext.PushTransform(new RotateTransform(Rotation, AdornerBounds.GetMiddleX(), AdornerBounds.GetMiddleY()));
            drawingContext.DrawRectangle(null, new Pen(Brushes.Green, 2.0), AdornerBounds);
            drawingContext.Pop();
        }
        else
        {
            // User is dragging a tool to a shape, so we need to rotate its bounds for highlighting.
            drawingContext.PushTransform(new RotateTransform(Rotation, AdornerBounds.GetMiddleX(), AdornerBounds.GetMiddleY()));
            drawingContext.DrawRectangle(null, new Pen(Brushes.Red, 2.0), AdornerBounds);
            drawingContext.Pop();
        }
    }
}
