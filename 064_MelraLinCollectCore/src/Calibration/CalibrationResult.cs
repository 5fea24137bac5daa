/*
 * Defines how a device supplies calibration work and how listeners can turn a calibration request
 * down. The default members report no calibration running and complete at once. An implementer
 * overrides them only when it tracks a running calibration.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Utilities;

namespace MelraLin.Collect.Core.Calibration {
    public interface IDeviceCalibrationTaskFactory {
        CalibrationTask GetCalibrationTask(bool forced);
        Task<CalibrateZeroLevelResult> CalibrateZeroLevelAsync(bool forced = false, CancellationToken ct = default);

        bool IsCalibrating => false;
        Task WhenNotCalibratingAsync(CancellationToken ct = default) => Task.CompletedTask;
    }

    public sealed class RequestsToCalibrateEventHandlerArgs : EventArgs {
        public readonly ForcedCalibrationUserConsentType ConsentType;

        private readonly List<RequestToCalibrateDenied> _denials;

        /// <summary>
        /// The list is stored, not copied, so each DenyRequest adds to the caller's own list, which
        /// the caller can read once the handlers return.
        /// </summary>
        public RequestsToCalibrateEventHandlerArgs(List<RequestToCalibrateDenied> resultContainer, ForcedCalibrationUserConsentType consentType) {
            ConsentType = consentType;
            _denials    = resultContainer;
        }

        public void DenyRequest(RequestToCalibrateDenied reason) {
            _denials.Add(reason);
        }
    }
}
