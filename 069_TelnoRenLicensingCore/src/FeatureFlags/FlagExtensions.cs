/*
 * Reads the FlagAttribute on an enum member by reflection and returns its key and description. It
 * returns two empty strings when the member has no attribute.
 */
using System;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public static class FlagExtensions
    {
        /// <summary>
        /// Converts an enum value to its FlagData
        /// </summary>
        public static (string Flag, string Description) AsFlag<TEnum>(this TEnum enumValue)
        {
            EnumExtensions.AssertIsEnum<TEnum>(false);

            var type = typeof(TEnum);
            // For a value with no named member, Enum.GetName returns null and GetField then throws
            // ArgumentNullException.
            var memInfo = type.GetField(Enum.GetName(type, enumValue));
            if (!(Attribute.GetCustomAttribute(memInfo, typeof(FlagAttribute)) is FlagAttribute attribute))
            {
                return (string.Empty, string.Empty);
            }

            return (attribute.Flag, attribute.Description);
        }
    }
}
