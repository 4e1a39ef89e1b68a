/*
 * Loads properties from one entity or several entities and applies them to another entity.
 */
using System.Collections.Generic;

namespace PrintEngine.UDF
{
    public interface IPropertiesStorage
    {
        void ApplyTo(EntityBase entity);
        void LoadFrom(EntityBase entity);
        void LoadFrom(IEnumerable<EntityBase> entities);
    }
}
