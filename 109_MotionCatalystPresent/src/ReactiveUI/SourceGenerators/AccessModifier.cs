namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Access modifiers for Property.
/// </summary>
internal enum AccessModifier
{
    Public,
    Protected,
    Internal,
    Private,
    InternalProtected,
    PrivateProtected,

    /// <summary>
    /// Init is the only member absent from PropertyAccessModifier, so values do not map one-to-one.
    /// </summary>
    Init,
}
