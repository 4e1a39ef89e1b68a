using System.Collections.ObjectModel;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    ///   Interface that provides access to key Entity members
    /// </summary>
    public interface IHistoryItemEntities
    {
        /// <summary>
        /// Gets the entities.
        /// </summary>
        /// <value>The entities.</value>
        ReadOnlyCollection<EntityBase> Entities { get; }
    }
}
