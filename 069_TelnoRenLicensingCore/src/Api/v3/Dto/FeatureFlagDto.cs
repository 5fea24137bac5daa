/*
 * One named feature flag; Value holds it as text, and Type says whether that text is a string,
 * integer or boolean.
 */
using TelnoRen.Licensing.Core.Api.Enum;

namespace TelnoRen.Licensing.Core.Api.v3.Dto
{
    public class FeatureFlagDto
    {
        public FeatureFlagDto()
        {
        }

        public string Name { get; set; }
        public FeatureTypeEnum Type { get; set; }
        public string Value { get; set; }
    }
}
