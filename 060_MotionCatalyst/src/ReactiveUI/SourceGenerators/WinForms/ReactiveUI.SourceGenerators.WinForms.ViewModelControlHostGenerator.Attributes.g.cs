using System;

namespace ReactiveUI.SourceGenerators.WinForms;

/// <summary>
/// Marks the specific class for ViewModelControlHost code generation.
/// </summary>
/// <param name="baseType">Base type generator.</param>
[global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ViewModelControlHostGenerator", "2.6.0.0")]
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class ViewModelControlHostAttribute(string baseType) : Attribute;
