/*
 * Base for typed settings wrappers: holds the caller's dictionary by reference and offers plain
 * cast access, plus enum access that stores member names as strings so they round-trip.
 */
namespace TORVOVO.Common.Components.CustomApp
{
	using System;
	using System.Collections.Generic;

	public abstract class ApplicationContextBase
	{
		public Dictionary<string, object> Properties { get; private set; }

		protected ApplicationContextBase(Dictionary<string, object> properties)
		{
			this.Properties = properties;
		}

		protected TPropertyType GetProperty<TPropertyType>(string propertyName)
		{
			return (TPropertyType)Properties[propertyName];
		}

		protected TEnumType GetEnumProperty<TEnumType>(string propertyName) where TEnumType : struct
		{
			// Parsing ignores case. An unknown name yields default(TEnumType) instead of throwing,
			// but a missing key or a non-string entry still throws.
			Enum.TryParse((string)Properties[propertyName], true, out TEnumType retEnum);
			return retEnum;
		}

		protected void SetProperty<TPropertyType>(string propertyName, TPropertyType value)
		{
			this.Properties[propertyName] = value;
		}

		protected void SetEnumProperty<TEnumType>(string propertyName, TEnumType value) where TEnumType : struct
		{
			string enumValue = value.ToString();
			Properties[propertyName] = enumValue;
		}
	}
}
