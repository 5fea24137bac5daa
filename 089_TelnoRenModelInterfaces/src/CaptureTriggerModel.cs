/*
 * A trigger event carrying an optional time, plus capture start and stop calls.
 */
namespace TelnoRen.Model.Interfaces {
    public interface ICaptureTriggerModel {
        event Action<TimeSpan?>? Trigger;
    }

    public interface IControlCaptureStateService {
        void StartCapture();
        void StopCapture();
    }
}
