/*
 * Immutable view of centre-of-pressure data for display: the path segments, the area rectangle
 * they lie in, a pre-cache mode, an optional label and optional trail samples. The constructor
 * stores each argument as given, with no checks, and keeps the same array and list references.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Utilities.Geometry;

namespace TelnoRen.ViewModel.Interfaces;

public sealed class CenterOfPressureTraceVisualData
{
    public CenterOfPressureTraceVisualData(CopPath[] copPaths, RectWithUnits areaRect, PreCacheMode cacheMode, string? traceLabel = null, IReadOnlyList<TimeSample<Length2d>>? trailSamples = null)
    {
        this.CopPaths = copPaths;
        this.AreaRect = areaRect;
        this.CacheMode = cacheMode;
        this.TraceLabel = traceLabel;
        TrailSamples = trailSamples;
    }
    /// <summary>
    /// Each access builds a new instance with no paths, an all-zero rectangle and no pre-caching,
    /// while the label and trail stay null.
    /// </summary>
    public static CenterOfPressureTraceVisualData Empty => new(Array.Empty<CopPath>(), new RectWithUnits(UnitsNet.Length.Zero, UnitsNet.Length.Zero, UnitsNet.Length.Zero, UnitsNet.Length.Zero, Length2d.Zero), PreCacheMode.None);
    public RectWithUnits AreaRect { get; }
    public CopPath[] CopPaths { get; }
    /// <summary>
    /// Read from AreaRect each time, so it always matches the rectangle.
    /// </summary>
    public Length2d Dimensions => AreaRect.Size;
    public PreCacheMode CacheMode { get; }
    public string? TraceLabel { get; }
    public IReadOnlyList<TimeSample<Length2d>>? TrailSamples { get; }
}
