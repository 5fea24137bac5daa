using System;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Marks a specific class for ReactiveObject generation.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveObjectGenerator", "2.6.0.0")]
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class IReactiveObjectAttribute : Attribute;
