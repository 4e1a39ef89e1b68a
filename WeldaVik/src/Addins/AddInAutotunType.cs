namespace TORVOVO.Shell.Addins
{
    /// <summary>
    /// Auto tune records apply.
    /// </summary>
    public enum AddInAutotunType
    {
        /// <summary>
        /// Zero is the default, so an unset field reads as None.
        /// </summary>
        None = 0,
        /// <summary>
        /// Only Secured Asset Data is used for auto tune.
        /// </summary>
        SingleItem,
        /// <summary>
        /// If Secured asset data is not available, type only asset data is used for auto tune.
        /// </summary>
        SingleItemOrSingleApp,
    }
}
