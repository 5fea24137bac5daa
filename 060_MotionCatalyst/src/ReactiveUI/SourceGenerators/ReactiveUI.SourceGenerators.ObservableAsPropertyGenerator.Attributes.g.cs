using System;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Marks a field or property to be used as the source of the generated <c>ObservableAsPropertyHelper</c>.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ObservableAsPropertyGenerator", "2.6.0.0")]
[global::System.AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
internal sealed class ObservableAsPropertyAttribute : global::System.Attribute
{
    /// <summary>
    /// Gets or inits a value indicating whether the resulting property should be read-only.
    /// Defaults to <see langword="true"/>.
    /// </summary>
    public bool ReadOnly { get; init; } = true;

    /// <summary>
    /// Gets or inits a custom property name to be used for the generated property.
    /// </summary>
    public string? PropertyName { get; init; }

    /// <summary>
    /// Gets or inits a value indicating whether the generated property should be declared as protected.
    /// </summary>
    public bool UseProtected { get; init; }

    /// <summary>
    /// Gets or inits the initial literal value assigned to the generated backing field.
    /// </summary>
    public string? InitialValue { get; init; }
}
