#nullable enable

using Splat;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Extension class for <see cref="IViewFor{T}"/> view and view model registrations.
/// </summary>
internal static class ReactiveUISourceGeneratorsExtensions
{
    /// <summary>
    /// Registers all views with their corresponding view models in the Splat dependency resolver.
    /// </summary>
    /// <param name="resolver">Instance of <see cref="IMutableDependencyResolver"/>.</param>
    /// <exception cref="ArgumentNullException">resolver.</exception>
    [global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.IViewForGenerator", "2.6.0.0")]
    public static void RegisterViewsForViewModelsSourceGenerated(this global::Splat.IMutableDependencyResolver resolver)
    {
        if (resolver is null)
        {
            throw new global::System.ArgumentNullException(nameof(resolver));
        }
    }
}
