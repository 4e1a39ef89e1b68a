namespace TORVOVO.Presentation
{
	/// <summary>A dialog that shows a content of type T; callers reach the content through DialogContent.</summary>
	public interface IModalDialog<out T> : IModalDialog
	{
		T DialogContent { get; }
	}
}
