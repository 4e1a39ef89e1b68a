using System.Collections.Generic;
using System.Windows.Input;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///   Defines a group of shapes.  Not necessarily an N to M grid. Used for
    ///   stacked text for example.
    /// </summary>
    public interface IShapeContainer : IShape
    {
        /// <summary>
        /// Raises a routed event from the container (RichTextShape asks its container for an edit
        /// box this way).
        /// </summary>
        void RaiseEvent(System.Windows.RoutedEventArgs e);

        /// <summary>
        ///   Return all the shapes in thie group.
        /// </summary>
        IList<IShape> Shapes { get; }

        /// <summary>
        /// Get and set the ZoneId for this shape container.
        /// </summary>
        System.Guid ZoneId { get; set; }

        /// <summary>
        ///   Notify a shape holder that it should handle a key press.
        /// </summary>
        /// <param name="e"> KeyEventArgs that describe the keys pressed. </param>
        void HandleKeyPress(KeyEventArgs e);

        /// <summary>
        /// Position any shapes that need to be reordered in a shape collection
        /// integrals.
        /// </summary>
        /// <param name="shape">Shape to add</param>
        void AddShape(IShape shape);

        /// <summary>
        /// Position any shapes that need to be reordered in a shape collection
        /// integrals.
        /// </summary>
        /// <param name="shape">Shape to remove</param>
        void RemoveShape(IShape shape);

        /// <summary>
        /// Identifies whether the shape container has a value or is empty.
        /// </summary>
        /// <returns>True if not empty, False if the stacked text shape contains value.</returns>
        bool HasValue();

        /// <summary>
        /// Position any shapes that need to be reordered in a shape collection
        /// integrals.
        /// </summary>
        /// <param name="theShape">Shape to position</param>
        void ArrangeShape(IShape theShape);

        /// <summary>
        /// Raise the deselection request events for the specified shape.
        /// </summary>
        /// <param name="shape">The shape to be deselected.</param>
        void RaiseDeselectionRequest(IShape shape);

        /// <summary>
        /// Raise the selection request events for the specified shape;
        /// </summary>
        /// <param name="shape">The shape to be selected.</param>
        void RaiseSelectionRequest(IShape shape);
    }
}
