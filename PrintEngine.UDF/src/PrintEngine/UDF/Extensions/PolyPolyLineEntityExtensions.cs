using System.Collections.Generic;
using MColor = System.Windows.Media.Color;

namespace PrintEngine.UDF.Extensions
{
	/// <summary>
	/// Provides extensions to <see cref="PolyPolyLineEntity"/>.
	/// </summary>
	public static class PolyPolyLineEntityExtensions
	{
		/// <summary>
		/// Returns a collection of colors used in the polypolyLineEntity's inner child polylines.
		/// </summary>
		/// <param name="source">PolyPolyLineEntity to parse for colors.</param>
		public static IEnumerable<MColor> GetColorsFromChildPolyLines(this PolyPolyLineEntity source)
		{
			// Both fill and stroke colours are added for each polyline, with no de-duplication, so
			// repeats are possible.
			var colors = new List<MColor>();

			if (source == null) return colors;

			foreach (var polyLine in source.PolyLines)
			{
				colors.Add(polyLine.FillColor);
				colors.Add(polyLine.StrokeColor);
			}
			return colors;
		}
	}
}
