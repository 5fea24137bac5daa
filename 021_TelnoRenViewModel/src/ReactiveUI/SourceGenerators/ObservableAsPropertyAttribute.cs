#nullable enable

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Automatically generates ObservableAsPropertyHelper for a field or method.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.ObservableAsPropertyGenerator", "2.6.0.0")]
[global::System.AttributeUsage(global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
internal sealed class ObservableAsPropertyAttribute : global::System.Attribute
{
    /// <summary>
    /// Gets the name for the property.
    /// </summary>
    public string? PropertyName { get; init; }

    /// <summary>
    /// Gets a value indicating whether for this to be read only.
    /// </summary>
    public bool ReadOnly { get; init; } = true;

    /// <summary>
    /// Gets a value indicating whether to use Protected for the property setter.
    /// </summary>
    public bool UseProtected { get; init; } = false;

    /// <summary>
    /// Gets a value for the initial property value.
    /// </summary>
    public string? InitialValue { get; init; } = null;
}
