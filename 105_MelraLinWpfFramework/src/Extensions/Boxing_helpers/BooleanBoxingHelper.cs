namespace MelraLin.WpfFramework.Extensions.Boxing_helpers;

/// <summary>
/// Boxes booleans to two shared objects, so dependency properties do not allocate for every value.
/// </summary>
internal static class BooleanBoxingHelper
{
    public static readonly object TrueBox = true;
    public static readonly object FalseBox = false;

    public static object Box(bool value) => value ? TrueBox : FalseBox;

    public static bool Unbox(object? value) => value is true;
}
