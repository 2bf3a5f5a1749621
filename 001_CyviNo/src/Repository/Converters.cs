using System;
using System.ComponentModel;
using System.Globalization;
using CyviNo.IO;

namespace CyviNo.Repository
{
    /// <summary>
    /// Shows an access error as the answer to "Accessible": "Yes" without one, "No (error)" with.
    /// </summary>
    public class AccessErrorConverter : StringConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return string.IsNullOrEmpty(value as string) ? "Yes" : $"No ({value})";
        }
    }

    /// <summary>Shows "None" for an empty user name.</summary>
    public class UserNameConverter : StringConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return string.IsNullOrEmpty(value as string) ? "None" : value;
        }
    }

    /// <summary>Shows a password as bullets, or "None".</summary>
    public class PasswordConverter : StringConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            string password = value as string;
            return string.IsNullOrEmpty(password) ? "None" : new string('•', password.Length);
        }
    }

    /// <summary>Shows a count with digit grouping.</summary>
    public class CountConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return Convert.ToInt64(value).ToString("N0");
        }
    }

    /// <summary>Shows a size in bytes with its suffix (KB, MB...).</summary>
    public class SizeConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return Utilities.CalculateBytesSuffix(Convert.ToDouble(value));
        }
    }

    /// <summary>
    /// Shows a list as one expandable row per item, named by nameOf; the rows' property type is the
    /// item's type, so the screen tells a repository or database row by it.
    /// </summary>
    public class ItemRowsConverter<T> : TypeConverter
    {
        private readonly Func<T, string> nameOf;

        public ItemRowsConverter(Func<T, string> nameOf) { this.nameOf = nameOf; }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context) => true;

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return destinationType == typeof(string) ? string.Empty : base.ConvertTo(context, culture, value, destinationType);
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            var rows = new PropertyDescriptorCollection(null);
            foreach (T item in (System.Collections.Generic.IEnumerable<T>)value)
                rows.Add(new ItemRow(nameOf(item), item));
            return rows;
        }

        private class ItemRow : PropertyDescriptor
        {
            private readonly T item;

            public ItemRow(string name, T item) : base(name, new Attribute[] { new ReadOnlyAttribute(true) }) { this.item = item; }

            public override Type ComponentType => typeof(object);
            public override bool IsReadOnly => true;
            public override Type PropertyType => typeof(T);
            public override bool CanResetValue(object component) => false;
            public override object GetValue(object component) => item;
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) { }
            public override bool ShouldSerializeValue(object component) => false;
        }
    }
}
