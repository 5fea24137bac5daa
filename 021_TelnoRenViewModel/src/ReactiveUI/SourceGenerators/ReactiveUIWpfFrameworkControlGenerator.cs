#nullable enable

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Generates RegisterViewsForViewModels code for the project.
/// </summary>
/// <example>
/// <code>
/// app.RegisterViewsForViewModelsSourceGenerated();
/// </code>
/// </example>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.IViewForGenerator", "2.6.0.0")]
[global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class IViewForAttribute : global::System.Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="IViewForAttribute"/> class.
    /// </summary>
    /// <param name="viewModelType">The view model type.</param>
    public IViewForAttribute(string viewModelType)
    {
    }

    /// <summary>
    /// Gets a value indicating how we wish to register this class with splat.
    /// </summary>
    public SplatRegistrationType RegistrationType { get; init; }

    /// <summary>
    /// Gets a value indicating how we wish to register this class that relates to the view model with splat.
    /// </summary>
    public SplatRegistrationType ViewModelRegistrationType { get; init; }
}

/// <summary>
/// Generates RegisterViewsForViewModels code for the project.
/// </summary>
/// <example>
/// <code>
/// [IViewFor&lt;FooViewModel&gt;]
/// public partial class FooView : IViewFor&lt;FooViewModel&gt;;
/// </code>
/// <code>
/// app.RegisterViewsForViewModelsSourceGenerated();
/// </code>
/// </example>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.IViewForGenerator", "2.6.0.0")]
[global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class IViewForAttribute<T> : global::System.Attribute
{
    /// <summary>
    /// Gets a value indicating how we wish to register this class with splat.
    /// </summary>
    public SplatRegistrationType RegistrationType { get; init; }

    /// <summary>
    /// Gets a value indicating how we wish to register this class that relates to the view model with splat.
    /// </summary>
    public SplatRegistrationType ViewModelRegistrationType { get; init; }
}

/// <summary>
/// The registration body is empty apart from the null check, so calling it currently registers no
/// views.
/// </summary>
internal static class ReactiveUISourceGeneratorsExtensions
{
    /// <summary>
    /// Registers all our classes with the dependency injection system.
    /// </summary>
    /// <exception cref="global::System.ArgumentNullException">Thrown if we are passed null.</exception>
    /// <param name="resolver">The resolver to register.</param>
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Used by code generation.")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.IViewForGenerator", "2.6.0.0")]
    public static void RegisterViewsForViewModelsSourceGenerated(this global::Splat.IMutableDependencyResolver resolver)
    {
        // The null check runs even though nothing else uses the resolver, so a null resolver fails
        // fast rather than passing silently.
        if (resolver is null)
        {
            // Both the generic and non-generic IViewFor attributes lead here; the parameter is
            // kept for code generation, which is why the unused-parameter warning is suppressed.
            throw new global::System.ArgumentNullException(nameof(resolver));
        }
    }
}
