using System;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

/// <summary>
/// Runs an action on a value inside an expression (e.g. freezing a new brush or transform) and
/// returns the same value.
/// </summary>
internal static class TapExtensions
{
    public static T Tap<T>(this T value, Action<T> action)
    {
        action(value);
        return value;
    }
}
