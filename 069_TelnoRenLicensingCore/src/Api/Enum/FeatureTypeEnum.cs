/*
 * Kind of value a FeatureFlagDto holds: text, integer or boolean.
 */
using System;

namespace TelnoRen.Licensing.Core.Api.Enum
{
    public enum FeatureTypeEnum
    {
        String,
        Int,
        Boolean
    }
}
