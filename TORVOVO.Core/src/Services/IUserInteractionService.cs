namespace TORVOVO.Core.Services
{
    /// <summary>
    /// Provides a mechanism to interact with the user.
    /// </summary>
    public interface IUserInteractionService
    {
        /// <summary>
        /// Shows the specified content.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="defaultHostTitle">The default host title.</param>
        /// <returns></returns>
        bool Show(IHostableContent content, string defaultHostTitle = null);
    }
}
