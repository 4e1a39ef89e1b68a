using PrintEngine.UDF;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Custom interface for stacked text
    /// </summary>
    public interface IStackedTextShape : IShapeContainer, IShape
    {
        /// <summary>
        /// Get the current line  (editor box) currently open or -1 if there is
        /// no Editor open.
        /// </summary>
        int CurrentLineOpenForEditing { get; }

        /// <summary>
        /// Gets or sets color of the dashed line.
        /// </summary>
        /// <value>The color of the dashed line.</value>
        Color DashedLineColor { get; set; }

        /// <summary>
        /// Get the number of the last wrie mark line.
        /// </summary>
        /// <value>The number of the last wrie mark line.</value>
        int LastWiremarkLineNumber { get; }

        /// <summary>
        /// List of all selected line numbers IE: for AutoSizeText to fill.
        /// </summary>
        /// <value>List of selected line number.</value>
        IEnumerable<int> SelectedLineNumbers { get; }

        /// <summary>
        /// Gets the parent zone.
        /// </summary>
        /// <value>The parent zone.</value>
        ZoneItem ParentZone { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is wiremark mode.
        /// </summary>
        /// <value><c>true</c> if this instance is wiremark mode; otherwise, <c>false</c>.</value>
        bool IsWiremarkMode { get; }

        /// <summary>
        /// Gets the vertical alignment.
        /// </summary>
        /// <value>The vertical alignment.</value>
        VerticalAlignment VerticalAlignment { get; }

        /// <summary>
        /// Automatically sizes text to fit print zone.
        /// </summary>
        void AutoSizeTextToFitPrintZone();

        /// <summary>
        /// Updates the wire mark text.
        /// </summary>
        void UpdateWireMarkText();

        /// <summary>
        ///   Gets all the entities for label objects without wiremark duplicates.
        /// </summary>
        IEnumerable<EntityBase> GetLabelObjectsWithoutWiremarkDuplicates();

        /// <summary>
        /// Gets all the shapes that contain text shapes. This will ignore the wiremark shapes.
        /// </summary>
        /// <returns>Returns the shapes.</returns>
        IEnumerable<IShape> GetTextShapesWithoutWiremarkDuplicates();

        /// <summary>
        /// Gets the zone container.
        /// </summary>
        ZoneContainerEntity GetZoneContainer();

        /// <summary>
        /// With doNotOpenDataBoundText set, data-bound lines are not opened; a null
        /// isEditingTemplate leaves the choice to the implementation.
        /// </summary>
        bool OpenForEditing(Point openPosition, bool doNotOpenDataBoundText, bool? isEditingTemplate = null);

        /// <summary>
        /// Opens the first line for editing.
        /// </summary>
        void OpenFirstLineForEdit(bool? isEditingTemplate = null);

        /// <summary>
        /// Sizes the length to fit the given text shape.
        /// </summary>
        bool SizeLengthToFitTextShape(RichTextShape shape, Size newTextSize);

        /// <summary>
        /// Sizes the length to fit the content.
        /// </summary>
        bool SizeLengthToFitContent();

        /// <summary>
        /// Increases the length and adds a line.
        /// </summary>
        bool IncreaseLengthAndAddLine();

        /// <summary>
        /// Updates the length.
        /// </summary>
        bool UpdateLength(double value, bool pushUndoItem);
    }
}
