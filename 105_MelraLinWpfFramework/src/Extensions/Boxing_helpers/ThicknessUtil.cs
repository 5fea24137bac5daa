using System;
using System.Windows;

namespace MelraLin.WpfFramework.Extensions.Boxing_helpers;

/// <summary>
/// Coercion helpers for Thickness dependency properties.
/// </summary>
internal static class ThicknessUtil
{
    /// <summary>Negative sides become zero.</summary>
    public static Thickness CoerceNonNegative(object owner, Thickness value) =>
        new(Math.Max(0, value.Left), Math.Max(0, value.Top), Math.Max(0, value.Right), Math.Max(0, value.Bottom));
}
