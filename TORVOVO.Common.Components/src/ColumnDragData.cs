namespace TORVOVO.Common.Components
{
    using PrintEngine.UDF.Databinding;

    /// <summary>
    /// Defines a data object that encapsulates data to be passed to the drag and drop process
    /// </summary>
    public class ColumnDragData
    {
        #region Properties

        /// <summary>
        /// Gets or sets the column title.
        /// </summary>
        /// <value>
        /// The column title.
        /// </value>
        public string ColumnTitle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic fit].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [automatic fit]; otherwise, <c>false</c>.
        /// </value>
        public bool AutoFit { get; set; }

        /// <summary>
        /// Gets or sets the data scheme.
        /// </summary>
        /// <value>
        /// The data scheme.
        /// </value>
        public UdfDataScheme DataScheme { get; set; }

        #endregion
    }
}
