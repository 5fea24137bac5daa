namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Represents the inheritance modifiers that can be applied to generated code.
/// This controls how derived classes can interact with the generated members.
/// </summary>
internal enum InheritanceModifier
{
    /// <summary>
    /// No inheritance modifier - the member is sealed to the containing class.
    /// </summary>
    None,

    /// <summary>
    /// Virtual modifier allows the member to be overridden in derived classes.
    /// </summary>
    Virtual,

    /// <summary>
    /// Override modifier indicates the member overrides a virtual member from a base class.
    /// </summary>
    Override,

    /// <summary>
    /// New modifier hides a member inherited from a base class.
    /// </summary>
    New
}
