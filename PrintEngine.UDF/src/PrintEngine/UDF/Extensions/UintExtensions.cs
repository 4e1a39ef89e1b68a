/*
 * Packs an alpha value and one gray level, repeated in each channel, into ARGB.
 */
namespace PrintEngine.UDF.Extensions
{
	public static class UintExtensions
	{
		public static uint ToGrayscale(this uint color, uint alpha)
		{
			return (alpha << 24) |
					(color << 16) |	
					(color << 8) | 
					(color);
		}
	}
}
