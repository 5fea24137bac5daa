/*
 * Builds the pair of models a new take capture needs. Each enabled capture source is asked for
 * take capture sources covering the requested interval and trigger time, and each one is wrapped
 * in an entry for a new gather model. A fresh state model is created, passed into the gather model
 * and also returned, so both share one instance. The settings, paths, schedulers and timing
 * factories held here are passed through unchanged.
 */
using System;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Capture
{
    internal sealed class TakeCaptureModelFactory : ITakeCaptureModelFactory
    {
        private readonly IActiveStudentService _activeStudentService;
        private readonly IApplicationPaths _applicationPaths;
        private readonly ICaptureModel _captureModel;
        private readonly ISettingsModel _settingsModel;
        private readonly IWorkModel _workModel;
        private readonly ITakeSaveModelFactory _takeSaveModelFactory;
        private readonly InstantReplaySettings _instantReplaySettings;
        private readonly ISchedulers _schedulers;
        private readonly IPrecisionClockFactory _clockFactory;
        private readonly IPrecisionTimerFactory _timerFactory;

        /// <summary>
        /// All ten dependencies are required, and a null one throws ArgumentNullException at
        /// construction rather than on the first capture.
        /// </summary>
        public TakeCaptureModelFactory(ICaptureModel captureModel, IWorkModel workModel,
            IApplicationPaths applicationPaths, ISettingsModel settingsModel, IActiveStudentService activeStudentService,
            ITakeSaveModelFactory takeSaveModelFactory, InstantReplaySettings instantReplaySettings,
            ISchedulers schedulers, IPrecisionClockFactory clockFactory, IPrecisionTimerFactory timerFactory)
        {
            _captureModel = captureModel ?? throw new ArgumentNullException(nameof(captureModel));
            _takeSaveModelFactory = takeSaveModelFactory ?? throw new ArgumentNullException(nameof(takeSaveModelFactory));
            _instantReplaySettings = instantReplaySettings ?? throw new ArgumentNullException(nameof(instantReplaySettings));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
            _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
            _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
            _timerFactory = timerFactory ?? throw new ArgumentNullException(nameof(timerFactory));
        }

        public (ITakeCaptureStateModel, ITakeGatherModel) TryCreateNewCapture(TimeInterval captureTimeInterval, TimeSpan systemTriggerTime, Handedness? handednessOverride = null)
        {
            // ToList fixes the set of enabled sources before any take capture source is created.
            // One enabled source may contribute several entries or none.
            var sourceEntries = _captureModel.CaptureSources
                .Items
                .Where(v => v.IsEnabled)
                .ToList()
                .SelectMany(v => v.CreateTakeCaptureSources(captureTimeInterval, systemTriggerTime))
                .Select(v => new TakeCaptureSourceEntry(v)).ToList();
            
            
            // Example: two enabled sources that each return nothing give zero entries, so this
            // throws instead of returning a pair.
            if (sourceEntries.Count == 0)
            {
                throw new CaptureModelExceptionType(CaptureModelExceptionTypeEnum.NoDataSources);
            }

            // The same instance goes into the gather model and into the returned tuple, so the
            // caller and the gatherer work on one state.
            var takeCaptureStateModel = new TakeCaptureStateModel();

            var takeGatherModel = new TakeGatherModel(captureTimeInterval, systemTriggerTime,
                _instantReplaySettings, _takeSaveModelFactory, sourceEntries, _workModel, _applicationPaths,
                _settingsModel.Hardware, _settingsModel.DeviceLayout, _settingsModel.Capture,
                _activeStudentService.ActiveStudent?.Handedness == Handedness.Left,
                handednessOverride,
                takeCaptureStateModel, _schedulers, _clockFactory, _timerFactory);

            return (takeCaptureStateModel, takeGatherModel);
        }
    }
}
