/*
 * An object that holds label entities; removing one returns a bool result.
 */
namespace PrintEngine.UDF
{
    public interface IEntityContainer
    {
        EntityCollection LabelEntities { get; }
        void AddLabelEntity(EntityBase labelEntity);
        bool RemoveLabelEntity(EntityBase labelEntity);
    }
}
