/*
 * Drives playback rendering of pressure (centre-of-pressure) distribution for one video viewport.
 * The constructor builds the same set of pipelines twice, once for the viewport A samples and once
 * for the viewport B samples. Each set stays silent unless that viewport equals this instance's
 * Identifier.ViewPort, so only one set ever reaches the handlers. Sample, layout and material
 * updates all pass through a shared enabled gate and run on the UI dispatcher, and their
 * subscriptions are added to Cds.
 */
using HelixToolkit.Wpf;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution;
using System.Reactive.Linq;
using static TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution.IPressureDistributionModel;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution
{
    public sealed class VideoPressureDistributionPlaybackVM : VideoPressureDistributionVM
    {
        public VideoPressureDistributionPlaybackVM(ICalibrationViewPortVM calibrationViewPortVM,
            ISystemStateModel systemStateModel, ISchedulers schedulers, DataVisualViewIdentifier identifier,
            IPressureDistributionSettingsModel pressureDistributionSettingsModel,
            IPressureDistributionModel pressureDistributionModel, IPlaybackModel playbackModel,
            IObservable<SportEnum> sportObservable, IMotionCaptureViewPortVM? motionCaptureViewPortVM = null)
            : base(calibrationViewPortVM, systemStateModel, schedulers, identifier,
                  pressureDistributionSettingsModel, playbackModel, sportObservable, motionCaptureViewPortVM)
        {
            // Both viewports are wired on purpose. The viewport check inside the enabled gate
            // filters out the one that does not belong to this instance.
            SubscribeForPlayback(pressureDistributionModel.CopSampleA, ViewPort.A);
            SubscribeForPlayback(pressureDistributionModel.CopSampleB, ViewPort.B);
        }

        private void SubscribeForPlayback(IObservable<CopDistributionSample> copSampleObs, ViewPort viewPort)
        {
            // Picks the playback take stream that matches the viewport whose samples are being
            // subscribed.
            var activePlaybackTake = viewPort == ViewPort.A ? PlaybackModel.ActivePlaybackTakeA : PlaybackModel.ActivePlaybackTakeB;

            // The gate is true only when five things hold: the viewport matches, display is
            // switched on, data is available, the system is in Playback, and calibration results
            // exist. CombineLatest emits nothing until each of the four sources has produced a
            // value.
            var isEnabledObs = SystemStateModel.SystemStateObservable.CombineLatest(
                PressureDistributionSettingsModel.ShowPressureDistribution,
                PressureDistributionSettingsModel.IsDataAvailable,
                CalibrationViewPortVM.CalibrationResults,
                (currentState, showPressureDistribution, isDataAvailable, calibrationResults) => 
                    (currentState, showPressureDistribution, isDataAvailable, calibrationResults))
                .Select(obs =>
                Identifier.ViewPort == viewPort && obs.showPressureDistribution && obs.isDataAvailable && obs.currentState == SystemStateEnum.Playback && obs.calibrationResults != null
                );

            // Sample keeps only the newest combined value in each 16 ms window, so the UI gets
            // about 60 updates per second at most. A window with no new value emits nothing.
            // Sampling runs on the default scheduler before the result is moved to the UI thread.
            _ = isEnabledObs.CombineLatest(activePlaybackTake, copSampleObs, (isEnabled, take, cop) => (isEnabled, take, cop))
                .Where(res => res.isEnabled && res.take?.Take != null)
                .Sample(TimeSpan.FromMilliseconds(16), Schedulers.Default)
                .ObserveOn(Schedulers.UiDispatcher)
                .SubCatchLog(onNext =>
                {
                    // The handedness of the take's data is passed along with each sample. The
                    // Where above has already ruled out a null Take.
                    HandleCopDistributionSample(onNext.cop, onNext.take.Take!.Entity.Data.IsLeftHanded);
                }).AddTo(Cds);

            // Layout is recomputed when the gate, take, calibration results or size setting
            // change. This stream is not throttled like the sample stream.
            _ = isEnabledObs.CombineLatest(activePlaybackTake, CalibrationViewPortVM.CalibrationResults, PressureDistributionSettingsModel.Size, (isEnabled, take, calibrationResults, size) => (isEnabled, take, calibrationResults, size))
                .Where(res => res.isEnabled && res.take?.Take != null)
                .ObserveOn(Schedulers.UiDispatcher)
                .SubCatchLog(res =>
                {
                    UpdatePositionsAndSizes(res.take.Take!.Entity.Data.IsLeftHanded, res.calibrationResults, res.size);
                }).AddTo(Cds);

            // Materials follow colour and transparency changes, but only while the gate is open
            // and a take is loaded.
            _ = isEnabledObs.CombineLatest(activePlaybackTake, PressureDistributionSettingsModel.Color, PressureDistributionSettingsModel.Transparency, (isEnabled, take, color, transparency) => (isEnabled, take, color, transparency))
                .Where(res => res.isEnabled && res.take?.Take != null)
                .ObserveOn(Schedulers.UiDispatcher)
                .SubCatchLog(onNext =>
                {
                    UpdateMaterialsAndColors(onNext.transparency, onNext.color);
                }).AddTo(Cds);
        }
    }
}
