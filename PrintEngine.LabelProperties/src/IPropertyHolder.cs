using System.Collections.Generic;
using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// Holds the values of one property set for a group of entities, remembers the values they
    /// had when loaded and writes edited values back to them.
    /// </summary>
    public interface IPropertyHolder
    {
        void LoadFromEntities(IEnumerable<EntityBase> labelEntities);
        void ReloadNewValues(IEnumerable<EntityBase> labelEntities);
        void ApplyChangesToEntities();
        void ApplyPropertiesToEntities();
        bool IsChanged();
        void ResetOriginal();
        IEntityProperties CloneOriginalState();
        IEntityProperties CloneNewState();
    }
}
