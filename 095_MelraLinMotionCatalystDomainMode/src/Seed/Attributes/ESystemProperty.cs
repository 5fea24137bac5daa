namespace MelraLin.MotionCatalyst.DomainModel.Seed.Attributes;

/// <summary>
/// System properties that <see cref="SystemPropertyValidationAttribute"/> can mark.
/// </summary>
public enum ESystemProperty
{
	/// <summary>The sensor gap may vary; the marked member is its upper limit for layout validation.</summary>
	SensorWithVariableClearanceForLayout,
}
