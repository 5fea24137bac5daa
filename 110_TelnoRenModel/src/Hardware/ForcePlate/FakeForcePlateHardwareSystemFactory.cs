using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.ForcePlate;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Hardware.ForcePlate;

/// <summary>
/// Creates a <see cref="IHardwareSystemForcePlate"/> backed entirely by a random data source.
/// </summary>
public static class FakeForcePlateHardwareSystemFactory
{
    /// <summary>
    /// Creates a hardware system plate that reads random data generated for the given plate version.
    /// </summary>
    public static IHardwareSystemForcePlate CreateWithRandomData(
        IForcePlateVersion forcePlateVersion,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory? timerFactory)
    {
        // The timer factory is not checked because it may be null, while the version and clock
        // factory are required.
        ArgumentNullException.ThrowIfNull(forcePlateVersion, nameof(forcePlateVersion));
        ArgumentNullException.ThrowIfNull(clockFactory, nameof(clockFactory));

        // 5000 ms of generated random samples are replayed.
        var randomDataSource = ForcePlateRandomDataSource.CreateRandomDataSource(forcePlateVersion, durationPeriodMs: 5000);
        return new HardwareSystemForcePlateFromData(randomDataSource, forcePlateVersion.MeasurementDeviceType,
            clockFactory, timerFactory);
    }
}
