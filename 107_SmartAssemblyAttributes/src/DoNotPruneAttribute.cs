using System;

namespace SmartAssembly.Attributes
{
	/// <summary>
	/// Marks a type or member that must be kept when unused code is removed from the build.
	/// It is only a marker: nothing in the program reads it.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public sealed class DoNotPruneAttribute : Attribute
	{

	}

}
