using System.Collections.Generic;
using System.Windows;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Arranges label surfaces for one view type.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// The point to auto-scroll the scrollviewer control
        /// to.
        /// </summary>
        Point ScrollOffset { get; set; }

        /// <summary>
        /// Determines whether [restore scroll position].
        /// </summary>        
        bool RestoreScrollPosition { get; set; }

        /// <summary>
        ///   The type of view that we are displaying;  This allows the label to quickly
        ///   determine what Front and Back are in this display.
        /// </summary>
        EditorSurfaceViewType ViewType { get; }

        /// <summary>
        /// Gets or sets the editor surface.
        /// </summary>
        /// <value>The editor surface.</value>
        EditorSurface EditorSurface { get; set; }

        /// <summary>
        /// Calculates the extent.
        /// </summary>
        Size CalculateExtent();

        /// <summary>
        /// Calculates the label offset.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="maxChildSize">Size of the max child.</param>
        Point CalcLabelOffset( int index,
                               System.Func<Size> maxChildSize);

        /// <summary>
        /// Gets the visible children.
        /// </summary>
        /// <param name="logicalViewport">The logical viewport.</param>
        ICollection<int> GetVisibleChildren(Rect logicalViewport);

        /// <summary>
        ///   Create a label surface with the correct partinfo, design, and has a reference
        ///   to the labelsurface number.
        /// </summary>
        /// <param name="partInfo"> The partinfo that the label surface knows about. </param>
        /// <param name="design"> The design that will be linked to the label surface. </param>
        /// <param name="labelSurfaceNumber"> Sets the internal lablesurface number.  (In most cases this is the logical label number.) </param>
        /// <returns> A label surface for adding to the drawing surface. </returns>
        LabelSurface CreateLabelSurface(LabelPartInfo partInfo, Design design, int labelSurfaceNumber);

		/// <summary>
		/// Creates a new Label surface with a updated view type
		/// </summary>
		/// <param name="newViewType">New View type</param>
		void UpdateLabelSurfaceViewType(LabelSurfaceViewType newViewType);
	}
}
