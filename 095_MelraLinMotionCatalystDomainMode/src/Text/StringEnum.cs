using System.Reflection;

namespace MelraLin.MotionCatalyst.DomainModel.Text;

/// <summary>Reads the explicit string value that [StringValue] gives an enum member.</summary>
public static class StringEnum
{
	/// <summary>
	/// The member's [StringValue] text, or null when the member has none. The older enums
	/// (TelnoRen.Collect.HardwareVersions) carry the TelnoRen attribute of the same name and
	/// shape, which this assembly cannot reference; it is read by its name and Value property.
	/// </summary>
	public static string GetStringValue(this Enum value)
	{
		var field = value.GetType().GetField(value.ToString());
		if (field == null)
			return null;

		var own = field.GetCustomAttribute<StringValueAttribute>(false);
		if (own != null)
			return own.Value;

		foreach (var attribute in field.GetCustomAttributes(false))
		{
			var type = attribute.GetType();
			if (type.Name == nameof(StringValueAttribute) &&
			    type.GetProperty(nameof(StringValueAttribute.Value))?.GetValue(attribute) is string text)
				return text;
		}

		return null;
	}

	/// <summary>
	/// The member of T whose string value (GetStringValue) is the given text, compared without
	/// regard to case; a text no member carries is parsed as a member name.
	/// </summary>
	public static T Parse<T>(this string value) where T : struct, Enum
	{
		foreach (var member in Enum.GetValues<T>())
		{
			if (string.Equals(member.GetStringValue(), value, StringComparison.OrdinalIgnoreCase))
				return member;
		}

		return Enum.Parse<T>(value, true);
	}
}
