/*
 * Declares an empty sealed marker attribute that carries no data itself.
 */
using System;
using SmartAssembly.Attributes;

namespace SmartAssembly.Attributes
{
	/// <summary>
	/// Inherited=true lets reflection report this marker on derived classes as well.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct,Inherited=true)]
	[DoNotPrune]
	[DoNotObfuscate]
	public sealed class DoNotCaptureFieldsAttribute : Attribute
	{

	}

}
