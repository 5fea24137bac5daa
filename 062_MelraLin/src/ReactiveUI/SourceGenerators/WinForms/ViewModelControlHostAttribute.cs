using System;

namespace ReactiveUI.SourceGenerators.WinForms;

/// <summary>
/// Provides marker information to a source code generator to add the
/// relevant traits that a ViewModelViewHost should have.
/// </summary>
#if !REACTIVEUI_SG_SHIPPED_BY_REACTIVEUI
[global::System.AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
#endif
[global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ViewModelControlHostGenerator", "2.6.0.0")]
internal sealed class ViewModelControlHostAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ViewModelControlHostAttribute"/> class.
    /// </summary>
    /// <param name="baseType">The type that created this ViewModelControlHost.</param>
    public ViewModelControlHostAttribute(string baseType)
    {
    }
}
