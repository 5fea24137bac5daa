/*
 * Parameterless marker attribute for classes, allowed once per class and not inherited. It has no
 * settings and is read by the ReactiveUI source generator.
 */
#nullable enable

namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Generates IReactiveObject Boilerplate code.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.ReactiveObjectGenerator", "2.6.0.0")]
[global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class IReactiveObjectAttribute : global::System.Attribute
{
    public IReactiveObjectAttribute()
    {
    }
}
