using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Attribute that marks a view type for ViewModel registration source generation.
/// The view will be registered as an implementation of <c>IViewFor&lt;TViewModel&gt;</c>.
/// </summary>
/// <typeparam name="T">The view model type this view binds to.</typeparam>
[GeneratedCode("ReactiveUI.SourceGenerators.IViewForGenerator", "2.6.0.0")]
#if !REACTIVEUI_SG_SHIPPED_BY_REACTIVEUI
[global::System.AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
#endif
internal sealed class IViewForAttribute<T> : Attribute
{
    /// <summary>
    /// Gets the Splat registration type used to register this view.
    /// </summary>
    /// <value>
    /// By default, <see cref="SplatRegistrationType.HasImplementation"/>.
    /// </value>
    public SplatRegistrationType RegistrationType { get; init; }

    /// <summary>
    /// Gets the Splat registration type used for view model registration.
    /// </summary>
    /// <value>
    /// By default, <see cref="SplatRegistrationType.IsNow"/>.
    /// </value>
    public SplatRegistrationType ViewModelRegistrationType { get; init; }
}

/// <summary>
/// Attribute that marks a view type for ViewModel registration source generation.
/// The view will be registered as an implementation of <c>IViewFor&lt;TViewModel&gt;</c>.
/// </summary>
[GeneratedCode("ReactiveUI.SourceGenerators.IViewForGenerator", "2.6.0.0")]
#if !REACTIVEUI_SG_SHIPPED_BY_REACTIVEUI
[global::System.AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
#endif
internal sealed class IViewForAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="IViewForAttribute"/> class.
    /// </summary>
    /// <param name="viewModelType">The type of the ViewModel.</param>
    public IViewForAttribute(string viewModelType)
    {
    }

    /// <summary>
    /// Gets the Splat registration type used to register this view.
    /// </summary>
    /// <value>
    /// By default, <see cref="SplatRegistrationType.HasImplementation"/>.
    /// </value>
    public SplatRegistrationType RegistrationType { get; init; }

    /// <summary>
    /// Gets the Splat registration type used for view model registration.
    /// </summary>
    /// <value>
    /// By default, <see cref="SplatRegistrationType.IsNow"/>.
    /// </value>
    public SplatRegistrationType ViewModelRegistrationType { get; init; }
}
