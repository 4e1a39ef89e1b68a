using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// A set of property values taken from label entities that can be written to another entity.
    /// </summary>
    public interface IEntityProperties
    {
        void ApplyTo(EntityBase entity);
    }
}
