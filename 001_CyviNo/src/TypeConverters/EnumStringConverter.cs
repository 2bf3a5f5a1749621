/*
 * Converts between enum values and strings, preferring each member's DescriptionAttribute text
 * over its name in both directions. ConvertFrom looks for a field whose description equals the
 * string and otherwise parses the string as a member name. ConvertTo returns the description when
 * there is one, else the value's ToString.
 */
using System;
using System.ComponentModel;

namespace CyviNo.TypeConverters
{
	public class EnumStringConverter : EnumConverter
	{
		private Type enumType;

		public EnumStringConverter(Type type)
			: base(type)
		{
			enumType = type;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// GetFields also returns the enum's public instance value field; it has no
			// description, so it never matches.
			foreach (System.Reflection.FieldInfo field in enumType.GetFields())
			{
				DescriptionAttribute descriptionAttribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
				if (descriptionAttribute != null && (string)value == descriptionAttribute.Description)
				{
					return Enum.Parse(enumType, field.Name);
				}
			}
			// Enum.Parse also accepts numeric strings and comma-separated names, and throws on an
			// unknown name.
			return Enum.Parse(enumType, (string)value);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			DescriptionAttribute descriptionAttribute = Attribute.GetCustomAttribute(enumType.GetField(Enum.GetName(enumType, value)), typeof(DescriptionAttribute)) as DescriptionAttribute;
			if (descriptionAttribute != null)
			{
				return descriptionAttribute.Description;
			}
			return value.ToString();
		}
	}
}
