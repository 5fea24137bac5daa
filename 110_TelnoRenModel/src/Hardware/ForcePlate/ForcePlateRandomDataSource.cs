using System.Collections.ObjectModel;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace TelnoRen.Model.Hardware.ForcePlate;

/// <summary>
/// Random data source for force plate <see cref="RawForceSample"/>s.
/// <remarks>This handles creating random data sources across different version hardware for the force plates.</remarks>
/// </summary>
public static class ForcePlateRandomDataSource
{
    /// <summary>
    /// Creates a simulated data source with <see cref="RawForceSample"/>s.
    /// </summary>
    /// <param name="forcePlateVersion">The current force plate version.</param>
    /// <param name="rand">The random instance to use.</param>
    /// <param name="samplePeriodMs">How long in time between GetSample() calls to simulate reads, defaults to 10ms/100 hz.</param>
    /// <param name="durationPeriodMs">How long the test data should last, defaults to 5 seconds.</param>
    /// <returns>The simulated data.</returns>
    public static DataSource<RawForceSample> CreateRandomDataSource(IForcePlateVersion forcePlateVersion, Random? rand = default, int samplePeriodMs = 10, int durationPeriodMs = 5000)
    {
        // Both the generated data and the data source use the same sample period, so each sample's
        // timestamp advances by exactly one read interval. With the defaults that is 500 samples
        // 10 ms apart.
        var data = CreateRandomData(forcePlateVersion, samplePeriodMs.ms(), durationPeriodMs.ms(), rand);
        return new DataSource<RawForceSample>("Random data", data, samplePeriodMs.ms());
    }

    /// <summary>
    /// Creates random raw force sample data.
    /// </summary>
    /// <param name="forcePlateVersion">The current force plate version.</param>
    /// <param name="samplePeriod">How long in time between GetSample() calls to simulate reads.</param>
    /// <param name="durationPeriod">How long the test data should last.</param>
    /// <param name="rand">The random instance to use.</param>
    /// <returns>The read only collection of data for this version of the plates.</returns>
    public static ReadOnlyCollection<RawForceSample> CreateRandomData(IForcePlateVersion forcePlateVersion, TimeSpan samplePeriod, TimeSpan durationPeriod, Random? rand)
    {
        // A fresh unseeded Random is used when none is passed, so repeated calls give different
        // data. Pass a seeded instance to get a repeatable sequence.
        rand = rand ?? new Random();

        // The ranges are in kilogram-force and each value is converted to newtons when drawn. For
        // example, 10 to 100 kgf is about 98 to 981 N.
        var minForce = Force.FromKilogramsForce(10);
        var maxForce = Force.FromKilogramsForce(100);
        // Torque uses the same numbers in kilogram-force metres, which is about 98 to 981 N·m.
        var minTorque = Torque.FromKilogramForceMeters(10);
        var maxTorque = Torque.FromKilogramForceMeters(100);

        // Default plates get the same six-channel layout as V1Sten642. Any other device type
        // throws, so a new version needs its own branch here.
        return forcePlateVersion.MeasurementDeviceType switch
        {
            ForcePlateDeviceType.V1Software30 => CreateRandomDataV1(samplePeriod, durationPeriod, rand, minForce, maxForce),
            ForcePlateDeviceType.V1Sten642 or ForcePlateDeviceType.Default => CreateRandomDataV2(samplePeriod, durationPeriod, rand, minForce, maxForce, minTorque, maxTorque),
            _ => throw new ArgumentOutOfRangeException(),
        };
    }

    /// <summary>
    /// Creates random raw force sample data for a v1 plate.
    /// </summary>
    /// <param name="samplePeriod">How long in time between GetSample() calls to simulate reads.</param>
    /// <param name="durationPeriod">How long the test data should last.</param>
    /// <param name="rand">The random instance to use.</param>
    /// <param name="minForce">The minimum force for a data point.</param>
    /// <param name="maxForce">The maximum force for a data point.</param>
    /// <returns>The read only collection of data for v1 plates.</returns>
    static ReadOnlyCollection<RawForceSample> CreateRandomDataV1(TimeSpan samplePeriod, TimeSpan durationPeriod, Random rand, Force minForce, Force maxForce)
    {
        // The sample count is duration divided by period, truncated. For example, 5000 ms / 10 ms
        // gives 500, and 25 ms / 10 ms gives 2. A duration shorter than one period yields an empty
        // collection.
        return Enumerable
            .Range(0, (int)(durationPeriod.TotalMilliseconds / samplePeriod.TotalMilliseconds))
            .Select(i =>
            {
                // Timestamps start at zero and step by the period, so the last one is one period
                // short of the duration.
                var t = TimeSpan.FromMilliseconds(i * samplePeriod.TotalMilliseconds);
                // V1 plates get seven independent force values with no torque. The array length
                // has to match the V1 channel list.
                return new RawForceSample(
                    ForcePlateDataChannels.V1Indices.AllChannels,
                    [
                        (float)GetRandom(rand, minForce, maxForce).Newtons,
                        (float)GetRandom(rand, minForce, maxForce).Newtons,
                        (float)GetRandom(rand, minForce, maxForce).Newtons,
                        (float)GetRandom(rand, minForce, maxForce).Newtons,
                        (float)GetRandom(rand, minForce, maxForce).Newtons,
                        (float)GetRandom(rand, minForce, maxForce).Newtons,
                        (float)GetRandom(rand, minForce, maxForce).Newtons
                    ],
                    t);
            })
            .ToList()
            .AsReadOnly();
    }

    /// <summary>
    /// Creates random raw force sample data for a v2 plate.
    /// </summary>
    /// <param name="samplePeriod">How long in time between GetSample() calls to simulate reads.</param>
    /// <param name="durationPeriod">How long the test data should last.</param>
    /// <param name="rand">The random instance to use.</param>
    /// <param name="minForce">The minimum force for a data point.</param>
    /// <param name="maxForce">The maximum force for a data point.</param>
    /// <param name="minTorque">The minimum torque for a data point.</param>
    /// <param name="maxTorque">The maximum torque for a data point.</param>
    /// <returns>The read only collection of data for v2 plates.</returns>
    static ReadOnlyCollection<RawForceSample> CreateRandomDataV2(TimeSpan samplePeriod, TimeSpan durationPeriod, Random rand, Force minForce, Force maxForce, Torque minTorque, Torque maxTorque)
    {
        // The count is truncated the same way as the V1 path, so a duration shorter than one
        // period gives no samples.
        return Enumerable
                .Range(0, (int)(durationPeriod.TotalMilliseconds / samplePeriod.TotalMilliseconds))
                .Select(i =>
            {
                var t = TimeSpan.FromMilliseconds(i * samplePeriod.TotalMilliseconds);
                // The argument order is three forces, then three torques, then the time. Each
                // value is drawn independently within its range.
                var sample = new ForceSample(
                        GetRandom(rand, minForce, maxForce),
                        GetRandom(rand, minForce, maxForce),
                        GetRandom(rand, minForce, maxForce),
                        GetRandom(rand, minTorque, maxTorque),
                        GetRandom(rand, minTorque, maxTorque),
                        GetRandom(rand, minTorque, maxTorque),
                        t);

                // The conversion helper maps the typed sample onto the V2 raw channel order, so
                // the channel indices never appear here.
                return ForcePlateHelper.ForceSampleToRawForceSampleV2(sample);
            })
            .ToList()
            .AsReadOnly();
    }

    /// <summary>
    /// Returns a random force from within a min and max.
    /// </summary>
    /// <param name="rand">The random instance to use.</param>
    /// <param name="min">The minimum force.</param>
    /// <param name="max">The maximum force.</param>
    /// <returns>The generated random force.</returns>
    static Force GetRandom(Random rand, Force min, Force max)
        => Force.FromNewtons(rand.NextDouble(min.Newtons, max.Newtons));

    /// <summary>
    /// Returns a random torque from within a min and max.
    /// </summary>
    /// <param name="rand">The random instance to use.</param>
    /// <param name="min">The minimum torque.</param>
    /// <param name="max">The maximum torque.</param>
    /// <returns>The generated random torque.</returns>
    static Torque GetRandom(Random rand, Torque min, Torque max)
        => Torque.FromNewtonMeters(rand.NextDouble(min.NewtonMeters, max.NewtonMeters));
}
