using System.Windows;

namespace LabelEditor.HotShapes
{
	/// <summary>
	/// Identifies a handle of a HotShape arc.
	/// </summary>
	public enum ArcHandleType
	{
		/// <summary>
		/// Handle order for a HotShape arc.
		/// </summary>
		First,
        Second,
        Third
    }
}
