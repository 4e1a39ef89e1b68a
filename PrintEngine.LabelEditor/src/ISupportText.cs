namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Shared contract for shapes that carry a text-like value.
    /// </summary>
    public interface ISupportText
    {
        /// <summary>
        ///   Indicates whether the selected item supports the horizontal alignment
        /// </summary>
        bool CanUserSetHorizontalAlign { get; }

        /// <summary>
        /// Gets orsets the value for the object as Object.
        /// </summary>
        /// <value>The value as object.</value>
        object ValueAsObject { get; set; }

        /// <summary>
        /// Return whether the shape or its inner UDF object has a Value.
        /// </summary>
        bool HasValue();
    }
}
