#nullable enable


namespace ReactiveUI.SourceGenerators;

/// <summary>
/// An <see cref="System.Attribute"/> that can be used to register views and their view models for dependency resolution. The annotated type serves as the view model and will be resolved as a
/// singleton.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.IViewForGenerator", "2.6.0.0")]
[global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class IViewForAttribute<T> : global::System.Attribute
{
    /// <summary>
    /// Gets or inits the type of registration to be used for the view itself.
    /// </summary>
    public SplatRegistrationType RegistrationType { get; init; }

    /// <summary>
    /// Gets or inits the type of registration to be used for the view model.
    /// </summary>
    public SplatRegistrationType ViewModelRegistrationType { get; init; }
}
