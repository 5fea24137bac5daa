namespace MelraLin.MotionCatalyst.DomainModel.Text;

/// <summary>This Attribute can be used on enum values to provide an explicit string value</summary>
public sealed class StringValueAttribute(string value) : Attribute
{
	/// <summary>The string value for this enum.</summary>
	public string Value { get; } = value;
}
