/*
 * View model for a sensor plate configuration dialog that starts and stops a live preview of the
 * plate's data, shows the first live pressure-and-stance entry as a data box, and merges preview
 * and device errors into one message. The constructor builds reactive pipelines for the plate
 * name, the running flag, the stance data box and the error text. StartPreviewInternalAsync checks
 * for critical warnings and disconnected devices, starts one live source per data device, hooks
 * each pressure pad's state changes and then starts the analysis live model.
 * StopPreviewInternalAsync undoes that work, and a Failed pressure pad state also calls it.
 * Dispose runs the same cleanup once, under a lock.
 */
using DynamicData;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.DataBoxVMs;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Hardware;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration
{
    public class SensorPlateConfigurationDialogVM : ViewModelDialogReactiveBase, ISensorPlateConfigurationDialogVM, IDisposable
    {
        private readonly AnalysisLiveSourceFromDeviceFactory _analysisLiveSourceFactory;
        /// <summary>
        /// Holds the constructor's subscriptions and the local device status list, and is disposed
        /// last in Dispose.
        /// </summary>
        private readonly DisposableGroup _cd = new DisposableGroup();
        private readonly ObservableAsPropertyHelper<string> _errorMessageProp;
        private readonly ObservableAsPropertyHelper<bool> _hasErrorMessageProp;
        private readonly IAnalysisLiveModel _analysisLiveModel;
        private readonly ObservableAsPropertyHelper<string> _sensorPlateNameProp;
        /// <summary>
        /// Only Dispose takes this lock; the start and stop methods do not use it.
        /// </summary>
        private readonly Lock _syncRoot = new();
        /// <summary>
        /// Set in a finally block, so a second Dispose returns early even if the first one's
        /// cleanup threw.
        /// </summary>
        private bool _isDisposed;
        private bool _isStartStopInProgressTextVisible;
        /// <summary>
        /// Null until the first start. It holds the disposables returned by each live source's
        /// Start, and each new start disposes and replaces it.
        /// </summary>
        private CompositeDisposable? _startScopes;
        private string _startStopInProgressText;
        /// <summary>
        /// Errors from preview attempts. They are cleared at the start of each
        /// StartPreviewInternalAsync and appear in ErrorMessage before any device errors.
        /// </summary>
        private readonly SourceList<string> _previewErrors = new();
        private bool _isPreviewRunning;
        private IDataBoxPressureAndStanceVM _stanceDataBox;

        public SensorPlateConfigurationDialogVM(
            ISensorPlateDeviceVM sensorPlateDeviceVM,
            IAnalysisLiveModel analysisLiveModel,
            AnalysisEntriesLiveModel analysisEntriesLiveModel,
            GuiSettings guiSettings,
            UnitValueVMFactory unitValueVMFactory,
            ISensorPlateVersionModel sensorPlateVersionModel,
            ISensorPlateLayoutSettingsModel sensorPlateLayoutSettingsModel,
            AnalysisLiveSourceFromDeviceFactory analysisLiveSourceFactory,
            ISchedulers schedulers)
        {
            ArgumentNullException.ThrowIfNull(guiSettings);
            ArgumentNullException.ThrowIfNull(unitValueVMFactory);
            ArgumentNullException.ThrowIfNull(sensorPlateLayoutSettingsModel);
            ArgumentNullException.ThrowIfNull(schedulers);

            SensorPlateDeviceVM = sensorPlateDeviceVM ?? throw new ArgumentNullException(nameof(sensorPlateDeviceVM));
            _analysisLiveModel = analysisLiveModel ?? throw new ArgumentNullException(nameof(analysisLiveModel));
            _analysisLiveSourceFactory = analysisLiveSourceFactory ?? throw new ArgumentNullException(nameof(analysisLiveSourceFactory));

            // If the version stream errors, it is logged and replaced by an empty stream, so
            // SensorPlateName keeps its last value.
            _sensorPlateNameProp = sensorPlateVersionModel.SelectedSensorPlateVersion
                .Select(v => v?.Name)
                .Catch<string?, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when retrieving the sensor plate name");

                    return Observable.Empty<string>();
                })
                .ToProperty(this, vm => vm.SensorPlateName);

            // The running flag is moved onto the UI dispatcher before it sets IsPreviewRunning, so
            // the change notification is raised there.
            _cd.Add(analysisLiveModel.IsRunning
                .ObserveOn(schedulers.UiDispatcher)
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether the preview is running or not");

                    return Observable.Empty<bool>();
                })
                .Subscribe(v =>
                {
                    IsPreviewRunning = v;
                })
            );

            // Keeps only live entries that can be cast to the pressure-and-stance entry and wraps
            // each in a data box VM with a fixed Stat2 layout and the Main camera angle. The first
            // item of the resulting collection, or null when there is none, becomes StanceDataBox;
            // with two matching entries only the first is shown.
            _cd.Add(analysisEntriesLiveModel.Entries
                .Connect()
                .Filter(v => v.CanCast<IAnalysisEntryPressureAndStanceLive>())
                .Transform(v => new DataBoxPressureAndStanceLiveVM(
                    v.ShareCast<IAnalysisEntryPressureAndStanceLive>(),
                    guiSettings,
                    unitValueVMFactory,
                    Observable.Return(DataBoxLayout.Stat2),
                    Observable.Return(CameraAngleEnum.Main),
                    schedulers
                ))
                .Catch<IChangeSet<DataBoxPressureAndStanceLiveVM>, Exception>(_ =>
                {
                    Log.Collect.Error("Error when listening on live analysis entries");

                    return Observable.Return<IChangeSet<DataBoxPressureAndStanceLiveVM>>(ChangeSet<DataBoxPressureAndStanceLiveVM>.Empty);
                })
                .DisposeMany()
                .ToCollection()
                .Select(v => v.FirstOrDefault())
                .Catch<DataBoxPressureAndStanceLiveVM?, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when retrieving the pressure and stance VM");

                    return Observable.Empty<DataBoxPressureAndStanceLiveVM>();
                })
                .ObserveOn(schedulers.UiDispatcher)
                .Subscribe(v =>
                {
                    StanceDataBox = v;
                })
            );

            // Synchronous failures are logged inside StopPreviewInternalAsync itself. Exceptions
            // thrown inside its Task.Run surface through this await and end up in the error
            // dialog.
            StopPreviewCommand = new DelegateCommand(async () =>
            {
                try
                {
                    await StopPreviewInternalAsync();
                }
                catch (Exception e)
                {
                    Log.VM.Error(e, "Failed");
                    MessageDialog.Current.ShowErrorDialog("Failed to stop preview", "Failed to stop preview.");
                }
            });
            // Only exceptions that StartPreviewInternalAsync rethrows reach this catch; timeouts
            // and the two handled capture-setup reasons do not.
            StartPreviewCommand = new DelegateCommand(async () =>
            {
                Log.Collect.Info("StartPreviewCommand executed.");
                try
                {
                    await StartPreviewInternalAsync();
                }
                catch (Exception e)
                {
                    Log.Collect.Error(e, "Failed to start preview.");
                    MessageDialog.Current.ShowErrorDialog("Failed to start preview", "Failed to start preview.");
                }
            });


            // The source list holds the dialog's device statuses. StartWith provides a value
            // immediately, so CombineLatest can emit before the list does.
            var devicesStatus = new SourceList<IHardwareDeviceStatusVM>();
            // DevicesStatus builds a fresh array on each read. This list is filled once here and
            // is not updated afterwards.
            devicesStatus.AddRange(DevicesStatus);
            _cd.Add(devicesStatus);
            // AutoRefresh re-emits an item when its ErrorMessage changes, so Transform picks up
            // the new text. StartWith supplies an empty list up front.
            var devicesErrors = devicesStatus
                .Connect()
                .AutoRefresh(v =>  v.ErrorMessage)
                .Transform(v => v.ErrorMessage)
                .ToCollection()
                .StartWith(new List<string?>());

            // Preview errors come first, then device errors, and WhereNotDefault filters the
            // combined sequence. For example, preview ["A"] and devices ["B", "C"] give "A\nB\nC".
            var errorMessage = devicesErrors
                .CombineLatest(_previewErrors
                        .Connect()
                        .ToCollection(),
                    (devicesErrors, previewErrors) =>
                    {
                        var errors = previewErrors
                            .Concat(devicesErrors)
                            .WhereNotDefault();

                        return string.Join("\n", errors);
                    }
                )
                .Catch<string, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when retrieving any error messages");

                    return Observable.Empty<string>();
                });

            // ErrorMessage and HasError each subscribe to errorMessage, so each one runs its own
            // copy of the pipeline.
            _errorMessageProp = errorMessage
                .ToProperty(this, vm => vm.ErrorMessage);

            // True only when the combined text has a non-whitespace character; with no errors the
            // joined string is empty, giving false.
            _hasErrorMessageProp = errorMessage
                .Select(v => !string.IsNullOrWhiteSpace(v))
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether there is an error or not");

                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.HasError);
        }

        public void Dispose()
        {
            // The lock is held for the whole method, so concurrent calls run the cleanup only
            // once.
            using var _ = _syncRoot.EnterScope();
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // Stops the live model before its sources and handlers are torn down.
                _analysisLiveModel.Stop();

                // Removes the StateChanged handler from every pressure pad, so a later Failed
                // state cannot start a stop after disposal.
                DetachPressurePadStateHandlers();

                _sensorPlateNameProp.Dispose();
                _hasErrorMessageProp.Dispose();
                _errorMessageProp.Dispose();
                _previewErrors.Dispose();

                // Null when the preview was never started.
                _startScopes?.Dispose();

                // Disposing this also ends the DisposeMany subscription for the data box VMs and
                // the device status list.
                _cd.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }


        public IDataBoxPressureAndStanceVM StanceDataBox
        {
            get => _stanceDataBox;
            private set => this.RaiseAndSetIfChanged(ref _stanceDataBox, value);
        }
        public ICommand StartPreviewCommand { get; }
        public ISensorPlateDeviceVM SensorPlateDeviceVM { get; }
        public ICommand StopPreviewCommand { get; }

        public bool IsPreviewRunning
        {
            get => _isPreviewRunning;
            private set => this.RaiseAndSetIfChanged(ref _isPreviewRunning, value);
        }

        public string? SensorPlateName => _sensorPlateNameProp.Value;
        /// <summary>
        /// Re-reads the hardware devices and allocates a new array on each access.
        /// </summary>
        public IHardwareDeviceStatusVM[] DevicesStatus => SensorPlateDeviceVM.HardwareDevices
            .Select(v => v.DeviceStatus)
            .ToArray();
        public bool HasError => _hasErrorMessageProp.Value;

        public string StartStopInProgressText
        {
            get => _startStopInProgressText;
            private set => this.RaiseAndSetIfChanged(ref _startStopInProgressText, value);
        }

        /// <summary>
        /// True when at least one hardware device VM is a pressure pad. It is evaluated on each
        /// read and raises no change notification.
        /// </summary>
        public bool HasStanceSensors
        {
            get
            {
                return SensorPlateDeviceVM.HardwareDevices.OfType<IHardwareDevicePressurePadVM>().Any();
            }
        }

        public string? ErrorMessage => _errorMessageProp.Value;

        public bool IsStartStopInProgressTextVisible
        {
            get => _isStartStopInProgressTextVisible;
            private set => this.RaiseAndSetIfChanged(ref _isStartStopInProgressTextVisible, value);
        }

        /// <summary>
        /// Runs the slow device work on a background task. Critical warnings, a disconnected device
        /// and the two known capture-setup failures become entries in _previewErrors instead of
        /// exceptions.
        /// </summary>
        public async Task StartPreviewInternalAsync()
        {
            try
            {
                Log.Collect.Info("Starting preview of sensor plate data.");

                // The finally block hides this indicator again, even after an early return or an
                // exception.
                IsStartStopInProgressTextVisible = true;
                StartStopInProgressText = "Starting..";
                
                // Removes errors from an earlier attempt so they disappear from ErrorMessage on
                // retry.
                _previewErrors.Clear();

                try
                {
                    // Prepare to allow this method to be called multiple times. The SensorPlateDeviceVM will not close or dispose
                    // within a session. It gets removed.
                    _startScopes?.Dispose();
                    _startScopes = new CompositeDisposable();
                    // Everything below runs off the UI thread, including the writes to
                    // _previewErrors.
                    await Task.Run(() =>
                    {
                        // If any critical warnings exist, their texts are joined with ". " into
                        // one error, for example "Cable loose. Firmware old", and the method
                        // returns before any device is touched.
                        var warnings = SensorPlateDeviceVM.DescAndDevices.Warnings
                            .Where(warning => warning.Critical)
                            .Select(warning => warning.Text);
                        // warnings is a lazy query, so it is enumerated here and again by
                        // string.Join.
                        if (warnings.Any())
                        {
                            var message = string.Join(". ", warnings);
                            Log.Collect.Warn($"Preview aborted due to critical warnings: {message}");
                            _previewErrors.Add(message);

                            return;
                        }

                        var liveSources = new List<IAnalysisLiveSource>();

                        var dataDevices = SensorPlateDeviceVM.HardwareDevices.Select(v => v.DataDevice)
                            .ToList();

                        Log.Collect.Info($"Preview starting with {dataDevices.Count} devices.");

                        foreach (var dataDevice in dataDevices)
                        {
                            Log.Collect.Info($"Preview device: {dataDevice.GetType()
                                .Name}, IsConnected={dataDevice.IsConnected}");

                            // A disconnected device stops the loop with a user-facing error.
                            // Sources already started for earlier devices stay in _startScopes,
                            // and the analysis live model is not started.
                            if (!dataDevice.IsConnected)
                            {
                                _previewErrors.Add("The sensor plate is no longer connected to this machine, verify that all cables are securely connected and reopen this dialog");
                                return;
                            }

                            var liveSource = _analysisLiveSourceFactory.Create(dataDevice);

                            liveSources.Add(liveSource);
                            // Keeping the Start disposable lets a stop, Dispose or the next start
                            // end this source.
                            _startScopes.Add(liveSource.Start());

                            if (dataDevice is IPressurePadDevice m)
                            {
                                // This subscription is removed in StopPreviewInternalAsync and
                                // Dispose. Starting twice without stopping attaches the handler a
                                // second time.
                                m.StateChanged += OnPressurePadDevice_OnStateChanged;
                            }
                        }

                        Log.Collect.Info($"Starting analysis live model with {liveSources.Count} sources.");
                        // Runs only after every device has a started live source.
                        _analysisLiveModel.Start(liveSources);
                        Log.Collect.Info("Analysis live model Start() returned.");
                    });
                }
                catch (TimeoutException)
                {
                    Log.VM.Warn("Timeout when starting preview");

                    return;
                }
                catch (CaptureSetupValidationException e) when (e.Reason == LiveAnalysisFailureEnum.SensorPlateStartCaptureTimeoutFailure)
                {
                    _previewErrors.Add(e.GetFriendlyExplanation());
                }
                catch (CaptureSetupValidationException e) when (e.Reason == LiveAnalysisFailureEnum.SensorPlateStartCapturePoll)
                {
                    _previewErrors.Add(e.GetFriendlyExplanation());
                }
                catch (Exception e)
                {
                    Log.VM.Warn(e, "Failed to start");

                    throw;
                }
            }
            finally 
            { 
                IsStartStopInProgressTextVisible = false;
            }
        }

        /// <summary>
        /// async void because this is an event handler. A Failed state from any pressure pad stops
        /// the whole preview, and errors from stopping are logged here instead of thrown.
        /// </summary>
        private async void OnPressurePadDevice_OnStateChanged(
            IPressurePadDevice sender,
            PressurePadStateChangedEventArgs args)
        {
            // States other than Failed are ignored. The handler may run on whichever thread the
            // device raises the event from.
            if (args.State == PPDeviceState.Failed)
            {
                try
                {
                    await StopPreviewInternalAsync();
                }
                catch (Exception e)
                {
                    Log.VM.Error(e, "Error stopping preview.");
                }
            }
        }

        /// <summary>
        /// Walks the current hardware devices. Removing a handler that was never attached is a
        /// no-op for C# events, so this is harmless before any start.
        /// </summary>
        private void DetachPressurePadStateHandlers()
        {
            foreach (var dataDevice in SensorPlateDeviceVM.HardwareDevices.Select(v => v.DataDevice))
            {
                if (dataDevice is IPressurePadDevice m)
                {
                    m.StateChanged -= OnPressurePadDevice_OnStateChanged;
                }
            }
        }

        /// <summary>
        /// The synchronous part sets the indicator text. Errors raised before Task.Run are logged
        /// and a completed task is returned, while errors inside the task reach whoever awaits it.
        /// </summary>
        public Task StopPreviewInternalAsync()
        {
            try
            {
                Log.VM.Info("Stopping preview of sensor plate data.");

                StartStopInProgressText = "Stopping..";
                IsStartStopInProgressTextVisible = true;

                return Task.Run(() =>
                {
                    // The model stops first, so the sources below are disposed after it.
                    _analysisLiveModel.Stop();

                    // _startScopes is non-null only once a start has run.
                    if (_startScopes != null)
                    {
                        DetachPressurePadStateHandlers();

                        // Each source is disposed on its own and a TimeoutException is ignored, so
                        // one slow source does not keep the others running.
                        foreach (var v in _startScopes)
                        {
                            try
                            {
                                v.Dispose();
                            }
                            catch (TimeoutException)
                            {
                            }
                        }
                        _startScopes.Dispose();
                    }

                    // Set from the background task once all teardown has finished.
                    IsStartStopInProgressTextVisible = false;
                });
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Error stopping preview.");
                return Task.FromResult(0);
            }
        }
    }
}
