/*
 * Marker attribute, allowed once per field and not inherited, read by the ReactiveUI source
 * generator. AccessModifier sets the generated collection's visibility.
 */
#nullable enable

namespace ReactiveUI.SourceGenerators;

[global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "2.6.0.0")]
[global::System.AttributeUsage(global::System.AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
internal sealed class BindableDerivedListAttribute : global::System.Attribute
{
    /// <summary>
    /// Gets the modifier for the collection.
    /// </summary>
    public PropertyAccessModifier AccessModifier { get; init; }
}
