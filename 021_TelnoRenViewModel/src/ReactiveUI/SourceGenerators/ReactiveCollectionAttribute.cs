/*
 * Marker attribute for one property or field, with no settings and not inherited, read by the
 * ReactiveUI source generator.
 */
#nullable enable

namespace ReactiveUI.SourceGenerators;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.ReactiveGenerator", "2.6.0.0")]
[global::System.AttributeUsage(global::System.AttributeTargets.Property | global::System.AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
internal sealed class ReactiveCollectionAttribute : global::System.Attribute
{
}
