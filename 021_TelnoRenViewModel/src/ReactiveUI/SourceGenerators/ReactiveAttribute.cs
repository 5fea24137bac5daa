#nullable enable

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Generates RaiseAndSetIfChanged syntax for backing fields.
/// </summary>
/// <example>
/// <code>
/// [Reactive]
/// private string? fieldName;
/// </code>
/// Would generate:
/// <code>
/// public string? FieldName
/// {
///     get => fieldName;
///     set => this.RaiseAndSetIfChanged(ref this.fieldName, value);
/// }
/// </code>
/// </example>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.ReactiveGenerator", "2.6.0.0")]
[global::System.AttributeUsage(global::System.AttributeTargets.Property | global::System.AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
internal sealed class ReactiveAttribute : global::System.Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ReactiveAttribute"/> class.
    /// </summary>
    /// <param name="alsoNotify">Indicates that RaisePropertyChanged should happen for the given properties when the property is set.</param>
    public ReactiveAttribute(params string[] alsoNotify) => AlsoNotify = alsoNotify;

    /// <summary>
    /// Gets the modifier for the set.
    /// </summary>
    public AccessModifier SetModifier { get; init; }

    /// <summary>
    /// Gets the inheritance modifier for the generated property.
    /// </summary>
    public InheritanceModifier Inheritance { get; init; }

    /// <summary>
    /// Gets a value indicating whether the generated property uses the required modifier.
    /// </summary>
    public bool UseRequired { get; init; } = false;

    /// <summary>
    /// Gets a value indicating which properties should be alerted when this property changes.
    /// </summary>
    public string[] AlsoNotify { get; }
}
