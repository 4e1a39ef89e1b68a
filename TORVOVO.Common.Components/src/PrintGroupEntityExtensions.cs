// Written for the build: every entity inside a group, nested groups and their members included,
// which the print page counts by type for its analytics.
using System.Collections.Generic;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components
{
    public static class GroupEntityFlattenExtensions
    {
        public static List<EntityBase> GetFlattenedEntityList(this GroupEntity groupEntity)
        {
            var result = new List<EntityBase>();
            foreach (var entity in groupEntity.EntityList)
            {
                result.Add(entity);
                if (entity is GroupEntity nested)
                    result.AddRange(nested.GetFlattenedEntityList());
            }
            return result;
        }
    }
}
