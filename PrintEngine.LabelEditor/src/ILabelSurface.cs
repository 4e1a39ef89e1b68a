using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using System.Collections.Generic;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// One printable surface; it can hold several labels in line mode.
    /// </summary>
    public interface ILabelSurface
    {
        /// <summary>
        ///   Is this Label Selected
        /// </summary>
        bool IsSelected { get; }

        /// <summary>
        /// Gets the labels in this surface.
        /// </summary>
        /// <value>The labels.</value>
        IList<Label> Labels { get; }

        /// <summary>
        /// Switches the visibility of the copies spinner on this surface.
        /// </summary>
        bool ShowLabelCopiesSpinControl { get; set; }

        ///<summary>
        /// check for currentLabel and all label before it for overlap, And set corresponding isWashedOut property
        ///</summary>
        void SetPrintableVisual();

        /// <summary>
        /// Label surface number.
        /// </summary>
        int LabelSurfaceNumber { get; }

        /// <summary>
        /// CanMoveToPreviousElement will tell if there are any elements on any the labels
        /// behind the current label.
        /// </summary>
        /// <param name="currentLabel"> CurrentLabel</param>
        /// <returns>true if there are elements behind currentLabel </returns>
        bool CanMoveToPreviousElement(Label currentLabel);

        /// <summary>
        /// MoveToPreviousElement will try to open a RichTextbox containing editable items
        /// on a label for editing if there is one behind us.
        ///
        /// If not, MoveToPreviouslement will return false.
        ///
        /// If a text or barcode element is behind us in the current label, MoveToPreviousElement
        /// will open the RTF that contains the item for editing.
        ///
        /// If we are in LineMode we will look between all labels on a LabelSurface.
        /// </summary>
        /// <param name="currentLabel"> CurrentLabel</param>
        /// <returns></returns>
        bool MoveToPreviousElement(Label currentLabel);

        /// <summary>
        ///   Returns the next label following parameter label.
        /// </summary>
        /// <param name="current">Reference Label.</param>
        /// <returns>Next label.</returns>
        Label GetNextLabel(Label current);

        /// <summary>
        ///  Returns the next previous label to the paramerter label
        ///  or the last label on the previous label surface.
        /// </summary>
        /// <param name="current">Reference Label.</param>
        /// <param name="includePreviousLabelSurface">If set we look on the previous label surface</param>
        /// <returns>Previous Label.</returns>
        Label GetPreviousLabel(Label current, bool includePreviousLabelSurface);

        /// <summary>
        /// Puts the copies spinner into edit mode.
        /// </summary>
        void OpenCopiesSpinControlForEditing();
    }
}
