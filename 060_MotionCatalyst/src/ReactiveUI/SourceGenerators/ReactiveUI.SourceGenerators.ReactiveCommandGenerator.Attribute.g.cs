using System;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Marks a specific method for ReactiveCommand creation.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveCommandGenerator", "2.6.0.0")]
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
internal sealed class ReactiveCommandAttribute : Attribute
{
    /// <summary>
    /// Gets or inits the CanExecute property.
    /// </summary>
    public string? CanExecute { get; init; }

    /// <summary>
    /// Gets or inits the output scheduler.
    /// </summary>
    public string? OutputScheduler { get; init; }

    /// <summary>
    /// Gets or inits the property access modifier.
    /// </summary>
    public PropertyAccessModifier AccessModifier { get; init; }
}
