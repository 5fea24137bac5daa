/*
 * Builds a view of one pressure pad's frames for a take, either from live samples (CreateLive) or
 * from a saved take (CreatePlayback). Each entry point settles the filter configuration and then
 * hands off to the private Create overloads. Create orders the samples by time and drops repeated
 * timestamps. It then rejects frames the pad version and layout cannot use, derives a 0 or 180
 * degree turn from the layout orientation, and filters every frame through one
 * PressureDataProcessor. The resulting view keeps the raw and filtered samples side by side and
 * computes 10th/90th percentile bounds of the filtered values on demand.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using MelraLin.Utils.Profiling;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.Pressure;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Collect;
using TelnoRen.Utilities.Geometry;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.Analysis.DataViews;

public sealed class PressurePadView : IPressurePadView
{
    /// <summary>
    /// Wrapped in Lazy so the full scan of every filtered cell runs only on the first read of
    /// Percentile10_90, and later reads reuse the cached result; the result is null when no cell is
    /// positive.
    /// </summary>
    private readonly Lazy<MinMaxValue<int>?> _percentile10_90;

    public MinMaxValue<int>? Percentile10_90 => _percentile10_90.Value;

    private PressurePadView(
        PressurePadIdentifier deviceId,
        IReadOnlyList<PressureSample> rawSamples,
        IReadOnlyList<PressureSample> filteredSamples,
        PressurePadVersion pressurePadVersion,
        IPressurePadLayout pressurePadLayout,
        RectWithUnits sensitiveAreaRect,
        Angle rotation,
        bool isLeftHanded)
    {
        // A default identifier is rejected here; when this runs inside Create, the exception is
        // caught there and the caller gets null.
        if (deviceId.IsDefault())
            throw new ArgumentException(@"deviceId id is default/null", nameof(deviceId));

        DeviceVersion = pressurePadVersion ?? throw new ArgumentNullException(nameof(pressurePadVersion));
        PressurePadLayout = pressurePadLayout ?? throw new ArgumentNullException(nameof(pressurePadLayout));
        DeviceIdentifier = deviceId;
        RawSamples = rawSamples ?? throw new ArgumentNullException(nameof(rawSamples));
        FilteredSamples = filteredSamples;
        SensitiveAreaRect = sensitiveAreaRect;
        Rotation = rotation;
        IsLeftHanded = isLeftHanded;

        // The scan makes two passes: the first counts positive cells so the pooled buffer can be
        // sized, and the second copies them; zero and negative cells never enter the percentile.
        _percentile10_90 = new Lazy<MinMaxValue<int>?>(() =>
        {
            var totalNonZero = 0;
            foreach (var sample in FilteredSamples)
            {
                var rows = sample.Data.GetLength(0);
                var cols = sample.Data.GetLength(1);
                for (var r = 0; r < rows; r++)
                {
                    for (var c = 0; c < cols; c++)
                    {
                        if (sample.Data[r, c] > 0) totalNonZero++;
                    }
                }
            }

            // With no positive cell (no samples, or all-zero frames) there is nothing to rank, so
            // null is returned before any buffer is rented.
            if (totalNonZero == 0) return null;

            var pool = ArrayPool<int>.Shared;
            // The pool may hand back an array longer than requested, so the sort and the indexes
            // below use totalNonZero, never buffer.Length.
            var buffer = pool.Rent(totalNonZero);
            try
            {
                var count = 0;
                foreach (var sample in FilteredSamples)
                {
                    var rows = sample.Data.GetLength(0);
                    var cols = sample.Data.GetLength(1);
                    for (var r = 0; r < rows; r++)
                    {
                        for (var c = 0; c < cols; c++)
                        {
                            var val = sample.Data[r, c];
                            if (val > 0)
                                buffer[count++] = val;
                        }
                    }
                }

                // Only the filled prefix is sorted; slots beyond it may hold leftover pooled data.
                Array.Sort(buffer, 0, totalNonZero);

                // Nearest-rank percentile turned into a zero-based index, ceil(n*p/100)-1; for
                // n=25, low=(250+99)/100-1=2 and high=(2250+99)/100-1=22, and for n=1 both are 0.
                var low = ((totalNonZero * 10 + 99) / 100) - 1;
                var high = ((totalNonZero * 90 + 99) / 100) - 1;
                // The clamp keeps both indexes inside the filled, sorted range.
                low = Math.Max(0, Math.Min(low, totalNonZero - 1));
                high = Math.Max(0, Math.Min(high, totalNonZero - 1));
                var min = buffer[low];
                var max = buffer[high];
                return new MinMaxValue<int>(min, max);
            }
            finally
            {
                // The buffer goes back to the pool even if sorting throws; min and max were
                // already read into locals.
                pool.Return(buffer);
            }
        });
    }

    public PressurePadVersion DeviceVersion { get; }
    public IPressurePadLayout PressurePadLayout { get; }
    public PressurePadIdentifier DeviceIdentifier { get; }
    public IReadOnlyList<PressureSample> RawSamples { get; }
    public IReadOnlyList<PressureSample> FilteredSamples { get; }

    /// <summary>
    /// The position of the pressure platform on-screen.
    /// Used to translate the units of the pressure data to screen units.
    /// </summary>
    public RectWithUnits SensitiveAreaRect { get; }

    /// <summary>
    /// Sum of the layout's global rotation and the 0 or 180 degree turn chosen in Create.
    /// </summary>
    public Angle Rotation { get; }
    public bool IsLeftHanded { get; }

    /// <summary>
    /// Builds a pressure pad view from live plate data.
    /// </summary>
    public static PressurePadView? CreateLive(
        PressurePadDeviceSettings deviceSettings,
        PressureSample[] samples,
        PressurePadIdentifier identifier,
        bool isLeftHanded,
        PressurePadVersion pressurePadVersion,
        PressurePadSettings pressurePadSettings,
        DeviceLayoutSetting layoutSettings,
        IPressurePadLayout pressurePadLayout,
        DebugSettings debugSettings)
    {
        // Live creation throws on these missing arguments, whereas CreatePlayback returns null for
        // its missing inputs.
        ArgumentNullException.ThrowIfNull(pressurePadVersion);
        ArgumentNullException.ThrowIfNull(layoutSettings);
        ArgumentNullException.ThrowIfNull(pressurePadLayout);

        using var ppmeas = DotNetProfiler.Span("Pressure data");
        // Flip and mirror come from the device settings and travel inside PressureData, so Create
        // applies them to each frame in the same way it does for playback data.
        var ppSamples = new PressureData(samples.ToList(), GetFilterConfig(deviceSettings, pressurePadVersion, debugSettings), deviceSettings.Flip, deviceSettings.Mirror);
        // Without pad settings no layout id is known, so Create's lookup in the layout may find no
        // entry and the orientation then falls back to zero.
        var layoutDeviceId = pressurePadSettings?.LayoutDeviceId ?? Guid.Empty;
        return Create(ppSamples, identifier, layoutDeviceId, pressurePadVersion, isLeftHanded, layoutSettings, pressurePadLayout);
    }

    /// <summary>
    /// Precedence: custom device filter settings over the version default, and a debug override
    /// over both.
    /// </summary>
    private static PressureFilterConfig GetFilterConfig(PressurePadDeviceSettings deviceSettings, PressurePadVersion pressurePadVersion, DebugSettings debugSettings)
    {
        PressureFilterConfig filterConfig;

        if (deviceSettings.HasCustomFilterSettings())
        {
            filterConfig = deviceSettings.GetCustomFilterSettings();
        }
        else
        {
            filterConfig = pressurePadVersion.DefaultFilterConfig;
        }

        if (debugSettings.HasCustomFilterSettingsLive())
        {
            filterConfig = debugSettings.GetCustomFilterSettingsPlayback();
        }

        return filterConfig;
    }

    /// <summary>
    /// Builds a pressure pad view when loading a saved take.
    /// </summary>
    public static PressurePadView? CreatePlayback(DebugSettings debugSettings, PressureDataWithPlateId? ppData, bool isLeftHanded, PressurePadVersion pressurePadVersion, DeviceLayoutSetting layoutSettings, IPressurePadLayout pressurePadLayout)
    {
        // Missing take data, version or layout means the take simply has no pressure view, so null
        // is returned instead of throwing.
        if (ppData == null || pressurePadVersion == null || pressurePadLayout == null)
            return null;

        using var ppmeas = DotNetProfiler.Span("Pressure data");
        if (debugSettings.HasCustomFilterSettingsPlayback())
        {
            // The with-expressions build new instances carrying only the replaced filter config,
            // leaving the caller's ppData unchanged.
            ppData = ppData with { Data = ppData.Data with { FilterConfig = debugSettings.GetCustomFilterSettingsPlayback() } };
        }

        return Create(ppData, pressurePadVersion, isLeftHanded, layoutSettings, pressurePadLayout);
    }

    private static PressurePadView? Create(PressureDataWithPlateId ppData, PressurePadVersion pressurePadVersion, bool isLeftHanded, DeviceLayoutSetting layoutSettings, IPressurePadLayout pressurePadLayout)
    {
        // The TryParse result is ignored; an unparsable or missing id leaves layoutId at its
        // default, and the pad settings lookup in Create may then match nothing.
        Guid.TryParse(ppData.LayoutId, out var layoutId);
        return Create(ppData.Data, ppData.DeviceId, layoutId, pressurePadVersion, isLeftHanded, layoutSettings, pressurePadLayout);
    }

    private static PressurePadView? Create(PressureData pressureData, PressurePadIdentifier deviceId, Guid layoutId, PressurePadVersion pressurePadVersion, bool isLeftHanded, DeviceLayoutSetting layoutSettings, IPressurePadLayout pressurePadLayout)
    {
        using var measureCreateDataSourceMeasurement = DotNetProfiler.Span("PressurePadView.Create()");
        try
        {
            // Live data can have duplicate timestamps.
            var pressureViewSamples = Enumerable.DistinctBy(pressureData.Samples.OrderBy(x => x.Time), x => x.Time).ToList();
            // OrderBy is stable and DistinctBy keeps the first item per key, so among frames
            // sharing a timestamp the one earliest in the input survives.
            if (pressureViewSamples.Count == 0)
            {
                Log.Model.Warn(@"No pressure data passed in.");
                return null;
            }

            var firstPressureSample = pressureViewSamples[0];
            var lastPressureSample = pressureViewSamples[^1];
            // Every frame is checked, not only the first, because rows and columns below are read
            // from the first frame alone.
            var incompatibleFrame = pressureViewSamples.FirstOrDefault(s =>
                !PressureDataProcessor.FitsFrameSize(pressurePadVersion, pressurePadLayout, s.Rows, s.Columns));
            if (incompatibleFrame != null)
            {
                Log.Model.Warn($"Pressure data holds frames of {incompatibleFrame.Rows}x{incompatibleFrame.Columns}, which pressure pad version {pressurePadVersion.Version} ({pressurePadLayout.Rows}x{pressurePadLayout.Columns}) cannot use. The take gets no pressure view.");
                return null;
            }

            var rows = firstPressureSample.Rows;
            var columns = firstPressureSample.Columns;
            var startTime = firstPressureSample.Time;
            var endTime = lastPressureSample.Time;

            Log.Model.Trace($"[{pressureViewSamples.Count}] frames, resolution [{rows}x{columns}], start/end time [{startTime}]/[{endTime}].");
            Log.Model.Trace($"Take SPV={pressurePadVersion} filter={pressureData.FilterConfig})");
            var flip = pressureData.Flip;
            var mirror = pressureData.Mirror;
            var ppSettings = layoutSettings.PressurePads.FirstOrDefault(v => v.LayoutDeviceId == layoutId);
            var orientationAngle = (Angle)(ppSettings?.Orientation ?? Angle.Zero);
            // Folds any angle into 0 to 360, including negatives; for example -90 gives
            // (-90+360)%360=270 and 450 gives 90.
            var orientationDegrees = (orientationAngle.Degrees % 360 + 360) % 360; //To 0-360
            var rotateData = orientationDegrees is >= 90 and <= 270; //Instead of rotating x degrees, this case is equivalent to rotating 180 degrees
            var processor = new PressureDataProcessor(pressureData.FilterConfig, pressurePadVersion, pressurePadLayout);
            // Below 64 frames the frames are processed serially; larger takes use PLINQ with
            // AsOrdered, so filteredSamples[i] still pairs with pressureViewSamples[i]. Both local
            // functions share processor, rotateData, flip and mirror.
            List<PressureSample> filteredSamples = pressureViewSamples.Count < 64
                ? Serial()
                : ParallelLd();

            // A null result for any single frame discards the whole view instead of keeping a
            // partial one.
            if (filteredSamples.Contains(null)) return null;

            var sensitiveAreaRect = layoutSettings.GetRectGlobalPressure(ppSettings, true);
            var rotation = rotateData ? Angle.FromDegrees(180) : Angle.Zero;

            var globalRotation = layoutSettings.Rotation.Value + rotation;
            return new PressurePadView(deviceId, pressureViewSamples, filteredSamples, pressurePadVersion, pressurePadLayout, sensitiveAreaRect, globalRotation, isLeftHanded);

            // Capacity is preset because exactly one output is added per input frame.
            List<PressureSample> Serial()
            {
                // Serial sync API
                var result = new List<PressureSample>(pressureViewSamples.Count);
                for (int i = 0; i < pressureViewSamples.Count; i++)
                {
                    result.Add(processor.Process(pressureViewSamples[i], rotateData, flip, mirror));
                }

                return result;
            }

            List<PressureSample> ParallelLd()
            {
                // Basic partitioned parallel execution
                return pressureViewSamples.AsParallel().AsOrdered()
                    .Select(s => processor.Process(s, rotateData, flip, mirror))
                    .ToList();
            }
        }
        catch (Exception ex)
        {
            // Any exception in building the view, including the constructor's argument checks, is
            // logged and turned into null, so the take loads without a pressure view.
            Log.Model.Error(ex, @"Could not create pressure pad view.");
            return null;
        }
    }
}
