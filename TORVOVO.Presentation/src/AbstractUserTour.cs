namespace TORVOVO.Presentation
{
	/// <summary>A guided tour over the user interface, made by a tour factory of the shell.</summary>
	public abstract class AbstractUserTour
	{
	}
}
