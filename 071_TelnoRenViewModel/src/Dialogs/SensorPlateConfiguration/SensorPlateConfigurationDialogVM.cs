/*
 * Runs a live preview of sensor plate data from the plate's hardware devices, and exposes the
 * preview state, the plate name, the first pressure-and-stance data box and a combined error
 * message to the dialog view. The constructor wires reactive pipelines that update these
 * properties on the UI scheduler. Start and stop requests are chained through a task so they run
 * one after another. A start checks the devices, takes a live subscription per device, starts the
 * shared live analysis and hooks pressure pad idle events. A stop or Dispose undoes this, but only
 * when this dialog started the analysis; _syncRoot guards _ownsPreview and _isDisposed across
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.DataBoxVMs;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Hardware;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration
{
    public class SensorPlateConfigurationDialogVM : ViewModelDialogReactiveBase, ISensorPlateConfigurationDialogVM
    {
        /// <summary>
        /// Error texts from the last start attempt. The constructor joins them ahead of the device
        /// status errors to build ErrorMessage, and each new start clears them.
        /// </summary>
        private readonly SourceList<string> _previewErrors = new SourceList<string>();
        private readonly AnalysisLiveSourceFromDeviceFactory _analysisLiveSourceFactory;
        private readonly ObservableAsPropertyHelper<string> _errorMessageProp;
        private readonly ObservableAsPropertyHelper<bool> _hasErrorMessageProp;
        private readonly IAnalysisLiveModel _analysisLiveModel;
        /// <summary>
        /// Holds the constructor's subscriptions and the device status list, released together in
        /// Dispose.
        /// </summary>
        private readonly DisposableGroup _cd = new();
        private readonly ObservableAsPropertyHelper<string> _sensorPlateNameProp;
        private readonly Lock _syncRoot = new();
        /// <summary>
        /// Tail of the start/stop chain: the task that the next queued operation waits for before
        /// it runs.
        /// </summary>
        private Task _pendingStartStop = Task.CompletedTask;
        private bool _isDisposed;
        private bool _isStartStopInProgressTextVisible;
        /// <summary>
        /// One subscription per device returned by TryStart. They are kept while the preview runs
        /// and released on stop, on a failed start or on Dispose.
        /// </summary>
        private CompositeDisposable? _startScopes;
        private string? _startStopInProgressText;

        private readonly IMessageDialogService _messageDialogService;
        private readonly IScheduler _uiScheduler;
        private bool _isPreviewRunning;
        /// <summary>
        /// True only between a successful Start of the live analysis by this dialog and the
        /// matching Stop or Dispose. It is written directly under _syncRoot from background work,
        /// so change notifications are raised separately afterwards.
        /// </summary>
        private bool _ownsPreview;
        private IDataBoxPressureAndStanceVM? _stanceDataBox;

        public SensorPlateConfigurationDialogVM(
            ISensorPlateDeviceVM sensorPlateDeviceVM,
            IAnalysisLiveModel analysisLiveModel,
            AnalysisEntriesLiveModel analysisEntriesLiveModel,
            GuiSettings guiSettings,
            UnitValueVMFactory unitValueVMFactory,
            ISensorPlateVersionModel sensorPlateVersionModel,
            ISensorPlateLayoutSettingsModel sensorPlateLayoutSettingsModel,
            AnalysisLiveSourceFromDeviceFactory analysisLiveSourceFactory,
            ISchedulers schedulers,
            IMessageDialogService messageDialogService)
        {
            _messageDialogService = messageDialogService;
            ArgumentNullException.ThrowIfNull(guiSettings);
            ArgumentNullException.ThrowIfNull(unitValueVMFactory);
            ArgumentNullException.ThrowIfNull(sensorPlateLayoutSettingsModel);
            ArgumentNullException.ThrowIfNull(schedulers);
            _uiScheduler = schedulers.UiDispatcher;
            SensorPlateDeviceVM = sensorPlateDeviceVM ?? throw new ArgumentNullException(nameof(sensorPlateDeviceVM));
            _analysisLiveModel = analysisLiveModel ?? throw new ArgumentNullException(nameof(analysisLiveModel));
            _analysisLiveSourceFactory = analysisLiveSourceFactory ?? throw new ArgumentNullException(nameof(analysisLiveSourceFactory));
            // Follows the selected plate version's name. On an error the stream is logged and
            // ended, so SensorPlateName keeps its last value.
            _sensorPlateNameProp = sensorPlateVersionModel.SelectedSensorPlateVersion
                .Select(v => v?.Name)
                .Catch<string, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when retrieving the sensor plate name");
                    return Observable.Empty<string>();
                })
                .ToProperty(
                    this,
                    vm => vm.SensorPlateName,
                    scheduler: schedulers.UiDispatcher);

            // Mirrors the shared live model, so IsPreviewRunning can be true while OwnsPreview is
            // false when the analysis was started elsewhere.
            _cd.Add(_analysisLiveModel.IsRunning
                .ObserveOn(schedulers.UiDispatcher)
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether the preview is running or not");
                    return Observable.Empty<bool>();
                })
                .Subscribe(
                    v => IsPreviewRunning = v));

            // Wraps each live pressure-and-stance entry in a data box VM. DisposeMany disposes a
            // VM when its entry is removed. Only the first VM in the collection is shown, and
            // StanceDataBox becomes null when none remain.
            _cd.Add(analysisEntriesLiveModel.Entries
                .Connect()
                .Filter(v => v.CanCast<IAnalysisEntryPressureAndStanceLive>())
                .Transform(v => new DataBoxPressureAndStanceLiveVM(
                    v.ShareCast<IAnalysisEntryPressureAndStanceLive>(),
                    guiSettings,
                    unitValueVMFactory,
                    Observable.Return(DataBoxLayout.Landscape),
                    Observable.Return(MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum.Down),
                    schedulers))
                .Catch<IChangeSet<DataBoxPressureAndStanceLiveVM>, Exception>(_ =>
                {
                    Log.Collect.Error($"Error when listening on live analysis entries");
                    return Observable.Return(ChangeSet<DataBoxPressureAndStanceLiveVM>.Empty);
                })
                .DisposeMany()
                .ToCollection()
                .Select(v => v.FirstOrDefault())
                .Catch<IDataBoxPressureAndStanceVM, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when retrieving the pressure and stance VM");
                    return Observable.Empty<IDataBoxPressureAndStanceVM>();
                })
                .ObserveOn(schedulers.UiDispatcher)
                .Subscribe(v => StanceDataBox = v));

            // Can execute only while OwnsPreview is true, so the dialog cannot stop an analysis it
            // did not start.
            StopPreviewCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                try
                {
                    await StopPreviewInternalAsync();
                }
                catch (Exception e)
                {
                    Log.VM.Error(e, "Failed to stop the sensor plate preview");
                    _messageDialogService.ShowErrorDialog("Failed to stop preview", "Failed to stop preview.");
                }
            }, this.WhenAnyValue(vm => vm.OwnsPreview)
                .ObserveOn(schedulers.UiDispatcher));

            // Has no can-execute condition. Any exception rethrown by the start becomes a detailed
            // message that is added to the preview errors and shown in an error dialog.
            StartPreviewCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                try
                {
                    await StartPreviewInternalAsync();
                }
                catch (Exception e)
                {
                    var details = DescribeStartFailure(e);
                    Log.Collect.Error(e, details);
                    _previewErrors.Add(details);
                    _messageDialogService.ShowErrorDialog(
                        TelnoRen.Model.Interfaces.Platform.Loc.Service.GetString("Error.Title.PreviewFailed", "Failed to start preview"),
                        details);
                }
            });

            // The device status array is read once here, so devices added later are not tracked.
            // AutoRefresh re-emits whenever a device's ErrorMessage changes.
            var devicesStatus = new SourceList<IHardwareDeviceStatusVM>();
            devicesStatus.AddRange(DevicesStatus);
            _cd.Add(devicesStatus);
            // StartWith gives CombineLatest an empty device error list at the start, so preview
            // errors alone can already produce a message. Example: preview errors ["No plate"] and
            // device errors ["Cable"] give "No plate\nCable".
            var errorMessageObs = devicesStatus
                .Connect()
                .AutoRefresh(v => v.ErrorMessage)
                .Transform(v => v.ErrorMessage)
                .ToCollection()
                .StartWith(new List<string>())
                .CombineLatest(_previewErrors.Connect().ToCollection(), (devicesErrors, previewErrors) =>
                {
                    var arr = previewErrors.Concat(devicesErrors).WhereNotDefault();
                    var msg = string.Join("\n", arr);
                    return msg;
                })
                .Catch<string, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when retrieving any error messages");
                    return Observable.Empty<string>();
                });

            _errorMessageProp = errorMessageObs
                .ToProperty(this, vm => vm.ErrorMessage, scheduler: schedulers.UiDispatcher);
            // A message that is empty or only whitespace counts as no error.
            _hasErrorMessageProp = errorMessageObs
                .Select(v => !string.IsNullOrWhiteSpace(v))
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether there is an error or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.HasError, scheduler: schedulers.UiDispatcher);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The lock serialises Dispose with the owned-preview checks in start and stop, so both
            // sides see one consistent _isDisposed and _ownsPreview.
            using var scope = _syncRoot.EnterScope();

            if (_isDisposed) return;

            try
            {
                _sensorPlateNameProp.Dispose();
                _hasErrorMessageProp.Dispose();
                _errorMessageProp.Dispose();
                _previewErrors.Dispose();
                // Stops the shared live analysis only if this dialog started it. An analysis
                // started elsewhere is left running.
                if (_ownsPreview)
                {
                    _analysisLiveModel.Stop();
                    _ownsPreview = false;
                }
                _startScopes?.Dispose();
                _cd.Dispose();
            }
            finally
            {
                // The flag is set in finally, so a throw part-way through still marks the object
                // disposed and later calls return at once.
                _isDisposed = true;
            }
        }

        public IDataBoxPressureAndStanceVM? StanceDataBox
        {
            get => _stanceDataBox;
            private set => this.RaiseAndSetIfChanged(ref _stanceDataBox, value);
        }

        /// <inheritdoc />
        public ICommand StartPreviewCommand { get; }

        public ISensorPlateDeviceVM SensorPlateDeviceVM { get; }

        /// <inheritdoc />
        public ICommand StopPreviewCommand { get; }

        public bool IsPreviewRunning
        {
            get => _isPreviewRunning;
            private set => this.RaiseAndSetIfChanged(ref _isPreviewRunning, value);
        }

        public bool OwnsPreview
        {
            get => _ownsPreview;
            private set => this.RaiseAndSetIfChanged(ref _ownsPreview, value);
        }

        /// <inheritdoc />
        public string SensorPlateName => _sensorPlateNameProp.Value;

        /// <inheritdoc />
        public IHardwareDeviceStatusVM[] DevicesStatus => SensorPlateDeviceVM.HardwareDevices.Select(v => v.DeviceStatus).ToArray();

        public bool HasError => _hasErrorMessageProp.Value;

        public string? StartStopInProgressText
        {
            get => _startStopInProgressText;
            private set => this.RaiseAndSetIfChanged(ref _startStopInProgressText, value);
        }

        /// <summary>
        /// True when at least one hardware device is a pressure pad.
        /// </summary>
        public bool HasStanceSensors => SensorPlateDeviceVM.HardwareDevices.OfType<IHardwareDevicePressurePadVM>().Any();

        public string? ErrorMessage => _errorMessageProp.Value;

        public bool IsStartStopInProgressTextVisible
        {
            get => _isStartStopInProgressTextVisible;
            private set => this.RaiseAndSetIfChanged(ref _isStartStopInProgressTextVisible, value);
        }


        public Task StartPreviewInternalAsync() => RunAfterPendingStartStopAsync(StartPreviewCoreAsync);

        public Task StopPreviewInternalAsync() => RunAfterPendingStartStopAsync(StopPreviewCoreAsync);

        /// <summary>
        /// Queues the operation behind the previous one. Example: Start then Stop called at once.
        /// Start sees a completed task and stores T1. Stop sees T1, stores T2, and its operation
        /// runs only after the start has finished.
        /// </summary>
        private Task RunAfterPendingStartStopAsync(Func<Task> operation)
        {
            // Continuations run asynchronously, so SetResult does not run the next queued
            // operation inline on the finishing thread.
            var finished = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Task previous;
            using (_syncRoot.EnterScope())
            {
                previous = _pendingStartStop;
                _pendingStartStop = finished.Task;
            }
            return RunAfterAsync(previous, operation, finished);
        }

        /// <summary>
        /// The previous task is always the finished.Task of an earlier call, and that is only ever
        /// completed with a result, so awaiting it does not throw.
        /// </summary>
        private static async Task RunAfterAsync(Task previous, Func<Task> operation, TaskCompletionSource finished)
        {
            try
            {
                await previous;
                await operation();
            }
            finally
            {
                // Set in finally so that a failed or throwing operation still releases the next
                // one in the chain.
                finished.SetResult();
            }
        }

        private async Task StartPreviewCoreAsync()
        {
            Log.VM.Info("Starting preview of sensor plate data.");

            IsStartStopInProgressTextVisible = true;
            StartStopInProgressText = "Starting..";
            // Errors from an earlier attempt are cleared so ErrorMessage shows only this attempt
            // and current device errors.
            _previewErrors.Clear();

            var started = false;
            try
            {
                // Any subscriptions left from an earlier start are released before a new set is
                // collected.
                _startScopes?.Dispose();
                _startScopes = new CompositeDisposable();

                // The device checks and the start run off the calling thread. Each check adds a
                // message to _previewErrors and returns false instead of throwing.
                started = await Task.Run(() =>
                {
                    // Critical warning texts are joined with ". " into one error message.
                    var criticalWarnings = SensorPlateDeviceVM.DescAndDevices.Warnings
                        .Where(warning => warning.Critical)
                        .Select(warning => warning.Text);
                    if (criticalWarnings.Any())
                    {
                        _previewErrors.Add(string.Join(". ", criticalWarnings));
                        return false;
                    }

                    var analysisLiveSources = new List<IAnalysisLiveSource>();
                    var devices = SensorPlateDeviceVM.HardwareDevices.Select(v => v.DataDevice).ToList();
                    if (devices.Any(device => !device.IsConnected))
                    {
                        _previewErrors.Add("The sensor plate is no longer connected to this machine, verify that all cables are securely connected and reopen this dialog");
                        return false;
                    }
                    var missingLayoutDevices = _analysisLiveSourceFactory.DescribeMissingLayoutDevices(devices);
                    if (missingLayoutDevices != null)
                    {
                        Log.Collect.Warn($"Preview not started, the layout expects more plates than are connected. {missingLayoutDevices}");
                        _previewErrors.Add(missingLayoutDevices);
                        return false;
                    }
                    // If one device is busy, the subscriptions already taken stay in _startScopes
                    // and are released by the finally block. Example: with two devices where the
                    // second TryStart returns null, the first device's subscription is disposed.
                    foreach (var device in devices)
                    {
                        var liveSource = _analysisLiveSourceFactory.Create(device);
                        var subscription = liveSource.TryStart();
                        if (subscription is null)
                        {
                            Log.VM.Warn($"Preview not started, {DescribeDevice(device)} is in use by another part of the program");
                            _previewErrors.Add("The sensor plate is in use by another part of the program, for example the live view. Stop it and try again");
                            return false;
                        }
                        _startScopes.Add(subscription);
                        analysisLiveSources.Add(liveSource);
                    }
                    // The disposed check and Start happen under the same lock as Dispose, so a
                    // dialog disposed during startup never starts an analysis it would no longer
                    // stop.
                    using (_syncRoot.EnterScope())
                    {
                        if (_isDisposed) return false;
                        _analysisLiveModel.Start(analysisLiveSources);
                        _ownsPreview = true;
                    }
                    // Stop the preview when a pressure pad goes idle. Unsubscribed again in StopPreviewCoreAsync.
                    foreach (var padDevice in devices.OfType<IPressurePadDevice>())
                        padDevice.StateChanged += OnPressurePadDevice_OnStateChanged;
                    return true;
                });
                // _ownsPreview was written to the field directly, so the change notification for
                // OwnsPreview is raised here on the awaiting context.
                if (started)
                    this.RaisePropertyChanged(nameof(OwnsPreview));
            }
            catch (TimeoutException)
            {
                Log.VM.Warn("Timeout when starting preview");
            }
            catch (CaptureSetupValidationException e) when (e.Reason == LiveAnalysisFailureEnum.CantStart)
            {
                _previewErrors.Add(e.GetFriendlyExplanation());
            }
            catch (CaptureSetupValidationException e) when (e.Reason == LiveAnalysisFailureEnum.IncompleteSetup)
            {
                Log.Collect.Warn(e, "Preview not started, the device layout is not usable");
                _previewErrors.Add(e.GetFriendlyExplanation());
            }
            catch (ObjectDisposedException e) when (IsDeviceDisposedBeforeStart(e))
            {
                Log.VM.Warn(e, "Sensor plate device was disposed before preview could start");
                _previewErrors.Add("The sensor plate is no longer connected to this machine, verify that all cables are securely connected and reopen this dialog");
            }
            catch (PressurePadNotInitializedException e)
            {
                Log.VM.Warn($"Preview not started. {e.Message}");
                _previewErrors.Add("The pressure pad could not be opened. Make sure no other program is using it, then start the preview again");
            }
            catch (Exception e)
            {
                Log.VM.Warn(e, "Failed to start");
                throw;
            }
            finally
            {
                // Nothing is kept when the start did not complete, which leaves the devices free
                // for the next attempt.
                if (!started)
                {
                    _startScopes?.Dispose();
                }
                IsStartStopInProgressTextVisible = false;
            }
        }

        /// <summary>
        /// Only disposal of the two device types named here counts as an unplugged plate; any other
        /// ObjectDisposedException is rethrown.
        /// </summary>
        private static bool IsDeviceDisposedBeforeStart(ObjectDisposedException e)
        {
                return e.ObjectName == "PressurePadDevice" || e.ObjectName == "ForcePlateDevice";
        }

        /// <summary>
        /// Builds the detail text for the error dialog. If describing the devices or layout throws,
        /// "?" is used instead so the original error is still reported. A missing active layout
        /// shows as "-". Example devices text: "A (Connected), B (Not connected)".
        /// </summary>
        private string DescribeStartFailure(Exception e)
        {
            var connected = TelnoRen.Model.Interfaces.Platform.Loc.Service.GetString("Common.Status.Connected", "Connected");
            var notConnected = TelnoRen.Model.Interfaces.Platform.Loc.Service.GetString("Common.Status.NotConnected", "Not connected");
            string devices;
            string layout;
            try
            {
                devices = string.Join(", ", SensorPlateDeviceVM.HardwareDevices
                    .Select(v => v.DataDevice)
                    .Select(d => $"{DescribeDevice(d)} ({(d.IsConnected ? connected : notConnected)})"));
                layout = _analysisLiveSourceFactory.DescribeActiveLayout() ?? "-";
            }
            catch (Exception describeFailure)
            {
                Log.Collect.Warn(describeFailure, "Could not describe the preview devices and layout");
                devices = "?";
                layout = "?";
            }
            return string.Format(TelnoRen.Model.Interfaces.Platform.Loc.Service.GetString(
                "Dialog.SensorPlatePreview.StartFailedDetails",
                "Failed to start preview.\n\nDevices: {0}\nActive layout: {1}\nError: {2}"),
                devices, layout, e.Message);
        }

        /// <summary>
        /// Force plates and pressure pads are named by their identifier, and any other device by
        /// its type name.
        /// </summary>
        private static string DescribeDevice(IDataDeviceModel device) => device switch
        {
            IForcePlateDevice forcePlate => forcePlate.Identifier.ToString(),
            IPressurePadDevice pressurePad => pressurePad.Identifier.ToString(),
            _ => device.DeviceTypeName
        };

        // When a pressure pad goes idle during the preview, stop the preview on the UI thread.
        private void OnPressurePadDevice_OnStateChanged(IPressurePadDevice sender, PressurePadStateChangedEventArgs args)
        {
            // Only a transition to Idle stops the preview; other states are ignored.
            if (args.State != PPDeviceState.Idle)
                return;
            // The stop is scheduled on the UI scheduler rather than run on the thread that raised
            // the event.
            Scheduler.Schedule(_uiScheduler, StopAfterPadWentIdle);
        }

        /// <summary>
        /// async void has no awaiting caller, so every exception is caught and logged here. The
        /// stop goes through the same chain, so it waits for any start or stop still in progress.
        /// </summary>
        private async void StopAfterPadWentIdle()
        {
            try
            {
                await StopPreviewInternalAsync();
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Failed to stop the sensor plate preview after the pressure pad went idle");
            }
        }

        private async Task StopPreviewCoreAsync()
        {
            // The check reads the property on the calling thread and is repeated under the lock
            // below, because Dispose or another stop may clear ownership in between.
            if (!OwnsPreview)
            {
                Log.VM.Info("Preview not stopped, the running live analysis was not started by this dialog.");
                return;
            }

            try
            {
                Log.VM.Info("Stopping preview of sensor plate data.");

                StartStopInProgressText = "Stopping..";
                IsStartStopInProgressTextVisible = true;

                await Task.Run(() =>
                {
                    using (_syncRoot.EnterScope())
                    {
                        if (!_ownsPreview) return;
                        _analysisLiveModel.Stop();
                        _ownsPreview = false;
                    }
                    // Runs only after this dialog's own Stop call. It unhooks the idle handlers
                    // that the start attached to the pressure pads.
                    if (_startScopes is not null)
                    {
                        foreach (var device in SensorPlateDeviceVM.HardwareDevices.Select(v => v.DataDevice))
                        {
                            if (device is IPressurePadDevice pressurePadDevice)
                                pressurePadDevice.StateChanged -= OnPressurePadDevice_OnStateChanged;
                        }
                        // Each subscription is disposed on its own so that a TimeoutException from
                        // one device does not keep the others from being released.
                        foreach (var disposable in _startScopes)
                        {
                            try
                            {
                                disposable.Dispose();
                            }
                            catch (global::System.TimeoutException)
                            {
                            }
                        }

                        _startScopes.Dispose();
                    }
                });
                // _ownsPreview was cleared on the field inside the task, so OwnsPreview listeners,
                // including the stop command's can-execute, are notified here.
                this.RaisePropertyChanged(nameof(OwnsPreview));
            }
            finally
            {
                IsStartStopInProgressTextVisible = false;
            }
        }
    }
}
