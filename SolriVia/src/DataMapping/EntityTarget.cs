/*
 * A concrete bindable target that adds nothing beyond the key-based base behavior.
 */
namespace SolriVia.DataMapping
{
    public class EntityTarget : BindableTarget
    {
        public EntityTarget( string key ) : base(key)
        {
        }
    }
}
