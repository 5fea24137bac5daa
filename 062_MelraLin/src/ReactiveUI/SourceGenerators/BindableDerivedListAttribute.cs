using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Indicates that a field or property should be auto-generated with <see cref="ReactiveUI.DerivedCollectionMixin.CreateDerivedCollection{TSrc, TDst}"/>.
/// </summary>
[GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "2.6.0.0")]
#if !REACTIVEUI_SG_SHIPPED_BY_REACTIVEUI
[global::System.AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
#endif
internal sealed class BindableDerivedListAttribute : Attribute
{
    /// <summary>
    /// Gets the access modifier to use for the generated property.
    /// </summary>
    /// <value>
    /// By default, <see cref="ReactiveUI.SourceGenerators.PropertyAccessModifier.Inherited"/>.
    /// </value>
    public PropertyAccessModifier AccessModifier { get; init; }
}
