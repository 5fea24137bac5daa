/*
 * Assembles one capture take from several hardware devices over a given time interval. The
 * constructor registers each requested device: pressure pad and audio finish at once, and the
 * launch monitor may reuse a stroke already inside the interval. Video, force plate and a pending
 * launch-monitor stroke go on a wait list, which is cleared by device events, by the force-plate
 * trigger or by a 500 ms timeout poller. Every completion goes through StopWaitingForDevice, which
 * reports progress. When the list empties outside setup and without an abort, it calls
 * PrepareTake, which publishes a Take through the progress callback; ForceClose aborts all pending
 * waits without building one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Units;
using TelnoRen.Model;
using TelnoRen.Model.Common;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Hardware.ForcePlate;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Threads;

namespace TelnoRen.Logic
{
    /// <summary>
    /// Implements IForcePlateTriggerListener so it can be handed to the force-plate manager as the
    /// target of the time-reached trigger set in RegisterForcePlate.
    /// </summary>
    internal class TakeFactoryWorker :IForcePlateTriggerListener
    {
        private readonly HardwareDataModel _dataModel;
        
        /// <summary>
        /// A private copy of the caller's device list, so later changes to the caller's sequence do
        /// not affect it; it also serves as the lock object during setup and in PrepareTake.
        /// </summary>
        private readonly IList<DeviceType> _enabledDevices;
        /// <summary>
        /// Accumulates each device's data as it arrives; PrepareTake wraps it in the Take.
        /// </summary>
        private readonly HardwareData _hardwareData;

        private readonly TimeSpan _idleStateTimeout = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Every device's data is judged against this interval: pressure and force-plate samples
        /// are sliced by it, and strokes count only if their impact time falls inside it.
        /// </summary>
        private readonly TimeInterval _captureTimeInterval;

        private readonly TakeProgressHandler _takeProgressCallback;
        private readonly TimerThread _timeOutTimer;
        /// <summary>
        /// Used as a set of devices still pending (the value is always true), and as the lock that
        /// guards it.
        /// </summary>
        private readonly Dictionary<DeviceType, bool> _deviceToWaiting;
        /// <summary>
        /// Reassigned in the constructor; the timeout poller and the duration logs measure elapsed
        /// time from this moment.
        /// </summary>
        private readonly DateTime _captureStart = DateTime.Now;

        /// <summary>
        /// Stays null until PrepareTake builds the take from _hardwareData.
        /// </summary>
        private Take _captureTake;

        /// <summary>
        /// While true, StopWaitingForDevice removes entries but never builds the take, even when
        /// the list becomes empty.
        /// </summary>
        private readonly bool _isSettingUpWaitForDeviceList;

        public TakeFactoryWorker(HardwareDataModel dataModel, TimeInterval interval,
            IEnumerable<DeviceType> devicesToInclude, CaptureProgressManager takeProgressManager)
        {
            // These argument checks throw before the try block, so they reach the caller directly,
            // before the timer has started.
            if (dataModel == null) throw new ArgumentNullException("dataModel");
            if (devicesToInclude == null) throw new ArgumentNullException("devicesToInclude");
            if (interval.Duration.TotalMilliseconds < 0) throw new ArgumentException("interval must have a non-negative duration");

            _enabledDevices = new List<DeviceType>(devicesToInclude);
            // IsProperDeviceList throws NotSupportedException itself for unknown device types and
            // returns false only for duplicates.
            if (!IsProperDeviceList(_enabledDevices))
                throw new ArgumentException("The device list must have unique elements", "devicesToInclude");

            // The poller starts before _deviceToWaiting is assigned; IsWaitingForDevice returns
            // false while the dictionary is null, so early polls do nothing.
            _timeOutTimer = new TimerThread("TakeFactoryWorker Timeout", 500.ms(), HandleTimeoutPoller);
            _timeOutTimer.Start();

            _captureStart = DateTime.Now;
            _dataModel = dataModel;
            _captureTimeInterval = interval;

            Log.Model.Debug("Entering TakeFactoryWorker()");
            Log.Model.Debug("Working interval: " + interval);
            try
            {
                // If takeProgressManager is null this line throws before the callback is set, so
                // the catch block below cannot report Error.
                _takeProgressCallback = takeProgressManager.CaptureProgressUpdated;

                _captureTake = null;
                // IsLinks is copied from the live model so the take keeps the setting that was in
                // effect at capture start.
                _hardwareData = new HardwareData(SettingsModel.Instance.Hardware.MotionPlateVersion) {IsLinks = _dataModel.Data.IsLinks};

                // Callers receive Started before any device registers, so any ready or timed-out
                // reports always follow it.
                _takeProgressCallback(TakeProgression.Started, null, null);

                _deviceToWaiting = new Dictionary<DeviceType, bool>();

                lock (_enabledDevices)
                {
                    _isSettingUpWaitForDeviceList = true;
                    foreach (var device in _enabledDevices)
                    {
                        switch (device)
                        {
                            case DeviceType.VideoCapture:
                                Log.Model.Debug("TakeFactoryWorker.TakeFactoryWorker(): Registering VideoCapture");
                                RegisterVideo(dataModel);
                                break;
                            case DeviceType.ForcePlate:
                                Log.Model.Debug("TakeFactoryWorker.TakeFactoryWorker(): Registering ForcePlate");
                                RegisterForcePlate(dataModel, interval);
                                break;
                            case DeviceType.PressurePad:
                                Log.Model.Debug("TakeFactoryWorker.TakeFactoryWorker(): Registering Pressure pad");
                                RegisterPressurePad(dataModel, interval);
                                break;
                            case DeviceType.LaunchMonitor:
                                Log.Model.Debug("TakeFactoryWorker.TakeFactoryWorker(): Registering LaunchMonitor");
                                RegisterLaunchMonitor(dataModel.Managers.LaunchMonitor.PreviousData);
                                break;
                            case DeviceType.AudioCapture:
                                Log.Model.Debug("TakeFactoryWorker.TakeFactoryWorker(): Registering Audio Device");
                                // Audio has nothing to wait for; the entry is added and removed at
                                // once, and StopWaitingForDevice has no audio case, so nothing is
                                // reported for it.
                                SetWaitingForDevice(DeviceType.AudioCapture);
                                StopWaitingForDevice(DeviceType.AudioCapture, false, false);
                                break;
                            default:
                                // An exception here, or a duplicate wait from SetWaitingForDevice,
                                // lands in the catch block, which aborts any devices already
                                // registered.
                                throw new Exception("Device " + device + " is not implemented.");
                        }
                    }
                    // Once the flag clears, an empty wait list builds the take here; otherwise a
                    // later StopWaitingForDevice call does.
                    _isSettingUpWaitForDeviceList = false;
                    if (_deviceToWaiting.Count == 0)
                    {
                        _timeOutTimer.Stop();
                        PrepareTake();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; the constructor returns normally, and the failure
                // reaches callers only as the Error progression.
                Log.Model.Error("Error starting TakeFactoryWorker. " + ex);
                // ForceClose is used only once the dictionary exists, because it locks on it;
                // before that point, stopping the timer is the only cleanup needed.
                if (_deviceToWaiting != null)
                {
                    ForceClose();
                }
                else
                {
                    _timeOutTimer.Stop();
                }
                if (_takeProgressCallback != null)
                {
                    _takeProgressCallback(TakeProgression.Error, null, null);
                }
            }
            finally
            {
                Log.Model.Debug("Exiting TakeFactoryWorker()");
            }
        }

        /// <summary>
        /// The buffered samples are copied synchronously, so the wait ends inside the constructor;
        /// the setup flag keeps this removal from building the take early.
        /// </summary>
        private void RegisterPressurePad(HardwareDataModel dataModel, TimeInterval interval)
        {
            SetWaitingForDevice(DeviceType.PressurePad);
            _hardwareData.PressurePad = GetPressureDataFromBuffer(dataModel, interval);
            StopWaitingForDevice(DeviceType.PressurePad, false, false);
        }

        /// <summary>
        /// The wait ends on CaptureSaved (data added), on Error (aborted), or when the video
        /// timeout in HandleTimeoutPoller expires (aborted); each path unsubscribes all three
        /// handlers in StopWaitingForDevice.
        /// </summary>
        private void RegisterVideo(HardwareDataModel dataModel)
        {
            SetWaitingForDevice(DeviceType.VideoCapture);
            dataModel.Managers.VideoCapture.CaptureSaved += VideoCaptureComplete;
            dataModel.Managers.VideoCapture.CaptureProgressChanged += HandleVideoCaptureProgressChanged;
            dataModel.Managers.VideoCapture.Error += HandleVideoCaptureError;
        }



        /// <summary>
        /// Chooses between three outcomes: a stroke already recorded inside the interval is used at
        /// once; a confirmed track whose impact falls in the interval is awaited; otherwise
        /// LaunchMonitorNoStrokeDetected is reported and the device never enters the wait list, so
        /// it does not hold back the take.
        /// </summary>
        private void RegisterLaunchMonitor(ILaunchMonitorData previousData)
        {
            if (IsPreviousStrokeValid)
            {
                UsePreviousStroke(previousData);
                return;
            }

            Log.Model.Debug("TakeFactoryWorker.RegisterLaunchMonitor(): Previous stroke was not valid or didn't exist");

            var impactHappenedDuringCapture = _captureTimeInterval.Spans(_dataModel.Managers.LaunchMonitor.TimeOfImpactForDataInProgress);
            var iWasTracked = _dataModel.Managers.LaunchMonitor.IsTrackConfirmed;

            if (iWasTracked)
            {
                if (impactHappenedDuringCapture)
                {
                    Log.Model.Debug("TakeFactoryWorker.RegisterLaunchMonitor(): Track was confirmed, waiting for tracking to end");
                    WaitForStroke();                    
                    return;
                }
            }

            Log.Model.Debug("TakeFactoryWorker.RegisterLaunchMonitor(): No stroke was detected");
            _takeProgressCallback(TakeProgression.LaunchMonitorNoStrokeDetected, null, null);
            
        }

        /// <summary>
        /// The worker waits until the manager calls ForcePlateSampleTimeReached, or until the
        /// force-plate timeout in HandleTimeoutPoller fills in weight-only data.
        /// </summary>
        private void RegisterForcePlate(HardwareDataModel dataModel, TimeInterval interval)
        {
            SetWaitingForDevice(DeviceType.ForcePlate);
            Log.Model.Debug("ForcePlateTrigger added: " + interval.End);
            dataModel.Managers.ForcePlate.SetTimeReachedTrigger(this, interval.End);
        }

        private static PressureData GetPressureDataFromBuffer(HardwareDataModel dataModel, TimeInterval interval)
        {
            // Filter settings travel with the samples; the parameter array is cloned so later
            // edits to the live pad settings leave this copy unchanged.
            var result = new PressureData {FilterType = dataModel.Data.PressurePad.FilterType};
            if (dataModel.Data.PressurePad.FilterParameters != null)
            {
                result.FilterParameters = (double[]) dataModel.Data.PressurePad.FilterParameters.Clone();
            }
            result.AddDataRange(dataModel.Data.PressurePad, interval);
            return result;
        }

        /// <summary>
        /// True only when the manager holds a previous stroke whose impact time lies within the
        /// capture interval; StrokeDataComplete also uses it to decide whether to import.
        /// </summary>
        private bool IsPreviousStrokeValid
        {
            get
            {
                var prevStroke = _dataModel.Managers.LaunchMonitor.PreviousData;
                return prevStroke != null && _captureTimeInterval.Spans(prevStroke.ImpactTime);
            }
        }

        /// <summary>
        /// StrokeDataComplete runs synchronously here, imports the stroke, and through
        /// StopWaitingForDevice detaches the two handlers just attached, so the wait opens and
        /// closes within the constructor.
        /// </summary>
        private void UsePreviousStroke(ILaunchMonitorData stroke)
        {
            Log.Model.Debug("TakeFactoryWorker.UsePreviousStroke(): Using previous stroke.");

            SetWaitingForDevice(DeviceType.LaunchMonitor);
            _dataModel.Managers.LaunchMonitor.StrokeUpdated += StrokeDataUpdated;
            _dataModel.Managers.LaunchMonitor.StrokeComplete += StrokeDataComplete;
            StrokeDataComplete(stroke);           
        }

        private void WaitForStroke()
        {
            SetWaitingForDevice(DeviceType.LaunchMonitor);
            _dataModel.Managers.LaunchMonitor.StrokeUpdated += StrokeDataUpdated;
            _dataModel.Managers.LaunchMonitor.StrokeComplete += StrokeDataComplete;
            Log.Model.Debug("TakeFactoryWorker.WaitForStroke(): Waiting for stroke...");
        }

        /// <summary>
        /// Aborts the video wait; if video was the last pending device, no take is built and the
        /// timer stops.
        /// </summary>
        private void HandleVideoCaptureError(Video.Interfaces.IVideoError obj)
        {
            _takeProgressCallback(TakeProgression.Error, null, null);
            StopWaitingForDevice(DeviceType.VideoCapture, true, false);
        }

        private void HandleVideoCaptureProgressChanged(double value)
        {
            _takeProgressCallback(TakeProgression.VideoProgress, null, value);
        }

        /// <summary>
        /// Runs on the timer thread every 500 ms and compares elapsed time with the per-device
        /// timeouts from settings. Example: with a launch-monitor timeout of 8 s, the first poll
        /// after 8 s ends that wait with LaunchMonitorTimedOut, and the take is still built if
        /// nothing else is pending.
        /// </summary>
        private void HandleTimeoutPoller()
        {
            var now = DateTime.Now;
            var takeDuration = now - _captureStart;

            if (takeDuration > SettingsModel.Instance.Capture.VideoCaptureTimeout && IsWaitingForDevice(DeviceType.VideoCapture))
            {
                // A video timeout is passed as an abort, unlike the other two devices, so a take
                // is not built if video was the last device pending.
                StopWaitingForDevice(DeviceType.VideoCapture, true, true);
            }

            if (takeDuration > SettingsModel.Instance.Capture.LaunchMonitorTimeout && IsWaitingForDevice(DeviceType.LaunchMonitor))
            {
                StopWaitingForDevice(DeviceType.LaunchMonitor, false, true);
            }

            if (takeDuration > SettingsModel.Instance.Capture.ForceplateTimeout && IsWaitingForDevice(DeviceType.ForcePlate))
            {
                // On timeout the take receives force-plate data with no samples, only the
                // calibrated weight.
                _hardwareData.ForcePlate = new ForcePlateData(){PersonWeight = _dataModel.Managers.ForcePlate.CalibratedPersonWeight.Kilograms};
                StopWaitingForDevice(DeviceType.ForcePlate, false, true);                
            }
        }

        /// <summary>
        /// Calls for times outside the interval, or after the wait has ended, are ignored, so only
        /// a trigger inside the interval copies the samples.
        /// </summary>
        public void ForcePlateSampleTimeReached(TimeSpan time)
        {
            Log.Model.Debug("ForcePlateSampleTimeReached for time " + time);
            if (!IsWaitingForDevice(DeviceType.ForcePlate)) return;
            if (!_captureTimeInterval.Spans(time)) return;

            _hardwareData.ForcePlate = new ForcePlateData();
            // Each channel of the interval slice is copied into a new ForcePlateData owned by the
            // take.
            var forceplateData = _dataModel.Data.ForcePlate.GetInterval(_captureTimeInterval);
            foreach (var channel in forceplateData.Channels)
            {
                _hardwareData.ForcePlate.AddData(channel, forceplateData.GetData(channel));
            }
            _hardwareData.ForcePlate.PersonWeight = _dataModel.Managers.ForcePlate.CalibratedPersonWeight.Kilograms;

            StopWaitingForDevice(DeviceType.ForcePlate, false, false);
        }

        private void StrokeDataUpdated(Model.Persistence.DB.Entities.LaunchMonitor.LaunchMonitorData updatedLaunchMonitorData)
        {
            _takeProgressCallback(TakeProgression.LaunchMonitorDataUpdated, null, updatedLaunchMonitorData);
        }

        /// <summary>
        /// The launch monitor has detected a shot.
        /// </summary>
        private void StrokeDataComplete(ILaunchMonitorData completeLaunchMonitorData)
        {
            // A completion that arrives after the wait has ended, for example after a timeout, is
            // logged and dropped.
            if (!IsWaitingForDevice(DeviceType.LaunchMonitor))
            {
                Log.Model.Error("TakeFactoryWorker.StrokeDataComplete(): This method should not be called if the worker isn't waiting for data from the launch monitor.");
                return;
            }
            Log.Model.Debug("StrokeDataComplete for " + completeLaunchMonitorData);

            switch (completeLaunchMonitorData.DeviceType)
            {
                case LaunchMonitorType.Radar:
                case LaunchMonitorType.RadarProV1:
                case LaunchMonitorType.Phoenix:
                case LaunchMonitorType.RadarTrackMan:
                    // The import decision reads the manager's PreviousData through
                    // IsPreviousStrokeValid; the argument only supplies the data that is imported.
                    if (IsPreviousStrokeValid)
                    {
                        Log.Model.Debug("LaunchMonitorData was within interval: " + _captureTimeInterval);
                        _hardwareData.ImportLaunchMonitorData(completeLaunchMonitorData);
                    }
                    else
                    {
                        Log.Model.Debug("LaunchMonitorData was outside interval!");
                    }
                    break;
                default:
                    // Any other monitor type throws here, before StopWaitingForDevice, so the wait
                    // stays open until the launch-monitor timeout.
                    throw new NotSupportedException("Launch monitor type " + completeLaunchMonitorData.DeviceType + " is not supported by TakeFactoryWorker!");
            }

            StopWaitingForDevice(DeviceType.LaunchMonitor, false, false);
        }

        /// <summary>
        /// Pairwise check for duplicates. Example: [ForcePlate, VideoCapture, ForcePlate] returns
        /// false when i = 0 and j = 2; an unsupported type throws instead of returning false.
        /// </summary>
        private static bool IsProperDeviceList(IList<DeviceType> devicesToInclude)
        {
            lock (devicesToInclude)
            {
                for (var i = 0; i < devicesToInclude.Count; i++)
                {
                    var devicerType = devicesToInclude[i];
                    if (devicerType != DeviceType.ForcePlate &&
                        devicerType != DeviceType.LaunchMonitor &&
                        devicerType != DeviceType.VideoCapture &&
                        devicerType != DeviceType.AudioCapture &&
                        devicerType != DeviceType.PressurePad)
                        throw new NotSupportedException("The hardware type " + devicerType + " is not supported.");

                    for (var j = i + 1; j < devicesToInclude.Count(); j++)
                        if (devicerType == devicesToInclude[j]) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false before the constructor has created the dictionary, which protects early
        /// timer polls.
        /// </summary>
        private bool IsWaitingForDevice(DeviceType type)
        {
            if (_deviceToWaiting == null) return false;

            lock (_deviceToWaiting)
            {
                return _deviceToWaiting.ContainsKey(type);
            }
        }

        private void SetWaitingForDevice(DeviceType type)
        {
            lock (_deviceToWaiting)
            {
                Log.Model.Debug("Waiting for device data for " + Enum.GetName(typeof (DeviceType), type));
                // Each device may be registered once; a second registration throws.
                if (_deviceToWaiting.ContainsKey(type)) throw new ArgumentException("Already waiting for device " + type);
                _deviceToWaiting[type] = true;
            }
        }

        /// <summary>
        /// Reports the device's ready or timed-out progression, detaches its handlers, and removes
        /// its entry. The abort flag matters only for the removal that empties the list. Example:
        /// video errors while the force plate is pending; the later force-plate completion, not an
        /// abort, still builds the take.
        /// </summary>
        private void StopWaitingForDevice(DeviceType deviceType, bool aborting, bool deviceHasTimedOut)
        {
            Log.Model.Debug("StopWaitingForDevice "+Enum.GetName(typeof(DeviceType), deviceType));
            switch (deviceType)
            {
                case DeviceType.ForcePlate:
                    _takeProgressCallback(TakeProgression.ForcePlateReady, null, null);
                    break;
                case DeviceType.LaunchMonitor:
                    _dataModel.Managers.LaunchMonitor.StrokeUpdated -= StrokeDataUpdated;
                    _dataModel.Managers.LaunchMonitor.StrokeComplete -= StrokeDataComplete;
                    _takeProgressCallback(
                        deviceHasTimedOut ? TakeProgression.LaunchMonitorTimedOut : TakeProgression.LaunchMonitorReady, null,
                        null);
                    break;
                case DeviceType.VideoCapture:
                    _dataModel.Managers.VideoCapture.CaptureSaved -= VideoCaptureComplete;
                    _dataModel.Managers.VideoCapture.CaptureProgressChanged -= HandleVideoCaptureProgressChanged;
                    _dataModel.Managers.VideoCapture.Error -= HandleVideoCaptureError;
                    _takeProgressCallback(deviceHasTimedOut ? TakeProgression.VideoCaptureTimedOut : TakeProgression.VideoCaptureReady, null, null);
                    break;
                case DeviceType.PressurePad:
                    _takeProgressCallback(TakeProgression.BalancePlateReady, null, null);
                    break;
            }

            lock (_deviceToWaiting)
            {
                _deviceToWaiting.Remove(deviceType);
            }

            // Count is read outside the lock; the setup flag defers the take to the constructor's
            // own empty-list check.
            if (_deviceToWaiting.Count == 0 && !_isSettingUpWaitForDeviceList)
            {
                _timeOutTimer.Stop();
                if (!aborting)
                {
                    PrepareTake();
                }
            }
        }

        /// <summary>
        /// Rebases force-plate times only when that device was requested, then wraps the collected
        /// data in a Take and reports Completed with it.
        /// </summary>
        private void PrepareTake()
        {
            Log.Model.Debug("PrepareTake() called.");
            Log.Model.Debug("Capture complete. Duration: " + (DateTime.Now - _captureStart).TotalSeconds.ToString("#0.0 seconds"));

            lock (_enabledDevices)
            {
                if (_enabledDevices.Contains(DeviceType.ForcePlate))
                {
                    ResetTimeSpans(_hardwareData.ForcePlate);
                }
            }

            _captureTake = new Take(_hardwareData);

            if (_takeProgressCallback != null)
            {
                _takeProgressCallback(TakeProgression.Completed, _captureTake, null);
            }
        }

        /// <summary>
        /// Corrects the time spans for the force plate tracks to be relative to the first time of the fifth channel.
        /// </summary>
        private static void ResetTimeSpans(IForcePlateData data)
        {
            // Null data throws, which makes this a precondition for PrepareTake whenever the force
            // plate is enabled; empty data is left unchanged.
            if (data == null || data.Channels == null)
            {
                throw new ArgumentNullException("data", "data or data.Channels should not be null");
            }
            if (data.Count == 0 || data.Channels.Count == 0)
            {
                return;
            }
            
            // Indexing Channels[4] needs at least five channels whenever any are present. Example:
            // if that channel starts at 12.3 s, a sample at 12.8 s becomes 0.5 s in every channel.
            var timeOffset = data.GetData(data.Channels[4]).FirstElement.Time;
            foreach(var channel in data.Channels)
            {
                for (var j = 0; j < data.GetData(channel).Count; j++)
                {
                    var d = data.GetData(channel).Get(j);
                    d.Time -= timeOffset;
                    // Each sample is read, shifted, and written back with SetData, so the stored
                    // data reflects the change.
                    data.SetData(channel, j, d);
                }
            }
        }

        /// <summary>
        /// Adds every saved clip to the take's video list, then closes the video wait normally.
        /// </summary>
        private void VideoCaptureComplete(IList<VideoClip> videoClips)
        {
            Log.Model.Debug("VideoCaptureComplete at " + (DateTime.Now - _captureStart).TotalSeconds.ToString("#0.0") + " seconds.");
            if(!IsWaitingForDevice(DeviceType.VideoCapture))
            {
                throw new Exception("This method should not be called if the worker isn't waiting for data from the launch monitor.");
            }

            foreach (var videoClip in videoClips)
            {
                _hardwareData.Video.Add(videoClip);
            }

            StopWaitingForDevice(DeviceType.VideoCapture, false, false);
        }

        /// <summary>
        /// Stops the poller and aborts every pending device, so no take is built.
        /// </summary>
        public void ForceClose()
        {
            _timeOutTimer.Stop();
            lock (_deviceToWaiting)
            {
                // The keys are copied first because StopWaitingForDevice removes entries during
                // the loop. The lock it takes again is the one already held, which Monitor allows
                // on the same thread.
                foreach(var device in _deviceToWaiting.Keys.ToList())
                {
                    StopWaitingForDevice(device, true, false);                    
                }
            }
        }
    }
}
