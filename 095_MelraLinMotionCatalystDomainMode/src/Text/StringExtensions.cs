using System.Text.RegularExpressions;

namespace MelraLin.MotionCatalyst.DomainModel.Text;

/// <summary>A collection of string extensions.</summary>
public static partial class StringExtensions
{
	/// <summary>Adds a space before capital letters.</summary>
	/// <param name="input">The string to transform.</param>
	/// <returns>The transformed string.</returns>
	public static string AddSpaceBeforeUppercase(this string input)
	{
		// Null and empty input come back unchanged.
		if (string.IsNullOrEmpty(input))
			return input;

		return SpaceBeforUppercaseRegex().Replace(input, " $1");
	}

	/// <summary>
	/// The lookbehind skips a capital at the start, so "FooBar" becomes "Foo Bar". Only A to Z
	/// match.
	/// </summary>
	[GeneratedRegex("(?<!^)([A-Z])")]
	private static partial Regex SpaceBeforUppercaseRegex();
}
