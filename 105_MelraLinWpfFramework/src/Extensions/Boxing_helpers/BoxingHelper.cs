namespace MelraLin.WpfFramework.Extensions.Boxing_helpers;

/// <summary>
/// Unboxes dependency-property values; a null value (unset) becomes default(T).
/// </summary>
internal static class BoxingHelper<T>
{
    public static T Unbox(object? value) => value is T t ? t : default!;
}
