using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;

namespace TelnoRen.Model.Interfaces.Hardware;

/// <summary>
/// Resolves the sensor-plate-version + device-layout pair that should drive session
/// initialization for a given take.
/// </summary>
public interface IPlaybackSensorPlateLayoutModel : IDisposable
{
    /// <summary>
    /// Observable channel that emits whenever ViewPort A is re-resolved. Use the dedicated
    /// <see cref="SensorPlateVersionWithLayoutB"/> channel for ViewPort B signals.
    /// </summary>
    INonBlockingObservable<ISensorPlateVersionWithDeviceLayout> SensorPlateVersionWithLayoutA { get; }

    /// <summary>
    /// Channel that emits whenever ViewPort B is re-resolved. Use the dedicated
    /// <see cref="SensorPlateVersionWithLayoutA"/> channel for ViewPort A signals.
    /// </summary>
    INonBlockingObservable<ISensorPlateVersionWithDeviceLayout> SensorPlateVersionWithLayoutB { get; }
}
