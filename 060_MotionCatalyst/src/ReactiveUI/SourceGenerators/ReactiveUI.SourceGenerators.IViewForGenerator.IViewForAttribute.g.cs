#nullable enable


namespace ReactiveUI.SourceGenerators;

/// <summary>
/// An <see cref="System.Attribute"/> that can be used to register views and their view models for dependency resolution.
/// </summary>
/// <param name="viewModelType">The type of the view model.</param>
[global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.IViewForGenerator", "2.6.0.0")]
[global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class IViewForAttribute(string viewModelType) : global::System.Attribute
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
