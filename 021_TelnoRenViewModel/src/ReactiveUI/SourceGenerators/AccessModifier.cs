namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Available access modifiers that can be applied to generated code.
/// </summary>
internal enum AccessModifier
{
    /// <summary>
    /// The generator uses these to choose the access keyword of generated code.
    /// </summary>
    Public,
    Protected,
    Internal,
    Private,
    InternalProtected,
    PrivateProtected,
    Init
}
