/*
 * Builds a list of country entries from a fixed table of two-letter region codes, and turns
 * culture names into view models that carry display names. The list is filled the first time
 * CountryNames is read, by creating a RegionInfo for each code. It then stays in a static field,
 * so every caller gets the same List instance. GetCultureViewModel builds a CultureInfo, asks
 * GetCustomDisplayName for a title-cased or fixed name, and wraps both in a CultureViewModel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TORVOVO.Presentation
{
	/// <summary>
	/// Equality and hashing use only IsoCode, so two entries for the same region are equal even if
	/// their opt-out flags differ.
	/// </summary>
	public class CountryName : IEquatable<CountryName>
	{
	    // Properties //
		public string IsoCode { get; private set; }
		public string EnglishName { get; private set; }
		public string LocalizedName { get; private set; }
		public bool IsOptOut { get; private set; }

	    // Constructor //
		public CountryName(RegionInfo region, bool isOptOut)
		{
			IsoCode = region.TwoLetterISORegionName;
			EnglishName = region.EnglishName;
			// Singapore is the one region whose entry shows its English name instead of
			// RegionInfo.NativeName.
			LocalizedName = region.EnglishName.Equals("Singapore", StringComparison.OrdinalIgnoreCase) ? region.EnglishName : region.NativeName;
			IsOptOut = isOptOut;
		}

	    // Implementing IEquatable //
		public bool Equals(CountryName other) => IsoCode == other.IsoCode;
		public override int GetHashCode() => IsoCode.GetHashCode();
	}

	public static class CultureHelper
	{
	    // Private Static Fields //
		private static readonly string[] countryCodes = new[] { "AF", "AL", "DZ", "AD", "AR", "AM", "AU", "AT", "AZ", "BH", "BD", "BY", "BE", "BZ", "BO", "BA", "BW", "BR", "BN", "BG", "KH", "CA", "CL", "CN", "CO", "CR", "HR", "CY", "CZ", "DK", "DO", "EC", "EG", "SV", "ER", "EE", "ET", "FO", "FI", "FR", "GE", "DE", "GI", "GR", "GL", "GT", "HN", "HK", "HU", "IS", "IN", "ID", "IR", "IQ", "IE", "IM", "IL", "IT", "JM", "JP", "JO", "KZ", "KE", "KR", "KW", "KG", "LA", "LV", "LB", "LY", "LI", "LT", "LU", "MO", "MY", "MV", "MT", "MX", "MD", "MC", "MN", "ME", "MA", "NP", "NL", "NZ", "NI", "NG", "MK", "NO", "OM", "PK", "PA", "PY", "PE", "PH", "PL", "PT", "PR", "QA", "RO", "RU", "RW", "SM", "SA", "SN", "RS", "SL", "SG", "SK", "SI", "ZA", "ES", "LK", "SE", "CH", "SY", "TW", "TJ", "TH", "TT", "TN", "TR", "TM", "UA", "AE", "GB", "US", "UY", "UZ", "VA", "VE", "VN", "YE", "ZW" };
		/// <summary>
		/// Codes in this set produce entries with IsOptOut set to true; as written, only the US
		/// entry gets it.
		/// </summary>
		private static readonly HashSet<string> _optOutCountryCodes = new HashSet<string>() { "US" };

		/// <summary>
		/// Stays null until CountryNames is first read. The getter then fills it and returns the
		/// same cached list on every later read, so a change any caller makes to that list is seen
		/// by all callers.
		/// </summary>
		private static List<CountryName> _countryNames;

	    // Properties //
		public static List<CountryName> CountryNames => _countryNames ?? (_countryNames = GetLocalizedCountries());

	    // Public Static Methods //
		public static CultureViewModel GetCultureViewModel(string cultureName)
		{
			// Create a .NET CultureInfo, simply because it's easy 
			// to learn the parent culture's name using this class
			var culture = new CultureInfo(cultureName);

			// If there is a custom display name, use it; 
			// otherwise use the native name of the culture
			var displayName = GetCustomDisplayName(cultureName, culture) ?? culture.NativeName;

			// Return a view-model object 
			// that represents the culture
			return new CultureViewModel(culture)
			{
				DisplayName = displayName
			};
		}

		/// <summary>
		/// Starts from the culture's native name in title case, so a lower-case "français" becomes
		/// "Français". It then replaces that name for zh-CN and zh-TW, in any letter case, with
		/// fixed Chinese names. When cultureInfo is missing it is built from cultureName, which
		/// throws CultureNotFoundException for unknown names.
		/// </summary>
		public static string GetCustomDisplayName(string cultureName, CultureInfo cultureInfo = null)
		{
			var displayName = (string)null;

			if (cultureInfo == null) cultureInfo = new CultureInfo(cultureName);
				
			displayName = cultureInfo.TextInfo.ToTitleCase(cultureInfo.NativeName);

			switch (cultureName.ToLower())
			{
				case "zh-cn":
					displayName = "中文(简体)";
					break;
				case "zh-tw":
					displayName = "中文(繁体)";
					break;
			}

			return displayName;
		}

	    // Private Static Methods //
		private static List<CountryName> GetLocalizedCountries()
		{
			var countrynames = new List<CountryName>();

			// RegionInfo throws for codes the runtime does not recognise, and the empty catch
			// skips them. The list can therefore hold fewer entries than the table, but it keeps
			// the table's order.
			foreach(var countryCode in countryCodes)
			{
				try
				{
					countrynames.Add(new CountryName(new RegionInfo(countryCode), _optOutCountryCodes.Contains(countryCode)));
				}
				catch { }
			}

			return countrynames;
		}
	}
}
