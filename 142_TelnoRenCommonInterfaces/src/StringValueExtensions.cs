using System;
using System.Reflection;

namespace TelnoRen.Common.Interfaces
{
    /// <summary>
    /// Reads the text that [StringValue] gives an enum member.
    /// </summary>
    public static class StringValueExtensions
    {
        /// <summary>
        /// The member's [StringValue] text, or null when the member has none.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<StringValueAttribute>(false)?.Value;
        }
    }
}
