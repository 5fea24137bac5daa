/*
 * Lists Splat registration kinds with fixed numeric values, with None as zero.
 */
namespace ReactiveUI.SourceGenerators;

#pragma warning disable CA1008 // Enums should have zero value

/// <summary>
/// Splat Registration Types.
/// </summary>
internal enum SplatRegistrationType
{
    None = 0,
    LazySingleton = 1,
    Constant = 2,
    PerRequest = 3,
}
