/*
 * Maps each ChartColorEnum value to one frozen SolidColorBrush for chart fills and a separate one
 * for strokes, building each brush only once per color. Each public extension method looks the
 * color up in its own ConcurrentDictionary and, on a miss, calls the matching private factory. The
 * factory parses a hex ARGB string through the shared BrushConverter, freezes the result and
 * returns it for the cache to store.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Media;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.ViewModel.Analysis.DataBoxes;

/// <summary>
/// Provides cached <see cref="SolidColorBrush"/> instances for DataBox series.
/// Brushes are created once per color on first use and frozen.
/// </summary>
public static class GraphColorBrushes
{
    /// <summary>
    /// Fill brushes keyed by color. Entries are added on first request and never removed, so this
    /// holds at most one brush per enum value.
    /// </summary>
    private static readonly ConcurrentDictionary<ChartColorEnum, SolidColorBrush> ChartFillBrushes = new();
    /// <summary>
    /// Kept apart from the fill cache because most colors map to a different ARGB string for
    /// strokes than for fills.
    /// </summary>
    private static readonly ConcurrentDictionary<ChartColorEnum, SolidColorBrush> ChartStrokeBrushes = new();
    private static readonly BrushConverter BrushConverter = new();

    /// <summary>
    /// Extension method, so callers write color.GetChartFillBrush(). If first calls race, GetOrAdd
    /// may run the factory more than once, but only one brush is stored and returned to all
    /// callers.
    /// </summary>
    public static SolidColorBrush GetChartFillBrush(this ChartColorEnum chartColor) =>
        ChartFillBrushes.GetOrAdd(chartColor, c => StaticGetChartFillColorBrush(c));

    public static SolidColorBrush GetChartStrokeBrush(this ChartColorEnum chartColor) =>
        ChartStrokeBrushes.GetOrAdd(chartColor, c => StaticGetChartBorderColorBrush(c));

    /// <summary>
    /// Most fill strings have an alpha below FF, so fills stay translucent. For example, #4D0040FF
    /// has alpha 0x4D = 77 of 255, about 30% opacity.
    /// </summary>
    private static SolidColorBrush StaticGetChartFillColorBrush(ChartColorEnum chartColor)
    {
        // An unlisted enum value throws in the default arm. GetOrAdd then stores nothing, so every
        // later call for that value throws again.
        var brush = chartColor switch
        {
            ChartColorEnum.Blue2 => (SolidColorBrush)BrushConverter.ConvertFrom("#4D0040FF")!,
            ChartColorEnum.Teal2 => (SolidColorBrush)BrushConverter.ConvertFrom("#FF166D63")!,

            ChartColorEnum.Green => (SolidColorBrush)BrushConverter.ConvertFrom("#CC1C8057")!,
            ChartColorEnum.Magenta => (SolidColorBrush)BrushConverter.ConvertFrom("#CC8D2797")!,
            ChartColorEnum.Pink => (SolidColorBrush)BrushConverter.ConvertFrom("#72C874D9")!,
            ChartColorEnum.Grey => (SolidColorBrush)BrushConverter.ConvertFrom("#99F0EDEB")!,
            ChartColorEnum.Purple => (SolidColorBrush)BrushConverter.ConvertFrom("#397322D1")!,
            ChartColorEnum.Blue => (SolidColorBrush)BrushConverter.ConvertFrom("#CC1C6E80")!,
            ChartColorEnum.Teal => (SolidColorBrush)BrushConverter.ConvertFrom("#FF3DC5AC")!,
            ChartColorEnum.Green2 => (SolidColorBrush)BrushConverter.ConvertFrom("#991FB21F")!,
            ChartColorEnum.Green3 => (SolidColorBrush)BrushConverter.ConvertFrom("#72169322")!,
            ChartColorEnum.Yellow => (SolidColorBrush)BrushConverter.ConvertFrom("#B2A1A638")!,
            ChartColorEnum.Red => (SolidColorBrush)BrushConverter.ConvertFrom("#80C10202")!,
            ChartColorEnum.LightGrey => (SolidColorBrush)BrushConverter.ConvertFrom("#80B2B2B2")!,
            ChartColorEnum.Green4 => (SolidColorBrush)BrushConverter.ConvertFrom("#7248A409")!,
            ChartColorEnum.Orange => (SolidColorBrush)BrushConverter.ConvertFrom("#72CD8722")!,
            ChartColorEnum.Orange2 => (SolidColorBrush)BrushConverter.ConvertFrom("#72DB5D1D")!,
            ChartColorEnum.Red2 => (SolidColorBrush)BrushConverter.ConvertFrom("#66BF2804")!,

            _ => throw new ArgumentOutOfRangeException(nameof(chartColor), chartColor, null),
        };

        // Freezing makes the brush read-only and usable from any thread, which the shared cache
        // needs because one instance goes to every caller.
        brush?.Freeze();
        return brush;
    }

    /// <summary>
    /// Covers the same colors as the fill factory. Every stroke except Grey has alpha FF, and Grey
    /// and Teal reuse their fill strings.
    /// </summary>
    private static SolidColorBrush StaticGetChartBorderColorBrush(ChartColorEnum chartColor)
    {
        var brush = chartColor switch
        {
            ChartColorEnum.Blue2 => (SolidColorBrush)BrushConverter.ConvertFrom("#FF0040FF")!,
            ChartColorEnum.Teal2 => (SolidColorBrush)BrushConverter.ConvertFrom("#FF00D9C0")!,

            ChartColorEnum.Green => (SolidColorBrush)BrushConverter.ConvertFrom("#FF11A863")!,
            ChartColorEnum.Magenta => (SolidColorBrush)BrushConverter.ConvertFrom("#FFC61ED6")!,
            ChartColorEnum.Pink => (SolidColorBrush)BrushConverter.ConvertFrom("#FFC874D9")!,
            ChartColorEnum.Grey => (SolidColorBrush)BrushConverter.ConvertFrom("#99F0EDEB")!,
            ChartColorEnum.Purple => (SolidColorBrush)BrushConverter.ConvertFrom("#FF7322D1")!,
            ChartColorEnum.Blue => (SolidColorBrush)BrushConverter.ConvertFrom("#FF148EB2")!,
            ChartColorEnum.Teal => (SolidColorBrush)BrushConverter.ConvertFrom("#FF3DC5AC")!,
            ChartColorEnum.Green2 => (SolidColorBrush)BrushConverter.ConvertFrom("#FF1FB21F")!,
            ChartColorEnum.Green3 => (SolidColorBrush)BrushConverter.ConvertFrom("#FF169322")!,
            ChartColorEnum.Yellow => (SolidColorBrush)BrushConverter.ConvertFrom("#FFD0D644")!,
            ChartColorEnum.Red => (SolidColorBrush)BrushConverter.ConvertFrom("#FFC10202")!,
            ChartColorEnum.LightGrey => (SolidColorBrush)BrushConverter.ConvertFrom("#FFBFBFBF")!,
            ChartColorEnum.Green4 => (SolidColorBrush)BrushConverter.ConvertFrom("#FF48A409")!,
            ChartColorEnum.Orange => (SolidColorBrush)BrushConverter.ConvertFrom("#FFDC851B")!,
            ChartColorEnum.Orange2 => (SolidColorBrush)BrushConverter.ConvertFrom("#FFDB5D1D")!,
            ChartColorEnum.Red2 => (SolidColorBrush)BrushConverter.ConvertFrom("#FFBF2804")!,

            _ => throw new ArgumentOutOfRangeException(nameof(chartColor), chartColor, null),
        };

        // Frozen for the same reason as fill brushes, since the cached instance is shared.
        brush?.Freeze();
        return brush;
    }
}
