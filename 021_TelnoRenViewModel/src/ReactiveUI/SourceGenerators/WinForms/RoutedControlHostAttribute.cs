namespace ReactiveUI.SourceGenerators.WinForms;

/// <summary>
/// Generates a routed control host.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.RoutedControlHostGenerator", "2.6.0.0")]
[global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class RoutedControlHostAttribute : global::System.Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RoutedControlHostAttribute"/> class.
    /// </summary>
    /// <param name="baseType">The base type that the attribute is applied to. This argument specifies the type of base object.</param>
    public RoutedControlHostAttribute(string baseType)
    {
    }
}
