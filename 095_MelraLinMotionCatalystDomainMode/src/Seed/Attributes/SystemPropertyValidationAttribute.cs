namespace MelraLin.MotionCatalyst.DomainModel.Seed.Attributes;

/// <summary>
/// Marks a member as the value of a system property that layout validation checks, for example
/// the largest clearance of a sensor whose gap the user may vary.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
public sealed class SystemPropertyValidationAttribute(ESystemProperty property) : Attribute
{
	/// <summary>The system property the marked member supplies.</summary>
	public ESystemProperty Property { get; } = property;
}
