using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Indicates that generated code should apply <see cref="ReactiveUI.IReactiveObject"/> interface to an object.
/// </summary>
[GeneratedCode("ReactiveUI.SourceGenerators.ReactiveObjectGenerator", "2.6.0.0")]
#if !REACTIVEUI_SG_SHIPPED_BY_REACTIVEUI
[global::System.AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
#endif
internal sealed class IReactiveObjectAttribute : Attribute;
