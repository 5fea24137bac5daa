namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Access modifiers for generated property setters.
/// </summary>
internal enum AccessModifier
{
    Public,
    Protected,
    Internal,
    Private,
    InternalProtected,
    PrivateProtected,
    Init,
}

/// <summary>
/// Inheritance modifiers for generated properties.
/// </summary>
internal enum InheritanceModifier
{
    None,
    Virtual,
    Override,
    New,
}

/// <summary>
/// Access modifiers for generated properties.
/// </summary>
internal enum PropertyAccessModifier
{
    Public,
    Protected,
    Internal,
    Private,
    InternalProtected,
    PrivateProtected,
}

/// <summary>
/// Registration types used with the Splat dependency resolver.
/// </summary>
internal enum SplatRegistrationType
{
    None,
    LazySingleton,
    Constant,
    PerRequest,
}
