using System;

namespace TORVOVO.Enterprise.Contracts
{
    /// <summary>
    /// Defines a list of all the searchable fields that are stored in Label meta data.
    /// </summary>
    [Serializable]
    public enum LabelSearchField
    {
        /// <summary>
        /// Member names are inserted as text into filters and queries, so renaming a member changes
        /// the field name sent to the server.
        /// </summary>
        AppName,
        Area,
        Author,
        Category,     
        Classification,
        Equipment,
        FileType,
        FullName,
        Keywords,
        Site,
        UserId,
        Name
    }
}
