namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Describes how to 45 angle slant an object
    /// </summary>
    public enum AngleSlantType : int
    {
        /// <summary>
        /// Default is the zero value, so it applies whenever nothing is set.
        /// </summary>
        Default,
        FirstQuadrant,
        SecondQuadrant,
        ThirdQuadrant,
        FourthQuadrant,
        Horizontal,
        Vertical
    }
}
