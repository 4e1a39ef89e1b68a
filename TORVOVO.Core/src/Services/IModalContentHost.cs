using TORVOVO.Core.Controls;

namespace TORVOVO.Core.Services
{
    /// <summary>
    /// Interface for a model view dialog host that contains content.
    /// </summary>
    public interface IModalContentHost
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        string Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show dialog].
        /// </summary>
        /// <value><c>null</c> if [show dialog] contains no value, <c>true</c> if [show dialog]; otherwise, <c>false</c>.</value>
        bool? DialogResult { get; set; }

        /// <summary>
        /// Occurs when closing, and allows a caller to cancel the operation.
        /// </summary>
        event System.ComponentModel.CancelEventHandler Closing;

        /// <summary>
        /// Clears the content by setting content to null.
        /// </summary>
        void ClearContent();
    }
}
