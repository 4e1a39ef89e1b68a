using System;

namespace Syranex.GS1.Models
{
    /// <summary>
    /// File-level GS1 metadata.
    /// </summary>
    public class Gs1FileMetadata
    {
        /// <summary>
        /// Gets or sets the file issue date.
        /// </summary>
        public DateTime? IssuedDate { get; set; }

        /// <summary>
        /// Gets or sets the file last-modified date.
        /// </summary>
        public DateTime? LastModifiedDate { get; set; }
    }
}
