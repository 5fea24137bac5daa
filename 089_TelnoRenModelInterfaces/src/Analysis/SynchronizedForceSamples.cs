/*
 * Bundles the force samples from every plate at one time point with the device layout setting. The
 * samples are exposed as a read-only indexed list.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MotionCatalyst.Settings.Program;
using System;
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces.Analysis;

/// <summary>
/// As a record struct, equality compares the array by reference, so two instances whose equal
/// contents sit in different arrays are unequal.
/// </summary>
public readonly record struct SynchronizedForceSamples : IReadOnlyList<ForceSampleWithLayout>
{
    private readonly ForceSampleWithLayout[] _samples;

    public SynchronizedForceSamples(
        TimeSpan time,
        DeviceLayoutSetting deviceLayoutSetting,
        params ForceSampleWithLayout[] samples)
    {
        ArgumentNullException.ThrowIfNull(deviceLayoutSetting);
        ArgumentNullException.ThrowIfNull(samples);

        Time = time;
        DeviceLayoutSetting = deviceLayoutSetting;
        // A passed array is stored as is, not copied, so later changes by the caller show through
        // this list.
        _samples = samples;
    }

    public int Count => _samples.Length;

    public DeviceLayoutSetting DeviceLayoutSetting { get; }

    public TimeSpan Time { get; }

    /// <summary>
    /// An index outside 0 to Count - 1 throws IndexOutOfRangeException from the array.
    /// </summary>
    public ForceSampleWithLayout this[int index] => _samples[index];

    public IEnumerator<ForceSampleWithLayout> GetEnumerator() => ((IEnumerable<ForceSampleWithLayout>)_samples).GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
