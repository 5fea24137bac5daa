using System;

namespace ReactiveUI.SourceGenerators.WinForms;

/// <summary>
/// Marks the specific class for RoutedControlHosr code generation.
/// </summary>
/// <param name="baseType">Base type generator.</param>
[global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.RoutedControlHostGenerator", "2.6.0.0")]
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class RoutedControlHostAttribute(string baseType) : Attribute;
