/*
 * Drives the live pressure-distribution overlay during capture. One boolean stream is true only
 * for view port A while the show setting is on, data is available, the system is in Capture and
 * calibration results exist. Three subscriptions combine that flag with further inputs, drop
 * values while it is false, move to the UI dispatcher and call the base class handlers for
 * centre-of-pressure samples, for positions and sizes, and for materials and colours. Every
 * subscription is added to Cds.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution
{
    public sealed class VideoPressureDistributionLiveVM : VideoPressureDistributionVM
    {
        /// <summary>
        /// The optional motion-capture view port is passed straight on to the base class.
        /// </summary>
        public VideoPressureDistributionLiveVM(
            ICalibrationViewPortVM calibrationViewPortVM, 
            ISystemStateModel systemStateModel, 
            ISchedulers schedulers, 
            DataVisualViewIdentifier identifier,
            IPressureDistributionSettingsModel pressureDistributionSettingsModel, 
            IPressureDistributionModel pressureDistributionModel, 
            IActiveStudentService activeStudentService,
            IPlaybackModel playbackModel,
            IObservable<SportEnum> sportObservable,
            IMotionCaptureViewPortVM motionCaptureViewPortVM = null)
            : base(
            calibrationViewPortVM,
            systemStateModel,
            schedulers,
            identifier,
            pressureDistributionSettingsModel,
            playbackModel,
            sportObservable,
            motionCaptureViewPortVM)
        {
            // CombineLatest emits only after all four sources have emitted at least once, then
            // recomputes the flag on any change; for example, leaving the Capture state turns it
            // false even when every other condition still holds.
            var pressureDistribution = systemStateModel.SystemStateObservable
                .CombineLatest(pressureDistributionSettingsModel.ShowPressureDistribution,
                    pressureDistributionSettingsModel.IsDataAvailable, CalibrationViewPortVM.CalibrationResults,
                    (currentState, showPressureDistribution, isDataAvailable, calibrationResults) =>
                        (currentState, showPressureDistribution, isDataAvailable, calibrationResults))
                .Select(obs => identifier.ViewPort == ViewPort.A && obs.showPressureDistribution && obs.isDataAvailable
                     && obs.currentState == SystemStateEnum.Capture &&
                     obs.calibrationResults is not null);

            // Live samples are throttled: Sample on the default scheduler passes on at most the
            // latest enabled tuple per 16 ms tick, about 60 per second, and only if a new one
            // arrived since the previous tick.
            pressureDistribution
                .CombineLatest(activeStudentService.GetActiveStudentLeftHanded(),
                    pressureDistributionModel.CopSampleLive, (isEnabled, isLeftHanded, cop) => (isEnabled, isLeftHanded, cop))
                .Where(res => res.isEnabled)
                .Sample(TimeSpan.FromMilliseconds(16), schedulers.Default)
                .ObserveOn(schedulers.UiDispatcher)
                .SubCatchLog(onNext => { HandleCopDistributionSample(onNext.cop, onNext.isLeftHanded); })
                .AddTo(Cds);

            // This stream is not sampled, so each change of handedness, calibration results or
            // arrow size while enabled reaches UpdatePositionsAndSizes.
            pressureDistribution
                .CombineLatest(
                    activeStudentService.GetActiveStudentLeftHanded(),
                    calibrationViewPortVM.CalibrationResults, 
                    pressureDistributionSettingsModel.Size,
                    (isEnabled, isLeftHanded, calibrationResults, size) => (isEnabled, isLeftHanded, calibrationResults, size))
                .Where(res => res.isEnabled)
                .ObserveOn(schedulers.UiDispatcher)
                .SubCatchLog( res =>
                {
                    UpdatePositionsAndSizes(res.isLeftHanded, res.calibrationResults, res.size);
                })
                .AddTo(Cds);

            // Colour or transparency changes made while the overlay is off are not applied then,
            // but arrive together with the flag when it turns true again.
            pressureDistribution
                .CombineLatest(
                    pressureDistributionSettingsModel.Color,
                    pressureDistributionSettingsModel.Transparency,
                    (isEnabled, color, transparency) => (isEnabled, color, transparency))
                .Where(res => res.isEnabled)
                .ObserveOn(schedulers.UiDispatcher)
                .SubCatchLog(onNext =>
                {
                    UpdateMaterialsAndColors(onNext.transparency, onNext.color);
                })
                .AddTo(Cds);
        }
    }
}
