/*
 * Choices for weeding, from none to weeding whole lines or objects.
 */
namespace PrintEngine.UDF.Enumerations
{
	public enum WeedingType
	{
		NoWeeding,
		WeedLine, 
		WeedObject
	}
}
