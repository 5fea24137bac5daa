using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Indicates that a method or property should be auto-generated with <see cref="ReactiveUI.ObservableAsPropertyHelper{T}"/>.
/// </summary>
[GeneratedCode("ReactiveUI.SourceGenerators.ObservableAsPropertyGenerator", "2.6.0.0")]
#if !REACTIVEUI_SG_SHIPPED_BY_REACTIVEUI
[global::System.AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
#endif
internal sealed class ObservableAsPropertyAttribute : Attribute
{
    /// <summary>
    /// Gets a value indicating whether to generate the public property is read-only.
    /// If <see langword="false"/>, the generated property will have an init accessor.
    /// </summary>
    /// <value>
    /// By default, this property is <see langword="true"/>.
    /// </value>
    public bool ReadOnly { get; init; } = true;

    /// <summary>
    /// Gets the custom name to use for the generated property, if specified.
    /// </summary>
    public string? PropertyName { get; init; }

    /// <summary>
    /// Gets a value indicating whether to use a <c>protected</c> visibility instead of <c>private</c> for the ObservableAsPropertyHelper field.
    /// </summary>
    public bool UseProtected { get; init; }

    /// <summary>
    /// Gets the initial property value of the observed property.
    /// </summary>
    public string? InitialValue { get; init; }
}
