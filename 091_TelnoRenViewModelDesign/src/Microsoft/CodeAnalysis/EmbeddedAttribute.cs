namespace Microsoft.CodeAnalysis;

#pragma warning disable IDE0460 // Remove unused private members
// ReSharper disable once CheckNamespace
// ReSharper disable UnusedType.Global
// ReSharper disable UnusedParameter.Local
// ReSharper disable MergeCastWithTypeCheck
// ReSharper disable once ArrangeTypeModifiers
sealed class EmbeddedAttribute : Attribute
{
}
