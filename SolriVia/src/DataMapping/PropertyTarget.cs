/*
 * A bindable target identified only by its key, adding nothing to the base.
 */
namespace SolriVia.DataMapping
{
	public class PropertyTarget : BindableTarget
	{
		public PropertyTarget(string key) : base(key) { }
	}
}
