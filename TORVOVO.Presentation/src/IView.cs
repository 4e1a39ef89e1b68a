namespace TORVOVO.Presentation
{
	/// <summary>A view as its view model and dialogs see it: its data context and whether it is loaded.</summary>
	public interface IView
	{
		object DataContext { get; set; }

		bool IsLoaded { get; }
	}
}
