using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using PrintEngine.BarcodeLibrary;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Any tool that wants to interact with the drawing surface should implement this interface.  Rather that enumerating all the possible tools,
    /// we use an abstract interface so we can conditionally reference different (i.e. enum) tools during compile time.
    ///
    /// When the surface wants to use this tool - calls on this via the CurrentTool member.
    /// </summary>
    public interface ITool
    {
        /// <summary>
        /// Defines the anchor point for the tool during resizing (or any other operation needing an anchor).
        /// </summary>
        /// <value>The anchor point.</value>
        Point AnchorPoint { get; set; }

        /// <summary>
        /// Gets/Sets the current draw shape.
        /// </summary>
        ShapeBase CurrentDrawObject { get; set; }

        /// <summary>
        /// Determines whether or not the tool allows the current label to change.
        /// </summary>
        bool AllowCurrentLabelToChange { get; }

        /// <summary>
        /// True if the mouse down has been set.
        /// </summary>
        bool GotMouseDown { get; }

        /// <summary>
        /// Gets an object that represents the tool cursor.
        /// </summary>
        /// <returns>An object that represents the tool cursor.</returns>
        Cursor GetToolCursor();

        /// <summary>
        /// Gets an object that represents the tool cursor.
        /// </summary>
        /// <returns>An object that represents the tool cursor.</returns>
        Cursor GetToolCursor(MouseEventArgs e);

        /// <summary>
        /// Handles the mouse down.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        void OnMouseDown(MouseButtonEventArgs e);

        /// <summary>
        /// Handles the mouse move.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        void OnMouseMove(MouseEventArgs e);

        /// <summary>
        /// Handles the mouse up.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        void OnMouseUp(MouseButtonEventArgs e);

        /// <summary>
        /// Handles the mouse double click.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        void OnMouseDoubleClick(MouseButtonEventArgs e);

        /// <summary>
        /// True for tools that create shapes rather than select or edit them.
        /// </summary>
        bool IsDrawTool();

        /// <summary>
        ///   Return a shape based on its bounding box.
        /// </summary>
        IShape CreateShapeFromRect(Label label, Rect bounds);

        /// <summary>
        ///   Return a shape based on a collection of points defining the shape.
        /// </summary>
        IShape CreateShapeFromPoints(Label label, IList<Point> points);
    }
}
