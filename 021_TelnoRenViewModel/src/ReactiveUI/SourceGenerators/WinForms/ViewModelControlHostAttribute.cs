namespace ReactiveUI.SourceGenerators.WinForms;

/// <summary>
/// Generates a partial class for a ViewModelControlHost with the designated IViewFor.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.ViewModelControlHostGenerator", "2.6.0.0")]
[global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class ViewModelControlHostAttribute : global::System.Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ViewModelControlHostAttribute"/> class.
    /// </summary>
    /// <param name="baseType">The base type that the attribute is applied to. This argument specifies the UIElement type on the base object.</param>
    public ViewModelControlHostAttribute(string baseType)
    {
    }
}
