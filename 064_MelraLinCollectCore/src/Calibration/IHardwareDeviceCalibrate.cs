/*
 * Extends a data device with calibration: it can clear it, report a revision and zero-level
 * method, and return a stored zero level or null.
 */
using MelraLin.Utils.Rx;
using ReactiveUI;

namespace MelraLin.Collect.Core.Calibration {
    public interface IHardwareDeviceCalibrate : IDataDeviceModel {
        void ClearCalibration();

        bool              CalibrationIsCleared { get; }
        int               CalibrationRevision  { get; }
        ZeroLevelMethod   ZeroLevelMethod      { get; }

        IZeroLevelInfo? TryGetStoredZeroLevel();

        IDeviceCalibrationTaskFactory CalibrationTaskFactory { get; }
    }
}
