// Enum type converter that shows enum values by their localized text from a resource manager.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace PrintEngine.Common
{
    /// <summary>
    /// Looks up the text of a value under the key "EnumType_Value" (e.g. "ZoneShape_Ellipse");
    /// a value without a resource is shown by its name.
    /// </summary>
    public class ResourceEnumConverter : EnumConverter
    {
        private readonly ResourceManager _resourceManager;

        public ResourceEnumConverter(Type type, ResourceManager resourceManager) : base(type)
        {
            _resourceManager = resourceManager;
        }

        public string GetValueText(CultureInfo culture, object value)
        {
            var name = Enum.GetName(EnumType, value);
            if (name == null)
            {
                return Convert.ToString(value, culture);
            }

            var text = _resourceManager?.GetString(EnumType.Name + "_" + name, culture);
            return string.IsNullOrEmpty(text) ? name : text;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
            {
                return GetValueText(culture, value);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text != null)
            {
                foreach (var enumValue in Enum.GetValues(EnumType))
                {
                    if (string.Equals(GetValueText(culture, enumValue), text, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return enumValue;
                    }
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
