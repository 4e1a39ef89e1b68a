using System.Collections.Generic;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Represents an event that can occur when the visible label surfaces change.
    /// </summary>
    public class VisibleLabelSurfacesChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets the visible label surface indices.
        /// </summary>
        public ICollection<int> VisibleItemIndices { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisibleLabelSurfacesChangedEventArgs"/> class.
        /// </summary>
        /// <param name="visibleItemIndices"></param>
        public VisibleLabelSurfacesChangedEventArgs(ICollection<int> visibleItemIndices)
            : base()
        {
            // The collection reference is kept, not copied, so later changes by the raiser show
            // through to handlers. An empty collection means no surface index is listed.
            this.VisibleItemIndices = visibleItemIndices;
        }
    }
}
