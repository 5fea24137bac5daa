/*
 * Marker for properties, allowed once per property and not inherited.
 */
namespace TelnoRen.ViewModel.Utilities;

[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
public sealed class InternalStateAttribute : Attribute
{
}
