using System.Collections.Generic;
using System.Windows;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// A preview shape is a shape that temporarily resized or rotates a shape
    /// to give the user a quick preview of what the new size will look like.
    /// When the user releases the mouse, this shape will remember how the underlying
    /// shape was resized.
    /// </summary>
    public interface IShapePreview
    {
        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position of the shape.</value>
        Point Position { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height of the shape.</value>
        double Height { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width of the shape.</value>
        double Width { get; set; }

        /// <summary>
        /// Gets or sets the border thickness.
        /// </summary>
        /// <value>The border thickness.</value>
        double BorderThickness { get; set; }

        /// <summary>
        /// Gets the bounds.
        /// </summary>
        /// <value>The bounds of the shape.</value>
        Rect Bounds { get; }

        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        /// <value>The rotation of the shape.</value>
        double Rotation { get; set; }

        /// <summary>
        /// Gets the rotated bounds.
        /// </summary>
        /// <value>The rotated bounds of the shape.</value>
        Rect RotatedBounds { get; }

        /// <summary>
        /// Gets the points to draw the shape preview object.
        /// </summary>
        /// <value>Collection of points.</value>
        IList<Point> Points { get; }

        /// <summary>
        /// Gets or sets the label entity.
        /// </summary>
        /// <value>The current label entity.</value>
        EntityBase LabelEntity { get; set; }

        /// <summary>
        /// Gets or sets the original shape the preview is using.
        /// </summary>
        IShape OriginalShape { get; set; }

        /// <summary>
        /// Whether the shape is rotated or not.
        /// </summary>
        bool IsRotated { get; }


        /// <summary>
        /// Anchor and resized edge values used to align the preview against its original shape.
        /// </summary>
        Point alignmentAnchor { get; set; }

        double resizedAnchorTop { get; set; }

        double resizedAnchorLeft { get; set; }

        double resizedAnchorRight { get; set; }

        double resizedAnchorBottom { get; set; }

        /// <summary>
        /// Draws the preview shape based on the current situation.
        /// </summary>
        void Draw();

        /// <summary>
        /// Draws the preview shape based on the current situation.
        /// </summary>
        void Draw(SyranexDrawingContext drawingContext);

        /// <summary>
        /// Resizes the specified resize X.
        /// </summary>
        /// <param name="resizeX">Resize X.</param>
        /// <param name="resizeY">Resize Y.</param>
        /// <param name="anchorPoint">Anchor Point.</param>
        void Resize(double resizeX, double resizeY, Point anchorPoint);

        /// <summary>
        /// Sets the initial state.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        void SetInitialState(Point position, double width, double height);

        /// <summary>
        /// Moves the specified position.
        /// </summary>
        /// <param name="position">The position.</param>
        void Move(Point position);

        /// <summary>
        /// Offsets the preview.
        /// </summary>
        /// <param name="offsetX">The offset X.</param>
        /// <param name="offsetY">The offset Y.</param>
        void OffsetPreview(double offsetX, double offsetY);

        /// <summary>
        /// Updates the position.
        /// </summary>
        /// <param name="handleTag">The Handle tag.</param>
        /// <param name="thePoint">The point.</param>
        void UpdatePosition(object handleTag, Point thePoint);

        /// <summary>
        /// Clones the label entity into the shape.
        /// </summary>
        /// <param name="shape">The shape.</param>
        void CloneLabelEntity(IShape shape);
    }
}
