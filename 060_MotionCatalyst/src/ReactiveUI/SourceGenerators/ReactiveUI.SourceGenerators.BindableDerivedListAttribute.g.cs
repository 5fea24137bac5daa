using System;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Marks a specific field or property to generate a BindableDerivedList.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "2.6.0.0")]
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
internal sealed class BindableDerivedListAttribute : Attribute
{
    /// <summary>
    /// Gets or inits the access modifier for the generated property.
    /// </summary>
    public PropertyAccessModifier AccessModifier { get; init; }
}
