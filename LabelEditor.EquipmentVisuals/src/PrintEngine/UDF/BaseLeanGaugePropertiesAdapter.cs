/*
 * Narrows the base adapter to a group entity and forwards child-list operations to it, so derived
 * gauge adapters can manage the group's child entities as well as its properties.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace PrintEngine.UDF
{
    public class BaseLeanGaugePropertiesAdapter : LabelObjectDynamicPropertiesAdapter
    {
        protected new GroupEntity LabelEntity
        {
            // The cast runs on every read; if a non-group entity was assigned through the base
            // class setter, it throws InvalidCastException.
            get { return (GroupEntity)base.LabelEntity; }
            set { base.LabelEntity = value; }
        }

        #region Properties
        public bool IsChildDepended
        {
            get { return LabelEntity.IsChildDepended; }
            set { LabelEntity.IsChildDepended = value; }
        }

        public ReadOnlyCollection<EntityBase> EntityList
        {
            get { return LabelEntity.EntityList; }
        }

        public PolyPolyLineEntity PolyPolyLine
        {
            get { 
                // Returns the first child that is a PolyPolyLineEntity with CanCut false, or null
                // when there is none.
                return LabelEntity.EntityList.FirstOrDefault(e => e is PolyPolyLineEntity && !e.CanCut) as PolyPolyLineEntity; 
            }
        }
        #endregion

        #region Constructors
        public BaseLeanGaugePropertiesAdapter(GroupEntity labelEntity) : base(labelEntity) { }
        #endregion

        #region Methods
        public void AddEntityAsLocal(EntityBase entity)
        {
            LabelEntity.AddEntityAsLocal(entity);
        }

        public void AddEntity(EntityBase entity)
        {
            LabelEntity.AddEntity(entity);
        }

        public bool RemoveEntity(EntityBase entity)
        {
            return LabelEntity.RemoveEntity(entity);
        }

        public void ClearEntities()
        {
            LabelEntity.ClearEntities();
        }
        #endregion
    }
}
