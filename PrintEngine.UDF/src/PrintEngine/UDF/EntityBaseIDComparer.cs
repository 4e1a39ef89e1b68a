/*
 * A single shared instance that treats two EntityBase objects as equal when their IDs are equal,
 * for use in hashed sets and lookups.
 */
using System.Collections.Generic;

namespace PrintEngine.UDF
{
    public class EntityBaseIDComparer : IEqualityComparer<EntityBase>
    {
        private static EntityBaseIDComparer _entityBaseIDComparer = new EntityBaseIDComparer();

        private EntityBaseIDComparer()
        {
        }

        public static EntityBaseIDComparer Instance
        {
            get { return _entityBaseIDComparer; }
        }

        #region IEqualityComparer<EntityBase> Members

        /// <summary>
        /// Neither argument may be null, because reading ID from null throws.
        /// </summary>
        public bool Equals(EntityBase x, EntityBase y)
        {
            return x.ID == y.ID;
        }

        public int GetHashCode(EntityBase x)
        {
            return x.ID.GetHashCode();
        }

        #endregion
    }
}
