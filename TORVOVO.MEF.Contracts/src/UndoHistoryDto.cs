using System;
using System.Collections.Generic;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;

namespace TORVOVO.MEF.Contracts
{
    /// <summary>
    /// A Contract intended to record any information necessary to undo any action performed within an extension
    /// </summary>
    public class UndoHistoryDto
    {
        /// <summary>
        /// Created Entities, if any, that need to be removed
        /// </summary>
        public IEnumerable<Tuple<EntityBase, int>> CreatedEntities
        {
            // Each tuple pairs an entity with an int; both are needed to remove the entity again
            // on undo.
            get;
            set;
        }

        /// <summary>
        /// Deleted Entities, if any, that need to be restored
        /// </summary>
        public IEnumerable<Tuple<EntityBase, int>> DeletedEntities
        {
            // Restoring needs the same entity and int pairing as CreatedEntities.
            get;
            set;
        }

        /// <summary>
        /// The modified UdfDataScheme, if any, that was created within an extension
        /// </summary>
        public UdfDataScheme NewDataScheme
        {
            // Null means the extension did not change the data scheme, which is the "if any" case.
            get;
            set;
        }

        /// <summary>
        /// The original UdfDataScheme that needs to be restored
        /// </summary>
        public UdfDataScheme OldDataScheme
        {
            // Kept apart from NewDataScheme so undo can return to this scheme and redo can reapply
            // the new one.
            get;
            set;
        }
    }
}
