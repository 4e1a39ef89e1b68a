namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Describes a block on squat1 terminal
    /// </summary>
    public enum Type110Block
    {
        /// <summary>
        /// Wire part
        /// </summary>
        Backbone = 0,

        /// <summary>
        /// Latio/Branch first two parts or one twice
        /// </summary>
        Horizontal
    }
}
