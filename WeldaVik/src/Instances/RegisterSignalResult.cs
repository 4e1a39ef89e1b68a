namespace TORVOVO.Shell.Instances
{
    /// <summary>
    /// Defines result statuses
    /// </summary>
    public enum RegisterSignalResult
    {
        /// <summary>
        /// The request has been finished.
        /// </summary>
        Registered,

        /// <summary>
        /// The Shell has already been opened for the same user.
        /// </summary>
        OpenedForCurrentUser,

        /// <summary>
        /// The Shell has already been opened for a different user.
        /// </summary>
        OpenedForOtherUser
    }

}
