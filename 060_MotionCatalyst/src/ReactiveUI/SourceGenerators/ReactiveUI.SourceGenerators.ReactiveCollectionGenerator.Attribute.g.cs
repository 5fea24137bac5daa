using System;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Marks a specific property to generate a BindableDerivedList.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "2.6.0.0")]
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
internal sealed class ReactiveCollectionAttribute : Attribute;
