using System.Collections.ObjectModel;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Settings.Hardware;
using UnitsNet;

namespace TelnoRen.Model.Hardware.ForcePlate;

/// <summary>
/// Factory for creating a <see cref="DataSource{RawForceSample}"/> from <see cref="SimulatedForcePlateSettings"/>.
/// One data source is generated per mode; static mode uses a single repeated sample.
/// </summary>
public static class ForcePlateSimulationDataSourceFactory
{
    /// <summary>
    /// Creates a data source from simulation settings using the device layout for channel indices.
    /// </summary>
    /// <param name="settings">The simulation settings.</param>
    /// <param name="forcePlateVersion">The current force plate version (for random mode and layout).</param>
    /// <param name="samplePeriodMs">Simulated sample period in milliseconds (default 10).</param>
    /// <param name="durationMs">Total duration of generated data in milliseconds (default 5000).</param>
    /// <returns>A new data source with one <see cref="RawForceSample"/> per sample period.</returns>
    public static DataSource<RawForceSample> Create(SimulatedForcePlateSettings settings, IForcePlateVersion forcePlateVersion, int samplePeriodMs = 10, int durationMs = 5000)
    {
        // Every mode except random builds V2 six-channel samples whatever the plate version. Only
        // the random mode looks at the version.
        var data = settings.Mode switch
        {
            ForcePlateSimulationMode.NoLoad => CreateNoLoad(samplePeriodMs, durationMs),
            ForcePlateSimulationMode.StaticStanding => CreateStaticStanding(settings, samplePeriodMs, durationMs),
            ForcePlateSimulationMode.RandomLegacy => ForcePlateRandomDataSource.CreateRandomData(forcePlateVersion, samplePeriodMs.ms(), durationMs.ms(), rand: default),
            ForcePlateSimulationMode.SinusoidalAllChannels => CreateSinusoidalAllChannels(settings, samplePeriodMs, durationMs),
            ForcePlateSimulationMode.SinusoidalZWithMass => CreateSinusoidalZWithMass(settings, samplePeriodMs, durationMs),
            _ => throw new ArgumentOutOfRangeException(nameof(settings.Mode)),
        };

        // The mode name goes into the source name so the active simulation can be identified.
        return new DataSource<RawForceSample>($"Simulated ({settings.Mode})", data, samplePeriodMs.ms());
    }

    /// <summary>
    /// Creates data with zero force on all channels.
    /// </summary>
    static ReadOnlyCollection<RawForceSample> CreateNoLoad(int samplePeriodMs, int durationMs)
    {
        // Integer division truncates, so for example 5000 / 10 gives 500. A period of zero throws
        // DivideByZeroException.
        int count = durationMs / samplePeriodMs;
        return Enumerable.Range(0, count)
            .Select(i =>
            {
                var t = TimeSpan.FromMilliseconds(i * samplePeriodMs);
                // Each sample gets its own copy of the shared zero array. This way a change to one
                // sample cannot reach the others or the static array.
                return new RawForceSample(ForcePlateDataChannels.V2Indices.AllChannels, ForcePlateDataChannels.V2Indices.AllChannelsLookup, (float[])ZeroChannels.Clone(), t);
            })
            .ToList()
            .AsReadOnly();
    }

    /// <summary>
    /// Creates data with a constant single foot load: mass at the configured center of pressure.
    /// </summary>
    static ReadOnlyCollection<RawForceSample> CreateStaticStanding(SimulatedForcePlateSettings settings, int samplePeriodMs, int durationMs)
    {
        // The vertical channel carries the body weight as a force, so 80 kg becomes about 784.5 N.
        var totalForce = Force.FromKilogramsForce(settings.MassKg);
        var forceX = Force.Zero;
        var forceY = Force.Zero;
        var torqueZ = Torque.Zero;
        // The centre of pressure is turned into X/Y moments from the mass. Shear forces are zero,
        // and the plate-surface offset is zero.
        var copMoments = new Length2d(Length.FromMeters(settings.CopXMeters), Length.FromMeters(settings.CopYMeters));
        var mass = Mass.FromKilograms(settings.MassKg);
        ForcePlateHelper.CalculateMomentsFromCopAndForces(mass, copMoments, Length.Zero, forceX, forceY, out var moment1, out var moment2);
        // Forces and moments are converted from the TelnoRen axes to the Torbetro axes before
        // they are written to channels. The vertical force and Z torque are left out of this
        // conversion.
        ForcePlateHelper.TransformCoordinateSystemFromTelnoRenToTorbetro(ref forceX, ref forceY, ref moment1, ref moment2);

        // The channel values are computed once because they do not depend on time. Every sample
        // wraps this same array in a read-only view.
        var channelValues = new float[ForcePlateDataChannels.V2Indices.NumChannels];
        channelValues[ForcePlateDataChannels.V2Indices.Force1_X] = (float)forceX.Newtons;
        channelValues[ForcePlateDataChannels.V2Indices.Force1_Y] = (float)forceY.Newtons;
        channelValues[ForcePlateDataChannels.V2Indices.Force1_Z] = (float)totalForce.Newtons;
        channelValues[ForcePlateDataChannels.V2Indices.Torque1_X] = (float)moment1.NewtonMeters;
        channelValues[ForcePlateDataChannels.V2Indices.Torque1_Y] = (float)moment2.NewtonMeters;
        channelValues[ForcePlateDataChannels.V2Indices.Torque1_Z] = (float)torqueZ.NewtonMeters;

        int count = durationMs / samplePeriodMs;
        return Enumerable.Range(0, count)
            .Select(i =>
            {
                var t = TimeSpan.FromMilliseconds(i * samplePeriodMs);
                return new RawForceSample(ForcePlateDataChannels.V2Indices.AllChannels, ForcePlateDataChannels.V2Indices.AllChannelsLookup, channelValues.AsReadOnly(), t);
            })
            .ToList()
            .AsReadOnly();
    }

    /// <summary>
    /// Creates sinusoidal data in the Z direction only, on top of the weight of the configured mass (mass*g).
    /// </summary>
    static ReadOnlyCollection<RawForceSample> CreateSinusoidalZWithMass(SimulatedForcePlateSettings settings, int samplePeriodMs, int durationMs)
    {
        // The duration is trimmed to whole sine periods so that looping playback has no jump. For
        // example, 5000 ms at 0.5 Hz stays 5000, while 5000 ms at 0.3 Hz becomes 3333.
        durationMs = AdjustDurationForCleanLoop(durationMs, settings.FrequencyHz);
        int count = durationMs / samplePeriodMs;
        // The baseline is mass times standard gravity. For example, 75 kg gives about 735.5 N.
        var baseForceN = Mass.FromKilograms(settings.MassKg).Kilograms * 9.80665; // Newtons
        var amplitudeN = Force.FromKilogramsForce(settings.AmplitudeKgf).Newtons;
        var freq = settings.FrequencyHz;
        return Enumerable.Range(0, count)
            .Select(i =>
            {
                var t = TimeSpan.FromMilliseconds(i * samplePeriodMs);
                var tSec = t.TotalSeconds;
                // This is not clamped, so an amplitude larger than the weight gives a negative
                // vertical force here.
                var fz = (float)(baseForceN + amplitudeN * Math.Sin(2 * Math.PI * freq * tSec));

                // The literal order assumes the V2 layout is Fx, Fy, Fz, Tx, Ty, Tz.
                var values = new float[]{0, 0, fz, 0, 0, 0};
                return new RawForceSample(ForcePlateDataChannels.V2Indices.AllChannels, ForcePlateDataChannels.V2Indices.AllChannelsLookup, values, t);
            })
            .ToList()
            .AsReadOnly();
    }

    /// <summary>
    /// Returns the duration rounded down to a whole number of periods (at least one period).
    /// </summary>
    static int AdjustDurationForCleanLoop(int durationMs, double frequencyHz)
    {
        // A zero or negative frequency has no period, so the duration is returned unchanged.
        if (frequencyHz <= 0)
            return durationMs;
        double periodMs = 1000.0 / frequencyHz;
        // At least one period is kept, so a 1000 ms duration at 0.5 Hz is stretched to 2000 ms.
        int numPeriods = Math.Max(1, (int)(durationMs / periodMs));
        // The result truncates to whole milliseconds. For example, 3 periods of 333.33 ms give 999
        // ms.
        return (int)(numPeriods * periodMs);
    }

    /// <summary>
    /// Creates sinusoidal data with the same value and phase on all six channels.
    /// </summary>
    static ReadOnlyCollection<RawForceSample> CreateSinusoidalAllChannels(SimulatedForcePlateSettings settings, int samplePeriodMs, int durationMs)
    {
        durationMs = AdjustDurationForCleanLoop(durationMs, settings.FrequencyHz);
        int count = durationMs / samplePeriodMs;
        var amp = settings.AmplitudeNewtons;
        var omega = 2 * Math.PI * settings.FrequencyHz;
        return Enumerable.Range(0, count)
            .Select(i =>
            {
                var t = TimeSpan.FromMilliseconds(i * samplePeriodMs);
                var tSec = t.TotalSeconds;
                // All six channels carry the same value, with no baseline.
                var v = (float)(amp * Math.Sin(omega * tSec));
                return new RawForceSample(ForcePlateDataChannels.V2Indices.AllChannels, ForcePlateDataChannels.V2Indices.AllChannelsLookup, new float[] { v, v, v, v, v, v }, t);
            })
            .ToList()
            .AsReadOnly();
    }

    /// <summary>
    /// This length must match the V2 channel count. Callers clone it and never hand it out
    /// directly.
    /// </summary>
    static readonly float[] ZeroChannels = new float[6];
}
