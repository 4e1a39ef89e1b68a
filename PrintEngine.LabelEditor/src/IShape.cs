using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Core shape contract linking a UDF entity to its visual, its selection handles and editing.
    /// </summary>
    public interface IShape : IDisposable
    {
        /// <summary>
        ///   Returns the Underlying UDF Label Entity.
        /// </summary>
        EntityBase LabelEntity { get; }

        /// <summary>
        ///   Is this shape currently selected.
        /// </summary>
        bool IsSelected { get; }

        /// <summary>
        ///   Which label does this shape belong to.
        /// </summary>
        int OwnerLabelNumber { get; }

        /// <summary>
        /// Can this object be moved by a user drag operation.
        /// </summary>
        bool CanMove { get; set; }

        /// <summary>
        /// Can entity be printed to the device.
        /// </summary>
        bool CanPrint { get; }

        /// <summary>
        ///   Can this entity be selected.
        /// </summary>
        bool CanSelect { get; }

        /// <summary>
        /// Defines how the object is resized.
        /// </summary>
        ResizeHandleType ResizePattern { get; }

        /// <summary>
        /// Stores the mouse down tool for managing the state while the mouse is down.
        /// </summary>
        Guid MouseDownTool { get; set; }

        /// <summary>
        ///   Return the bounds of the shape comptued on the non-rotated values.
        /// </summary>
        Rect BoundsInDots { get; }

        /// <summary>
        ///   Return the bounds of the rotated shape
        /// </summary>
        Rect RotatedBoundsInDots { get; }

        /// <summary>
        /// The same bounds expressed in inches.
        /// </summary>
        Rect BoundsInInches { get; }

        /// <summary>
        /// Rotated bounds in inches.
        /// </summary>
        Rect RotatedBoundsInInches { get; }

        /// <summary>
        ///   If this shape is in a collection, and is selected those other child
        ///   shapes are put in this collection.
        /// </summary>
        IShapeContainer ParentGroup { get; set; }

        /// <summary>
        ///   Points at the shape being used in the rotation handle.
        /// </summary>
        SelectionShape SelectionGroup { get; set; }

        /// <summary>
        ///   The Tool Identifier for this shape.  That is the type that created
        ///   this entity.
        /// </summary>
        Guid ConfigTypeId { get; }

        /// <summary>
        ///   Gets or sets the rotation of the shape.
        /// </summary>
        double Rotation { get; set; }

        /// <summary>
        /// True if the shape is open for editing.  For RichText this means blinking cursor.
        /// </summary>
        bool IsOpenForEditing { get; }

        /// <summary>
        /// Indicates whether this shape has mult-state information that would support
        /// some sort of editor.
        /// </summary>
        bool CanOpenForEditing { get; set; }

        /// <summary>
        ///   Use this method to prevent shapes from being rotated
        ///   if they should not.
        /// </summary>
        bool CanRotate { get; set; }

        /// <summary>
        ///   Use this property to prevent shapes from being resized.  (for example two barcodes.)
        /// </summary>
        bool CanGroupResize { get; set; }

        /// <summary>
        ///   If a shape class supports this function, then the ShapeManager
        ///   can potentially ask the shape to update from anothe source.
        /// </summary>
        bool CanDataBind { get; }

        /// <summary>
        ///  Get whether the shape is locked or not.
        /// </summary>
        bool IsLocked { get; set; }

        /// <summary>
        ///   The Handle color to be drawn for object handles.
        /// </summary>
        Color HandleColor { get; set; }

        /// <summary>
        ///   The Handle fill to be drawn for object handles.
        /// </summary>
        Color SecondaryHandleColor { get; set; }

        /// <summary>
        ///  Primary Color of Selection shape outline.
        /// </summary>
        Color SelectionPrimaryColor { get; set; }

        /// <summary>
        /// Secondary Color of Selection shape outline.
        /// </summary>
        Color SelectionSecondaryColor { get; set; }

        /// <summary>
        /// Show the bounds handles on this shape.  Set to false to hide.
        /// </summary>
        bool ShowBoundsHandles { get; set; }

        /// <summary>
        ///   Returns the point in real coordinates where the user clicked to select this element.
        /// </summary>
        Point? SelectionPoint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if previously seleccted shapes can be shape of current selection.
        /// </summary>
        bool AllowReselection { get; set; }

        /// <summary>
        ///   Is this shape drawn in a region on the label.
        /// </summary>
        Region Region { get; set; }

        /// <summary>
        ///   Draws the shape.
        /// </summary>
        void Draw();

        /// <summary>
        ///   Put the shape into its selected state.  Draws Handles around the shape in the overlay
        ///   canvas.   This method is not virtual. ShapeBase draws the selection handles.  However
        ///   some classes need to create custom selection behavior.   For that class set the rubberband
        ///   decorator for those classes.   For those classes that needs to draw their own Handles,
        ///   set:
        ///   1) CreateOwnSelectionHandles to true.
        ///   2) Set the DrawSelection method, and draw the Handles there.
        ///   3) Set the DeselectShape method to undraw the handles.
        /// </summary>
        void Select();

        /// <summary>
        ///   Deselects the shape.  Pulls the handles from the overlay canvas.
        /// </summary>
        void Deselect();

        /// <summary>
        ///   Position the handles and selecting box based on the current shape
        ///   layout and position.   Move the shape by dx and dy - using a combination
        ///   of movement values and snapping rules.
        ///
        ///   The delta reflects the change to the shape's previousposition and not a global point snapped to the grid.
        /// </summary>
        void MoveAndDrawHandles();

        /// <summary>
        ///   Used for determine whether an entity can be opened for editing.
        ///   Not all entities support shape editing.  For example.  There is no shape
        ///   for editing simple non-rich-text.
        /// </summary>
        bool OpenForEditing();

        /// <summary>
        ///   Same as OpenForEditing, but setting the position of the open for editing.
        /// </summary>
        /// <param name="openPosition">The open position, in DIPS.</param>
        bool OpenForEditing(Point openPosition);

        /// <summary>
        /// Before a shape is put into editing mode.  Notify it to
        /// closeEditing.
        /// </summary>
        void CloseEditing();

        /// <summary>
        /// Close the editing mode, passing a flag to indicate
        /// whether we should commit the changes (or discard them).
        /// </summary>
        void CloseEditing(bool commitChanges);

        /// <summary>
        /// Commits all the editing changes in the shape (if any were made).
        /// </summary>
        void CommitEditingChanges();

        /// <summary>
        /// Cancels all the editing changes made (if any) and resets the shape to previous state.
        /// </summary>
        void CancelEditingChanges();

        /// <summary>
        /// Move the element based upon the current HandleType
        /// </summary>
        void MoveShape(Point startPosition, bool preserveIsTemplate);

        /// <summary>
        /// Set the actual shape size based on the new size.
        /// </summary>
        /// <param name="size">New size without regard to scales and zooms.</param>
        void SetShapeSize(Size size);

        /// <summary>
        /// Resizes the specified element based on a horizontal factor and vertical factor.
        /// This method shall only set the LayoutTransform property on the element.
        /// </summary>
        /// <param name="horizontalFactor">  Factor to resize horizontally.</param>
        /// <param name="verticalFactor"> Factor to resize vertically.</param>
        /// <param name="anchorPoint"> The point at which to stretch against. </param>
        void ResizeShape( double  horizontalFactor,
                          double verticalFactor,
                          Point anchorPoint,
                          IShapePreview shapePreview);

        /// <summary>
        /// Resizes the specified element based on a horizontal factor and vertical factor.
        /// This method shall only set the LayoutTransform property on the element.
        /// </summary>
        /// <param name="horizontalFactor">  Factor to resize horizontally.</param>
        /// <param name="verticalFactor"> Factor to resize vertically.</param>
        /// <param name="anchorPoint"> The point at which to stretch against. </param>
        void ResizeShape( double  horizontalFactor,
                          double verticalFactor,
                          Point anchorPoint,
                          ResizeType sizeType);


        /// <summary>
        /// Uniform scale; a factor of 1 leaves the size unchanged.
        /// </summary>
        void ScaleShape(double scaleFactor);

        /// <summary>
        /// Based on selection and the entity color, this gets the color to be drawn.
        /// </summary>
        /// <param name="entityColor"> The base color of the entity. </param>
        /// <returns> The color to be drawn. </returns>
        Color GetDrawColor(Color entityColor);

        /// <summary>
        /// True if this shape needs to auto update.  (I.E. It is databound.)
        /// </summary>
        bool IsValidDataBoundObject { get; }

        /// <summary>
        ///   Does this shape contain linking data that tells us whether it belongs in a collection of
        ///   LinkEntities that need to be updated.
        /// </summary>
        bool IsLinkedObject { get; }

        /// <summary>
        /// Returns the shape hit at the point, which may be a child, or null if nothing is hit.
        /// </summary>
        IShape HitTestInShape(Point hitPoint);

        /// <summary>
        /// Rotates the element to a given rotation angle.
        /// </summary>
        /// <param name="degrees">Degrees to rotate the element.</param>
        void Rotate(double degrees);

        /// <summary>
        /// Does this shape contain the given labelenty Id
        /// </summary>
        /// <param name="labelEntityId">Label Entity Id to check for</param>
        bool ContainsLabelEntityId(Guid labelEntityId);

        /// <summary>
        /// Does this shape contain the given labelenty
        /// </summary>
        /// <param name="labelEntity">Label Entity to check for</param>
        bool ContainsLabelEntity(EntityBase labelEntity);

        /// <summary>
        /// Called by the UDF whenever the entity for this shape has changed.  This breaks
        /// the strict MVC associating, but is necessary to prevent the removal of UDF entities
        /// from the main UDF when changing units.
        /// </summary>
        void OnLabelEntityPropertyChanged();

        /// <summary>
        /// Gets all the label objects assocated with the current shape.
        /// </summary>
        /// <returns></returns>
        IEnumerable<EntityBase> GetLabelObjects();

        /// <summary>
        /// Adds or sets the parent before the shape is made visible.
        /// </summary>
        void ShapeAddedToLabel();

        /// <summary>
        /// Dispose and release all the inner items.
        /// </summary>
        void ShapeRemovingFromLabel();

        /// <summary>
        /// sets opacity of the underlying visual
        /// </summary>
        /// <param name="opacity"></param>
        void SetOpacity(double opacity);

        /// <summary>
        /// Invalidate the selection outline for a shape.
        /// </summary>
        void InvalidateSelectionOutline();

        /// <summary>
        /// All entities linking needs to be wrapped with this method.
        /// </summary>
        void OnMovingStarted();

        /// <summary>
        /// All entities linking needs to be wrapped with this method.
        /// </summary>
        void OnMovingFinished();

        /// <summary>
        /// Raise the deselection request events.
        /// </summary>
        void RaiseDeselectionRequest();

        /// <summary>
        /// Raise the selection request events.
        /// </summary>
        void RaiseSelectionRequest();

        /// <summary>
        /// Raise the request to push a history item
        /// </summary>
        void RaisePushHistoryItemEvent(IHistoryItem item);

        /// <summary>
        /// Notify a changed property.
        /// </summary>
        /// <param name="propName"> Name of the property. </param>
        void NotifyProperty(string propName);
    }
}
