using System;

namespace SmartAssembly.Attributes
{
	/// <summary>
	/// Marks a type or member whose name must be kept as written when the build renames symbols.
	/// It is only a marker: nothing in the program reads it.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public sealed class DoNotObfuscateAttribute : Attribute
	{

	}

}
