using TORVOVO.Core.Controls;

namespace TORVOVO.Core.Services
{
    /// <summary>
    /// A View content that is hosted on a Dialog Frame.
    /// </summary>
    public interface IHostableContent
    {
        /// <summary>
        /// Gets or sets the host.
        /// </summary>
        /// <value>The host.</value>
        IModalContentHost Host { get; set; }
    }
}
