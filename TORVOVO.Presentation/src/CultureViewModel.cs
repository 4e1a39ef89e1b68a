/*
 * Wraps a CultureInfo together with a separately set display name for binding. Equality, hashing
 * and ToString all come from the wrapped CultureInfo, so two view models with the same culture are
 * equal even when their display names differ.
 */
using System.Globalization;

namespace TORVOVO.Presentation
{
	public class CultureViewModel
	{
	    // Properties //
		public CultureInfo CultureInfo { get; set; }
		public string DisplayName { get; set; }
		public string Name
		{
			get { return CultureInfo.Name; }
		}

	    // Constructor //
		public CultureViewModel(CultureInfo cultureInfo)
		{
			CultureInfo = cultureInfo;
		}

	    // Overridden Methods //
		public override bool Equals(object obj)
		{
			// Null or objects of other types compare as unequal.
			var other = obj as CultureViewModel;
			return other != null && CultureInfo.Equals(other.CultureInfo);
		}

		public override int GetHashCode()
		{
			return CultureInfo.GetHashCode();
		}

		public override string ToString()
		{
			return CultureInfo.ToString();
		}
	}
}
