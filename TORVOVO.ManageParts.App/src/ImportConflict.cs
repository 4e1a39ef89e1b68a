using System.Diagnostics.CodeAnalysis;
using TORVOVO.ManageParts.App.ViewModels;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.ManageParts.App
{
    /// <summary>
    /// Represents a conflict that requires action by the user and resolution of the conflict
    /// </summary>
    public class ImportConflict
    {
        /// <summary>
        /// A new conflict always starts unresolved; OriginalItem, NewItem and WillBeReplaced stay
        /// at their defaults until set by the caller.
        /// </summary>
        public ImportConflict(string message)
        {
            Message = message;
            // Set explicitly so a conflict must be resolved by the user before it counts as
            // handled.
            IsResolved = false;
        }

        /// <summary>
        /// Conflict messages
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Original item affected by the conflict during import
        /// </summary>
        public PartViewModel OriginalItem { get; set; }

        /// <summary>
        /// The new item affected by the conflict during import
        /// </summary>
        public LabelPartInfo NewItem { get; set; }

        /// <summary>
        /// Determines whether the original item will be replaced
        /// </summary>
        public bool WillBeReplaced { get; set; }

        /// <summary>
        /// Determines whether the conflict has been resolved
        /// </summary>
        public bool IsResolved { get; set; }

    }
}
