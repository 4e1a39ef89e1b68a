using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Whether a label's entities hold anything printed (ink) or cut, looking into groups and
    /// zone containers as the renderers do.
    /// </summary>
    public static class EntityCollectionPrintCutExtensions
    {
        /// <summary>True when an entity, or a child of a group or zone, is a cut line.</summary>
        public static bool ContainsCutEntities(this EntityCollection entities)
        {
            return AnyEntity(entities, e => e.CanCut, true);
        }

        /// <summary>True when an entity that is not a container, or a child of one, is printed.</summary>
        public static bool ContainsPrintEntities(this EntityCollection entities)
        {
            return AnyEntity(entities, e => e.CanPrint, false);
        }

        private static bool AnyEntity(IEnumerable<EntityBase> entities, Func<EntityBase, bool> condition, bool containerCounts)
        {
            if (entities == null)
                return false;
            foreach (var entity in entities)
            {
                if (entity == null)
                    continue;
                IEnumerable<EntityBase> children = (entity as GroupEntity)?.EntityList ?? (IEnumerable<EntityBase>)(entity as IEntityContainer)?.LabelEntities;
                if (children == null || containerCounts)
                {
                    if (condition(entity))
                        return true;
                }
                if (children != null && AnyEntity(children, condition, containerCounts))
                    return true;
            }
            return false;
        }
    }
}
