namespace System.Runtime.CompilerServices;

#pragma warning disable IDE0460 // Remove unused private members
// ReSharper disable once CheckNamespace
// ReSharper disable UnusedType.Global
// ReSharper disable UnusedParameter.Local
// ReSharper disable MergeCastWithTypeCheck
// ReSharper disable once ArrangeTypeModifiers
[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
sealed class RefSafetyRulesAttribute(int version) : Attribute
{
	/// <summary>
	/// Public field storing the constructor value; only one instance is allowed per module.
	/// </summary>
	public int Version = version;
}
