/*
 * Reads an enum value's Description attribute text through reflection.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace CyviNo.Enumerations
{
    public static class Utilities
    {
        public static string GetDescription(this Enum value)
        {
            // Without a matching member or attribute, such as for a combined flags value, the
            // ToString() name is returned.
            return value.GetType().GetMember(value.ToString()).FirstOrDefault()?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
