/*
 * Holds two lists of DeletedEntity items, one for created and one for deleted entities, plus a
 * flag for whether a wire was marked. Both lists are built empty in the constructor and exposed
 * through getters only, so callers change their contents but cannot replace them.
 */
using System.Collections.Generic;
using PrintEngine.UDF;

namespace PrintEngine.BuildUDF
{
    public class CreatedAndDeletedEntityModel
    {
        private List<DeletedEntity> _createdEntities;
		public List<DeletedEntity> CreatedEntities { get { return _createdEntities; } }
        private List<DeletedEntity> _deletedEntities;
		public List<DeletedEntity> DeletedEntities { get { return _deletedEntities; } }

        public bool WasWireMarked { get; set; }

        public CreatedAndDeletedEntityModel()
        {
            _createdEntities = new List<DeletedEntity>();
            _deletedEntities = new List<DeletedEntity>();
        }
    }
}
