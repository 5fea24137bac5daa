/*
 * Records that describe pressure-pad frames for drawing. Each frame holds a sample, per-cell
 * bounds and a normalization range. Interframe data holds the sensitive area and its
 * counter-clockwise rotation. Host data bundles the timed frames with live and pre-cache flags and
 * a range. Null samples, bounds or frame lists are rejected with ArgumentNullException.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using TelnoRen.Utilities.Geometry;

namespace TelnoRen.ViewModel.Interfaces;

public sealed record PressureDataVisualFrameData
{
    public MinMaxValue<int> PressureDataNormalizationRange { get; init; }

    public SIRectangle[,] SampleBounds;

    public PressureSample Sample;

    public PressureDataVisualFrameData(PressureSample Sample, SIRectangle[,] SampleBounds, MinMaxValue<int> PressureDataNormalizationRange)
    {
        this.PressureDataNormalizationRange = PressureDataNormalizationRange;
        this.SampleBounds = SampleBounds ?? throw new ArgumentNullException(nameof(SampleBounds));
        this.Sample = Sample ?? throw new ArgumentNullException(nameof(Sample));
    }

    /// <summary>
    /// Written by hand because the record uses an explicit constructor instead of positional
    /// parameters, and it returns values in the constructor's order.
    /// </summary>
    public void Deconstruct(out PressureSample Sample, out SIRectangle[,] SampleBounds, out MinMaxValue<int> PressureDataNormalizationRange)
    {
        Sample = this.Sample;
        SampleBounds = this.SampleBounds;
        PressureDataNormalizationRange = this.PressureDataNormalizationRange;
    }
}

public sealed record PressureDataVisualInterframeData(RectWithUnits SensitiveAreaRect, UnitsNet.Angle RotationCcw);

public sealed record PressureVisualHostData(bool IsLiveData, bool PreCacheData, MinMaxValue<int> PressureDataNormalizationRange, IReadOnlyList<TimeSample<PressureDataVisualFrameData>> FrameData)
{
    /// <summary>
    /// Redeclares the positional property so that a null list throws at construction.
    /// </summary>
    public IReadOnlyList<TimeSample<PressureDataVisualFrameData>> FrameData { get; } = FrameData ?? throw new ArgumentNullException(nameof(FrameData));
}
