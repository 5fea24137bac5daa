using System;
using TelnoRen.Licensing.Core.Api.v3.Dto;

namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public static class FlagValueExtensions
    {
        /// <summary>
        /// Return the value of a feature flag as a boolean. Returns null if 
        /// feature is null
        /// </summary>
        public static bool? ValueAsBoolean(this FeatureFlagDto feature)
        {
            // A missing feature is reported as null rather than false, so callers can tell "not
            // granted" from "explicitly off".
            if (feature == null)
            {
                return null;
            }
            // Comparison ignores case, so "True" and "TRUE" count as true; any other text,
            // including an empty string, gives false. A null Value throws here.
            return feature.Value.ToLower() == "true";
        }

        /// <summary>
        /// Return the value of a feature flag as a integer. Returns null if
        /// feature is null       
        /// </summary>
        public static int? ValueAsInteger(this FeatureFlagDto feature)
        {
            if (feature == null)
            {
                return null;
            }
            // Throws FormatException for non-numeric text and OverflowException outside the Int32
            // range, for example "5000000000".
            return int.Parse(feature.Value);
        }
    }
}
