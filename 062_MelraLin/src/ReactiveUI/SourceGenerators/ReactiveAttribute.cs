using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Indicates that a field or property should be notified when changed.
/// </summary>
[GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "2.6.0.0")]
#if !REACTIVEUI_SG_SHIPPED_BY_REACTIVEUI
[global::System.AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
#endif
internal sealed class ReactiveAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ReactiveAttribute"/> class.
    /// </summary>
    /// <param name="alsoNotify">Names of properties that should also raise
    /// <c>PropertyChanged</c> when this property changes.</param>
    public ReactiveAttribute(params string[] alsoNotify) => AlsoNotify = alsoNotify;

    /// <summary>
    /// Gets the access modifier to use for the generated property.
    /// </summary>
    /// <value>
    /// By default, <see cref="ReactiveUI.SourceGenerators.AccessModifier.Public"/>.
    /// </value>
    public AccessModifier SetModifier { get; init; }

    /// <summary>
    /// Gets the inheritance modifier to use for the generated property.
    /// </summary>
    public InheritanceModifier Inheritance { get; init; }

    /// <summary>
    /// Gets a value indicating whether the generated property should use the <see langword="required"/> modifier.
    /// </summary>
    public bool UseRequired { get; init; }

    /// <summary>
    /// Gets list of property names which would be also notified when this property value is changed.
    /// </summary>
    /// <remarks>
    /// This functionality is a special case, and generally this list should be empty.
    /// </remarks>
    public string[] AlsoNotify { get; }
}
