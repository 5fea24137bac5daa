namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Inheritance (scope) modifiers for properties.
/// </summary>
internal enum InheritanceModifier
{
    /// <summary>
    /// None is the zero value, so a default instance means no inheritance modifier.
    /// </summary>
    None,
    Virtual,
    Override,
    New,
}
