namespace TORVOVO.Common.Components
{
    using System;

    using TORVOVO.Common.DataModel;

    /// <summary>
    /// Supplies information about category item changed event
    /// </summary>
    public class CategoryItemChangedEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Gets or sets the category object.
        /// </summary>
        /// <value>The category object.</value>
        public FileMetadata CategoryItem { get; set; }

        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryItemChangedEventArgs"/> object.
        /// </summary>
        public CategoryItemChangedEventArgs()
        {
        }

        #endregion
    }
}
