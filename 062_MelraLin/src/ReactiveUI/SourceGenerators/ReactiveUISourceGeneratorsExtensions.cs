using Splat;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Extension methods for <see cref="IMutableDependencyResolver"/> supporting source-generated view resolution.
/// </summary>
internal static class ReactiveUISourceGeneratorsExtensions
{
    /// <summary>
    /// Registers views as implementations of <c>IViewFor&lt;TViewModel&gt;</c> with the service locator for weak view resolution.
    /// This is a source-generated version that doesn't use reflection.
    /// </summary>
    /// <param name="resolver">The object to use to register the view.</param>
    [global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.IViewForGenerator", "2.6.0.0")]
    public static void RegisterViewsForViewModelsSourceGenerated(this IMutableDependencyResolver resolver)
    {
        // This null check is the whole body, so calling it with a null resolver throws
        // ArgumentNullException and registers nothing.
        if (resolver is null)
        {
            throw new global::System.ArgumentNullException(nameof(resolver));
        }
    }
}
