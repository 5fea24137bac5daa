using MelraLin.MotionCatalyst.DomainModel.Collect;
using System.Collections.Generic;

namespace MelraLin.Collect.Core.PressurePad;



/// <summary>
/// Represents multiple squence of pressure samples
/// </summary>
public sealed record PressureData
{
    /// <summary>
    /// Backing list is shared with the caller, not copied; changes made through Samples change this
    /// record.
    /// </summary>
    private readonly List<PressureSample> _pressureSamples;

    /// <summary>
    /// Represents multiple squence of pressure samples
    /// </summary>
    /// <param name="pressureSamples">the list of pressure samples</param>
    public PressureData(List<PressureSample> pressureSamples) : this(pressureSamples, PressureFilterConfig.None, false, false)
    {
    }

    /// <summary>
    /// Represents multiple squence of pressure samples
    /// </summary>
    /// <param name="pressureSamples">the list of pressure samples</param>
    public PressureData(List<PressureSample> pressureSamples, PressureFilterConfig filterConfig, bool flip, bool mirror)
    {
        FilterConfig = filterConfig;
        Flip = flip;
        Mirror = mirror;
        // A null list becomes an empty one, so Rows, Columns and Count return 0 instead of
        // throwing.
        _pressureSamples = pressureSamples ?? [];
    }

    public List<PressureSample> Samples { get => _pressureSamples; init => _pressureSamples = value; }

    public PressureFilterConfig FilterConfig { get; init; }

    /// <summary>
    /// flip the image.  A = C, B = D
    /// </summary>
    public bool Flip { get; }

    /// <summary>
    /// mirror the image.  A = B, C = D
    /// </summary>
    public bool Mirror { get; }

    /// <summary>
    /// Assumes every sample has the first sample's dimensions.
    /// </summary>
    public int Rows => _pressureSamples.Count != 0 ? _pressureSamples[0].Rows : 0;

    public int Columns => _pressureSamples.Count != 0 ? _pressureSamples[0].Columns : 0;

    /// <summary>
    /// Number of samples in the list
    /// </summary>
    public int Count => _pressureSamples.Count;
}
