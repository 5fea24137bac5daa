/*
 * A view model for one video device. It mirrors the device's busy, open, buffering and error
 * state, and its source's camera angle, as reactive properties. It builds a preview in which a
 * frame distributor feeds an overlay control inside a uniformly stretched Viewbox. Starting a
 * preview opens and starts the device and keeps the returned start scope in _startScope. Stop and
 * close requests that arrive while a start is still running are recorded under _previewStartGate
 * and carried out once the start ends. The config dialog borrows the preview element and gives it
 * back when it closes, and Dispose closes the camera without waiting for it.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.CV;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.GUI;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Video;
using ReactiveUI;
using TelnoRen.Model;
using TelnoRen.Model.Calibration;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CameraAngleEnum = MelraLin.Collect.Core.Video.CameraAngleEnum;

namespace TelnoRen.ViewModel
{
    public sealed class VideoDeviceVM : ReactiveObject, IVideoDeviceVM
    {
        private readonly Action<IVideoDeviceConfigDialogVM> _showDialogAction;
        private readonly VideoCaptureSettings _videoCaptureSettings;
        private readonly Viewbox _videoPreviewViewBox;
        private readonly DebugSettings _debugSettings;
        private readonly GuiSettings _guiSettings;

        private readonly MelraLin.Utils.Rx.ISchedulers _schedulers;

        private bool _isDisposed;

        private readonly DisposableGroup _subscriptions = new DisposableGroup(Array.Empty<IDisposable>());
        private ICommand? _showConfigDialogCommand;
        private ICommand? _startPreviewCommand;
        private ICommand? _stopPreviewCommand;

        private readonly IVideoDevice _videoDevice;

        private FrameworkElement? _videoPreview;

        private readonly VideoWithOverlayItemsControl _videoSinkElement;
        private readonly MelraLin.Video.Common.VideoFrameDistributor _videoFrameDistributor;
        private readonly VideoFilterProcessingStateModel _videoFilterProcessingStateModel;
        private readonly IMessageDialogService _messageDialogService;
        private ReactiveUI.ObservableAsPropertyHelper<bool>? _isCameraAngleSetProp;
        private ReactiveUI.ObservableAsPropertyHelper<CameraAngleEnum>? _cameraAngleProp;
        /// <summary>
        /// Guards the three flags below together, so a stop or close request and the end of a start
        /// always see a consistent set of values.
        /// </summary>
        private readonly object _previewStartGate = new();
        private ICommand? _closeDeviceCommand;
        private VideoDeviceConfigDialogVM? _videoDeviceConfigDialogVM;
        /// <summary>
        /// Holds the scope from StartAsync while acquisition runs, and is null otherwise; it is
        /// swapped with Interlocked.Exchange so only one caller receives a given scope to dispose.
        /// </summary>
        private IVideoDeviceStartScope? _startScope;
        /// <summary>
        /// True from the start of StartPreviewCommand until its start attempt finishes; while it is
        /// true, stop and close requests are only recorded in the next two flags.
        /// </summary>
        private bool _previewStartPending;
        private bool _stopRequestedDuringStart;
        private bool _closeRequestedDuringStart;

        public VideoDeviceVM(
            IVideoDeviceModelDevice videoDevice,
            VideoCaptureSettings videoCaptureSettings,
            GeneralSettings generalSettings,
            DebugSettings debugSettings,
            GuiSettings guiSettings,
            Action<IVideoDeviceConfigDialogVM> showDialogAction,
            MelraLin.Video.Filtering.DirectX.IShaderCompiler shaderCompiler,
            MelraLin.Utils.Rx.ISchedulers schedulers,
            IMessageDialogService messageDialogService)
        {
            _messageDialogService = messageDialogService;
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
            ArgumentNullException.ThrowIfNull(generalSettings);
            ArgumentNullException.ThrowIfNull(debugSettings);
            ArgumentNullException.ThrowIfNull(guiSettings);
            _videoDevice = videoDevice ?? throw new ArgumentNullException(nameof(videoDevice));
            _videoCaptureSettings = videoCaptureSettings ?? throw new ArgumentNullException(nameof(videoCaptureSettings));
            _debugSettings = debugSettings;
            _guiSettings = guiSettings;
            _showDialogAction = showDialogAction ?? throw new ArgumentNullException(nameof(showDialogAction));
            // The source is read through the IVideoDevice view of the device; it drives the angle
            // bindings, the filter state and the distributor's display name.
            VideoSource = ((IVideoDevice)videoDevice).VideoSource;
            // Unknown is left out, so the user can choose only a concrete angle or NotSet.
            AvailableCameraAngles = Enum.GetValues<CameraAngleEnum>().ExceptOne(CameraAngleEnum.Unknown).ToList();
            // This filter state object is shared with the sink element and with the config dialog
            // built in HandleShowConfigDialog.
            _videoFilterProcessingStateModel = new VideoFilterProcessingStateModel(VideoSource, videoCaptureSettings, CalibrationConfig.CharucoDefault);
            _videoFrameDistributor = new MelraLin.Video.Common.VideoFrameDistributor(((IVideoDevice)videoDevice).VideoSource.DisplayName);
            // The sink element takes its frames from the distributor; the general settings'
            // UseDxRendering flag is handed to it.
            _videoSinkElement = new VideoWithOverlayItemsControl(_videoFrameDistributor, shaderCompiler, generalSettings.UseDxRendering, _videoFilterProcessingStateModel);
            // Uniform stretch scales the sink to the available space without changing its aspect
            // ratio.
            _videoPreviewViewBox = new Viewbox { Stretch = Stretch.Uniform, Child = _videoSinkElement };
            VideoPreview = _videoPreviewViewBox;

#pragma warning disable IDISP004, IDISP023
            // Each helper mirrors one property; on an error the Catch logs it and swaps in an
            // empty sequence, so the stream completes and the property keeps its last value
            // instead of failing.
            _cameraAngleProp = VideoSource
                .WhenAnyValue(v => v.CameraAngle)
                .Catch<CameraAngleEnum, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when retrieving the camera angle");
                    return Observable.Empty<CameraAngleEnum>();
                })
                .ToProperty(this, v => v.CameraAngle);
            // Any angle other than NotSet counts as set, Unknown included.
            _isCameraAngleSetProp = VideoSource
                .WhenAnyValue(v => v.CameraAngle)
                .Select(v => v != CameraAngleEnum.NotSet)
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether the camera angle is set or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, v => v.IsCameraAngleSet);
            _isBusyProp = _videoDevice.WhenAnyValue(v => v.IsBusy)
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether the video device is busy or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.IsBusy);
            _isOpenProp = _videoDevice.WhenAnyValue(v => v.IsOpen)
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether the video device is open or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.IsOpen);
            _isBufferingProp = _videoDevice.WhenAnyValue(v => v.IsBuffering)
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether the video device is buffering or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.IsBuffering);
            _hasVideoErrorProp = _videoDevice.WhenAnyValue(v => v.HasVideoError)
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether the video device is experiencing an error or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.HasVideoError);
            // A null VideoError yields a null explanation.
            _videoErrorExplanationProp = _videoDevice.WhenAnyValue(v => v.VideoError)
                .Select(v => v?.FriendlyExplanation)
                .Catch<string?, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when retrieving the value for the 'VideoErrorExplanation' property");
                    return Observable.Empty<string?>();
                })
                .ToProperty(this, vm => vm.VideoErrorExplanation);
#pragma warning restore IDISP004, IDISP023
        }

        /// <summary>
        /// Each call builds a new FrameRateVM over the device's FrameRate, which the caller then
        /// owns.
        /// </summary>
        public IFrameRateVM CreateFrameRateVM() => new FrameRateVM(_videoDevice.FrameRate, _schedulers);

        public VideoSource VideoSource { get; }

        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isBusyProp;
        public bool IsBusy => _isBusyProp.Value;

        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isOpenProp;
        public bool IsOpen => _isOpenProp.Value;

        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isBufferingProp;
        public bool IsBuffering => _isBufferingProp.Value;

        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _hasVideoErrorProp;
        public bool HasVideoError => _hasVideoErrorProp.Value;

        private readonly ReactiveUI.ObservableAsPropertyHelper<string?> _videoErrorExplanationProp;
        public string? VideoErrorExplanation => _videoErrorExplanationProp.Value;

        public void Dispose()
        {
            // A repeated Dispose returns here, because the flag is set in the finally block of the
            // first call.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // The open dialog is told to close before its view model is disposed.
                _videoDeviceConfigDialogVM?.RaiseCloseDialog();
                _videoDeviceConfigDialogVM?.Dispose();

                // Ensure the camera is closed when this VM is being disposed.
                // Do not block the UI message thread here.
                CloseCameraAsync().ContinueWith(
                    t =>
                    {
                        if (t.IsFaulted)
                        {
                            Log.VM.Error(t.Exception!, "Failed to close cameras");
                        }
                    });

                _subscriptions.Dispose();

                _videoFrameDistributor.Dispose();
                // The two camera-angle helpers are also set to null, so their getters fall back to
                // false and NotSet after disposal.
                _isCameraAngleSetProp?.Dispose(); _isCameraAngleSetProp = null;
                _isBufferingProp.Dispose();
                _isBusyProp.Dispose();
                _hasVideoErrorProp.Dispose();
                _isOpenProp.Dispose();
                _videoErrorExplanationProp.Dispose();
                _cameraAngleProp?.Dispose(); _cameraAngleProp = null;

                _videoSinkElement.Dispose();
                _videoFilterProcessingStateModel.Dispose();
            }
            finally
            {
                // The finally block marks the object disposed and releases the scope even if one
                // of the disposals above throws; a start that completes later checks this flag and
                // releases its own scope.
                Volatile.Write(ref _isDisposed, true);
                ReleaseStartScope();
            }
        }

        /// <summary>
        /// Exchange takes the scope and leaves null behind, so two racing callers cannot dispose
        /// the same scope twice; when nothing is held, nothing happens.
        /// </summary>
        private void ReleaseStartScope() => Interlocked.Exchange(ref _startScope, null)?.Dispose();

        public string TypeName => VideoSource.Type.ToFriendlyName();
        public List<CameraAngleEnum> AvailableCameraAngles { get; }
        public bool IsCameraAngleSet => _isCameraAngleSetProp?.Value ?? false;

        public CameraAngleEnum CameraAngle
        {
            // Reports NotSet once Dispose has cleared the helper.
            get => _cameraAngleProp?.Value ?? CameraAngleEnum.NotSet;
            set
            {
                VideoSource.CameraAngle = value;
                // Unknown and NotSet leave the source without a usable angle, so the source is
                // disabled as well as being given the value.
                if (value is (CameraAngleEnum.Unknown or CameraAngleEnum.NotSet))
                {
                    VideoSource.IsEnabled = false;
                }
            }
        }

        public Task OpenCameraAsync() => _videoDevice.OpenAsync();

        public async Task CloseCameraAsync()
        {
            // After disposal this does nothing.
            if (_isDisposed)
            {
                return;
            }

            // When a start is pending or a scope is held, StopOwnPreviewAsync stops and closes;
            // otherwise the device is closed directly.
            if (await StopOwnPreviewAsync(close: true))
            {
                return;
            }

            // A buffering device is left open.
            if (!_videoDevice.IsBuffering)
            {
                await _videoDevice.CloseAsync();
            }
        }

        /// <summary>
        /// Returns true when the stop was handled, either deferred to a pending start or done on a
        /// held scope; returns false when no start is pending and no scope is held, so the caller
        /// can act itself.
        /// </summary>
        private async Task<bool> StopOwnPreviewAsync(bool close)
        {
            lock (_previewStartGate)
            {
                if (_previewStartPending)
                {
                    _stopRequestedDuringStart = true;
                    // OR-ing keeps a close request from an earlier call when a later call only
                    // asks for a stop.
                    _closeRequestedDuringStart |= close;
                    return true;
                }
            }

            // Read outside the lock; a start that finished before this point has already stored
            // its scope.
            if (Volatile.Read(ref _startScope) is null)
            {
                return false;
            }

            await StopAcquisitionAsync(close);
            return true;
        }

        /// <summary>
        /// started means a scope was obtained, so acquisition is stopped; when the start failed,
        /// there is nothing to stop and only the requested close is done, skipped while the device
        /// is buffering.
        /// </summary>
        private async Task FinishStopRequestedDuringStartAsync(bool started, bool close)
        {
            if (started)
            {
                await StopAcquisitionAsync(close);
                return;
            }

            if (close && !_videoDevice.IsBuffering)
            {
                await _videoDevice.CloseAsync();
            }
        }

        /// <summary>
        /// The device is stopped before its scope is released, and closed only after both.
        /// </summary>
        private async Task StopAcquisitionAsync(bool close)
        {
            await _videoDevice.StopAsync();
            ReleaseStartScope();

            if (close)
            {
                await _videoDevice.CloseAsync();
            }
        }

        public ICommand StartPreviewCommand => _startPreviewCommand ??= ReactiveCommand.CreateFromTask(async () =>
        {
            bool stopRequested;
            bool closeRequested;
            lock (_previewStartGate)
            {
                // Clearing the request flags stops a request recorded during an earlier start from
                // applying to this one.
                _previewStartPending = true;
                _stopRequestedDuringStart = false;
                _closeRequestedDuringStart = false;
            }

            IVideoDeviceStartScope? startScope = null;
            try
            {
                await OpenCameraAsync();
                // The sink element is the only sink handed to the device.
                startScope = await _videoDevice.StartAsync(750.ms(), new[] { _videoSinkElement });
                // Any scope already held is replaced, and the old one is disposed.
                Interlocked.Exchange(ref _startScope, startScope)?.Dispose();
                // Dispose may have released _startScope before this scope was stored, so it is
                // released here instead.
                if (Volatile.Read(ref _isDisposed))
                {
                    ReleaseStartScope();
                }
            }
            catch (Exception e)
            {
                // A failed start is only logged; startScope stays null, so a deferred request can
                // only close the device.
                Log.VM.Warn(e, "Failed to start preview");
            }

            // Clearing the pending flag and reading the requests under one lock means each stop
            // request is either recorded here or, arriving later, sees no pending start and acts
            // on _startScope itself.
            lock (_previewStartGate)
            {
                _previewStartPending = false;
                stopRequested = _stopRequestedDuringStart;
                closeRequested = _closeRequestedDuringStart;
            }

            if (stopRequested)
            {
                try
                {
                    // For example, if CloseCameraAsync ran during a start that succeeded, this
                    // calls StopAcquisitionAsync with close true: the device is stopped, the scope
                    // released, then the device closed.
                    await FinishStopRequestedDuringStartAsync(startScope is not null, closeRequested);
                }
                catch (Exception e)
                {
                    Log.VM.Warn(e, "Failed to stop a preview that was asked to stop while it started");
                }
            }
        });

        public ICommand StopPreviewCommand => _stopPreviewCommand ??= ReactiveCommand.CreateFromTask(async () =>
        {
            try
            {
                // Stops without closing; when no start is pending and no scope is held, this does
                // nothing.
                await StopOwnPreviewAsync(close: false);
            }
            catch (Exception e)
            {
                Log.VM.Warn(e, "Failed to stop preview");
            }
        });

        public ICommand CloseDeviceCommand => _closeDeviceCommand ??= ReactiveCommand.CreateFromTask(async () =>
        {
            try
            {
                // The device is closed directly, without a stop call or a buffering check, and the
                // scope is released afterwards.
                await _videoDevice.CloseAsync();
                ReleaseStartScope();
            }
            catch (Exception e)
            {
                Log.VM.Warn(e, "Failed to close device");
            }
        });

        public FrameworkElement? VideoPreview
        {
            get => _videoPreview;
            private set => this.RaiseAndSetIfChanged(ref _videoPreview, value);
        }

        public ICommand ShowConfigDialogCommand => _showConfigDialogCommand ??= ReactiveCommand.Create(HandleShowConfigDialog);

        /// <summary>
        /// async void, so the command returns at the first await. The method opens the camera if
        /// needed, lends the preview to the dialog, runs the dialog's Save, then takes the preview
        /// back and saves the capture settings.
        /// </summary>
        private async void HandleShowConfigDialog()
        {
            if (!IsOpen)
            {
                try
                {
                    await OpenCameraAsync();
                }
                catch (Exception e)
                {
                    Log.VM.Warn(e, "Failed to open the camera for its settings dialog");
                    // If the camera cannot be opened, no dialog is shown.
                    return;
                }
            }

            // A WPF element can have only one logical parent, so the preview is detached before
            // the dialog places the shared Viewbox and sink in its own tree.
            if (VideoPreview != null)
            {
                RemoveElementFromParent(VideoPreview);
            }

            VideoPreview = null;

            // The field is set so Dispose can close a dialog that is still open; the using block
            // disposes the dialog view model when it ends.
            using (_videoDeviceConfigDialogVM = new VideoDeviceConfigDialogVM(this, _videoDevice, _videoCaptureSettings, VideoSource, _videoSinkElement, _videoPreviewViewBox, _videoFilterProcessingStateModel, _debugSettings, _guiSettings, _videoFrameDistributor, _messageDialogService))
            {
                var vm = _videoDeviceConfigDialogVM;

                _showDialogAction(vm);

                try
                {
                    if (vm != null)
                    {
                        // Save runs once the show action has returned; a failure is logged and the
                        // preview is still restored.
                        await vm.Save();
                    }
                }
                catch (Exception e)
                {
                    Log.Video.Error(e, "Failed to save settings");
                }

                // Setting null first ensures the next assignment counts as a change and raises the
                // notification.
                VideoPreview = null;
                VideoPreview = _videoPreviewViewBox;
                _videoDeviceConfigDialogVM = null;
            }

            // Capture settings are saved even when the dialog's Save failed.
            _videoCaptureSettings.Save();
        }

        /// <summary>
        /// Only ItemsControl, ContentPresenter and Decorator parents are detached; with any other
        /// parent, or none, the element is returned unchanged.
        /// </summary>
        private static FrameworkElement RemoveElementFromParent(FrameworkElement source)
        {
            ArgumentNullException.ThrowIfNull(source);

            if (source.Parent != null)
            {
                switch (source.Parent)
                {
                    case ItemsControl ic:
                        ic.Items.Remove(source);
                        break;
                    case ContentPresenter cp:
                        cp.Content = null;
                        break;
                    case Decorator d:
                        d.Child = null;
                        break;
                }
            }

            return source;
        }
    }
}
