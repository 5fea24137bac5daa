using System;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Marks a specific field or property for ReactiveProperty generation.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "2.6.0.0")]
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
internal sealed class ReactiveAttribute(params string[] alsoNotify) : Attribute
{
    /// <summary>
    /// Gets or inits the property SetModifier.
    /// </summary>
    public AccessModifier SetModifier { get; init; }

    /// <summary>
    /// Gets or sets the property inheritance modifier.
    /// </summary>
    public InheritanceModifier Inheritance { get; init; }

    /// <summary>
    /// Gets the also notify property list.
    /// </summary>
    public string[] AlsoNotify { get; } = alsoNotify;

    /// <summary>
    /// Gets or sets wether the 'required' needs to be defined on a property.
    /// </summary>
    public bool UseRequired { get; init; }
}
