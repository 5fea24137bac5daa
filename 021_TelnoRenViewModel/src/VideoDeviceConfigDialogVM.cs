/*
 * Backs a camera configuration dialog. The constructor checks its inputs, builds a
 * VideoDeviceConfigVM from the device, source, capture settings and filter state, and takes a
 * frame-rate view model from the device view model. StartPreviewCommand opens and starts the
 * device into the overlay sink element and keeps the returned start scope. StopPreviewCommand and
 * Dispose later stop the device and release that scope. Both the dialog's unload and
 * StopPreviewCommand can end an ArUco calibration through Config, and Save passes the work to
 * Config.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MotionCatalyst.Logging;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.GUI;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using MotionCatalyst.Settings.Video;
using TelnoRen.Model.Calibration;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Settings.Camera;
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace TelnoRen.ViewModel
{
    public sealed class VideoDeviceConfigDialogVM : ViewModelDialogReactiveBase, IVideoDeviceConfigDialogVM
    {
        private readonly IVideoDevice _device;
        private readonly VideoWithOverlayItemsControl _videoSinkElement;
        private readonly DisposableGroup _sub = new DisposableGroup();
        private bool _isDisposed;
        private ICommand _startPreviewCommand;
        private ICommand _stopPreviewCommand;
        private ICommand _openCommand;
        /// <summary>
        /// Set only by a successful StartPreviewCommand. StopPreviewCommand disposes it but does
        /// not clear it, so Dispose still issues StopAsync if preview was ever started.
        /// </summary>
        private IVideoDeviceStartScope _startScope;

        /// <summary>
        /// Throws ArgumentNullException when deviceVM, videoPreview, videoSinkElement or any of the
        /// three model arguments is null; device is stored as given.
        /// </summary>
        public VideoDeviceConfigDialogVM(IVideoDeviceVM deviceVM, IVideoDevice device,
            VideoCaptureSettings videoCaptureSettings, VideoSource videoSource,
            VideoWithOverlayItemsControl videoSinkElement, Viewbox videoPreview,
            VideoFilterProcessingStateModel videoFilterProcessingStateModel)
        {
            if (videoCaptureSettings == null) throw new ArgumentNullException(nameof(videoCaptureSettings));
            if (videoFilterProcessingStateModel == null) throw new ArgumentNullException(nameof(videoFilterProcessingStateModel));
            if (videoSource == null) throw new ArgumentNullException(nameof(videoSource));
            VideoDevice = deviceVM ?? throw new ArgumentNullException(nameof(deviceVM));
            VideoSource = videoSource;
            VideoPreview = videoPreview ?? throw new ArgumentNullException(nameof(videoPreview));
            _device = device;
            _videoSinkElement = videoSinkElement ?? throw new ArgumentNullException(nameof(videoSinkElement));

            Config = new VideoDeviceConfigVM(device, videoSource, videoCaptureSettings, videoFilterProcessingStateModel);

            OpenCommand.Execute(null);
            FrameRate = deviceVM.CreateFrameRateVM();
            // Closing the dialog stops ArUco calibration without checking whether calibration is
            // running, unlike StopPreviewCommand.
            DialogUnloaded += HandleDialogUnloaded;
            
            return;
        }

        private void HandleDialogUnloaded()
        {
            Config.DetectArucoVM.StopCalibrationCommand.Execute(null);
        }

        public ICommand OpenCommand =>
            _openCommand ?? (_openCommand = new DelegateCommand(async () =>
            {
            }));

        /// <summary>
        /// Each command is created on first get and cached, so every binding shares one
        /// DelegateCommand instance.
        /// </summary>
        public ICommand StartPreviewCommand => _startPreviewCommand ?? (_startPreviewCommand = new DelegateCommand(async () =>
        {
            try
            {
                // The device is opened on every start. The scope from StartAsync, called with
                // 750.ms() and the overlay element as its only sink, is kept for the stop paths.
                await _device.OpenAsync();
                _startScope =
                    await _device.StartAsync(750.ms(),
                        new[] { _videoSinkElement });
            }
            catch (VideoException ex) when (ex.ErrorType == VideoErrorEnum.GenericConnectionError)
            {
                // Connection and stream-start failures are logged at Info and shown to the user,
                // then swallowed, which leaves _startScope as it was.
                Log.VM.Info(ex, "Failed to connect to camera");
                MessageDialog.Current.ShowErrorDialog("Failed to start camera",
                    "Please, check your camera connection or use different camera.");
            }
            catch (VideoException ex) when (ex.ErrorType == VideoErrorEnum.CameraStartStreamFail)
            {
                Log.VM.Info(ex, "Failed to start camera");
                MessageDialog.Current.ShowErrorDialog("Failed to start camera",
                    "Please, check your camera connection or use different camera.");
            }
            catch (Exception ex)
            {
                // Any other failure is shown to the user and then rethrown to the command.
                MessageDialog.Current.ShowErrorDialog("Failed to open and start camera",
                    "Failed to open camera, unknown error");
                throw;
            }
        }));

        public ICommand StopPreviewCommand => _stopPreviewCommand ?? (_stopPreviewCommand = new DelegateCommand(async () =>
        {
            try
            {
                // The device is stopped before its start scope is disposed. If StopAsync throws,
                // both the dispose and the calibration stop are skipped.
                await _device.StopAsync();
                _startScope?.Dispose();
                // Calibration is stopped only when intrinsics correction reports that it is
                // running.
                if (Config.IntrinsicsCorrectVM.IsCalibrating)
                {
                    Config.DetectArucoVM.StopCalibrationCommand.Execute(null);
                }
            }
            catch (VideoException ex) when (ex.ErrorType == VideoErrorEnum.GenericConnectionError
                                            || ex.ErrorType == VideoErrorEnum.CameraStopStreamFail)
            {
                Log.VM.Info(ex,  "Failed to stop camera");
                MessageDialog.Current.ShowErrorDialog("Failed to stop camera",
                    "Please, check your camera connection or use different camera.");
            }
            catch (Exception ex)
            {
                MessageDialog.Current.ShowErrorDialog("Failed to stop camera",
                    "Please, check your camera connection or use different camera.");
                throw;
            }
        }));

        public IVideoDeviceConfigVM Config { get; }

        public FrameworkElement VideoPreview { get; }
        public IVideoDeviceVM VideoDevice { get; }

        public VideoSource VideoSource { get; }

        public IFrameRateVM FrameRate { get; }

        public void Dispose()
        {
            // Repeated calls return at once. The flag is set in finally, so a member disposal that
            // throws still marks the instance as disposed.
            if (_isDisposed) return;
            try
            {
                FrameRate.Dispose();
                _sub.Dispose();
                Config.Dispose();
                if (_startScope != null)
                {
                    // Stopping runs without being awaited. The continuation logs a faulted stop
                    // and disposes the scope whether or not the stop succeeded, so Dispose returns
                    // before the device has stopped.
                    _device.StopAsync()
                        .ContinueWith(v =>
                        {
                            if (v.IsFaulted)
                            {
                                Log.VM.Error(v.Exception, "Failed to stop device");
                            }

                            _startScope?.Dispose();
                        })
                        .ForgetAsync();
                }
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public System.Threading.Tasks.Task Save()
        {
            // Returns Config's save task for the caller to await.
            return Config?.Save();
        }
    }
}
