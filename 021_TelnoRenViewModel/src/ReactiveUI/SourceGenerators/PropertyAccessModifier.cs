namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Property-specific access modifiers that can be applied to generated properties.
/// </summary>
internal enum PropertyAccessModifier
{
    /// <summary>
    /// Unlike AccessModifier this enum has no Init, so it cannot select an init accessor.
    /// </summary>
    Public,
    Protected,
    Internal,
    Private,
    InternalProtected,
    PrivateProtected
}
