namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Access Modifier for Properties.
/// </summary>
internal enum PropertyAccessModifier
{
    /// <summary>
    /// Member order matches AccessModifier, minus Init, so shared members have equal numeric
    /// values.
    /// </summary>
    Public,
    Protected,
    Internal,
    Private,
    InternalProtected,
    PrivateProtected,
}
