namespace TORVOVO.Presentation
{
	/// <summary>The data context of LogOutControl.</summary>
	public class LogOutControlViewmodel
	{
	}
}
