using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Indicates that a method should be auto-generated with <see cref="ReactiveUI.ReactiveCommand"/>.
/// </summary>
[GeneratedCode("ReactiveUI.SourceGenerators.ReactiveCommandGenerator", "2.6.0.0")]
#if !REACTIVEUI_SG_SHIPPED_BY_REACTIVEUI
[global::System.AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
#endif
internal sealed class ReactiveCommandAttribute : Attribute
{
    /// <summary>
    /// Gets a custom expression to indicate the observer that should be used when the command can run.
    /// </summary>
    public string? CanExecute { get; init; }

    /// <summary>
    /// Gets an expression indicating the scheduler used to send notifications.
    /// If <see langword="null"/>, will use scheduler <see cref="RxSchedulers.MainThreadScheduler"/> if it can resolve it, otherwise will use the current thread.
    /// </summary>
    public string? OutputScheduler { get; init; }

    /// <summary>
    /// Gets the access modifier to use for the generated command.
    /// </summary>
    /// <value>
    /// By default, <see cref="ReactiveUI.SourceGenerators.PropertyAccessModifier.Inherited"/>.
    /// </value>
    public PropertyAccessModifier AccessModifier { get; init; }
}
