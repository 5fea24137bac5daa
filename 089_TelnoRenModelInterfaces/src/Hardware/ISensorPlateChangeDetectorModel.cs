namespace TelnoRen.Model.Interfaces.Hardware;

/// <summary>
/// Reports the sensor-plate version detector's in-flight state.
/// </summary>
/// <remarks>
/// Consumers subscribe to learn when the detector has emitted a result that the caller
/// needs to act on (for example, overriding a UI state after a mismatch). Implementations
/// publish a boolean whose value is <c>true</c> while a change is in progress and
/// <c>false</c> once the caller has finished processing.
/// </remarks>
public interface ISensorPlateChangeDetectorModel : IDisposable
{
    /// <summary>
    /// Emits <c>true</c> while a sensor-plate change is being processed; emits <c>false</c>
    /// once resolution has completed and consumers can resume normal behavior.
    /// </summary>
    IObservable<bool> SensorPlateChangeInProgress { get; }
}
