using System;

namespace ReactiveUI.SourceGenerators.WinForms;

/// <summary>
/// Provides marker information to a source code generator to add the
/// relevant traits that a RoutedControlHost should have.
/// </summary>
#if !REACTIVEUI_SG_SHIPPED_BY_REACTIVEUI
[global::System.AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
#endif
[global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.RoutedControlHostGenerator", "2.6.0.0")]
internal sealed class RoutedControlHostAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RoutedControlHostAttribute"/> class.
    /// </summary>
    /// <param name="baseType">The type that created this RoutedControlHost.</param>
    public RoutedControlHostAttribute(string baseType)
    {
    }
}
