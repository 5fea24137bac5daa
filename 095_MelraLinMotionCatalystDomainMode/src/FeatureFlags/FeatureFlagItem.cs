/*
 * Positional record of a flag's name, type and string value, compared by value.
 */
using TelnoRen.Licensing.Core.Api.Enum;

namespace MelraLin.MotionCatalyst.DomainModel.FeatureFlags;

public sealed record FeatureFlagItem(string Name, FeatureTypeEnum Type, string Value);
