namespace TORVOVO.Common.Components
{
    using System;

    /// <summary>
    /// Supplies information about category changed event
    /// </summary>
    public class CategoryChangedEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Gets or sets the category object.
        /// </summary>
        /// <value>The category object.</value>
        public string Category { get; set; }

        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryChangedEventArgs"/> object.
        /// </summary>
        public CategoryChangedEventArgs()
        {
        }

        #endregion
    }
}
