#nullable enable

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Generates reactive commands for the specific method on usings ReactiveUI's ReactiveCommand.
/// </summary>
/// <example>
/// <code>
/// [ReactiveCommand]
/// private void Save()
/// {
///     // Do some saving.
/// }
///
/// [ReactiveCommand(CanExecute = nameof(canSave), OutputScheduler = "new global::System.Reactive.Concurrency.TaskPoolScheduler()")]
/// private void Save()
/// {
///     // Do some saving.
/// }
/// </code>
/// </example>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.ReactiveCommandGenerator", "2.6.0.0")]
[global::System.AttributeUsage(global::System.AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
internal sealed class ReactiveCommandAttribute : global::System.Attribute
{
    /// <summary>
    /// The canExecute property for the ReactiveCommand.
    /// </summary>
    public string? CanExecute { get; init; }

    /// <summary>
    /// The scheduler to publish the output on.
    /// </summary>
    public string? OutputScheduler { get; init; }

    /// <summary>
    /// Gets the modifier for the generated Command.
    /// </summary>
    public PropertyAccessModifier AccessModifier { get; init; }
}
