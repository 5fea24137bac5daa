/*
 * Drives a camera configuration dialog. The constructor checks its inputs, builds the
 * configuration and zoom view models, starts opening the device without a preview, and creates a
 * frame-rate view model. Starting the preview opens the device again, starts it into the video
 * sink element and stores the returned start scope in a field. That field is only swapped with
 * Interlocked.Exchange, so start, stop and disposal each dispose only the scope they take out.
 * Command failures are logged and shown through the message dialog service rather than thrown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.GUI;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Video;
using ReactiveUI;
using TelnoRen.Model.Calibration;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Settings.Camera;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using VideoException = MelraLin.Video.Core.VideoException;

namespace TelnoRen.ViewModel;

public sealed partial class VideoDeviceConfigDialogVM : ViewModelDialogReactiveBase, IVideoDeviceConfigDialogVM, IDisposable
{
    private readonly IVideoDevice _device;
    private readonly VideoWithOverlayItemsControl _videoSinkElement;
    private bool _isDisposed;
    private ICommand? _startPreviewCommand;
    private ICommand? _stopPreviewCommand;
    private ICommand? _openCommand;
    /// <summary>
    /// Holds the scope returned by StartAsync while a preview runs, and is null otherwise; each
    /// write swaps atomically so no scope is disposed twice.
    /// </summary>
    private IVideoDeviceStartScope? _startScope;
    private readonly DisposableGroup _sub = new();
    private readonly IMessageDialogService _messageDialogService;

    public VideoDeviceConfigDialogVM(
        IVideoDeviceVM deviceVM,
        IVideoDevice device,
        VideoCaptureSettings videoCaptureSettings,
        VideoSource videoSource,
        VideoWithOverlayItemsControl videoSinkElement,
        Viewbox videoPreview,
        VideoFilterProcessingStateModel videoFilterProcessingStateModel,
        DebugSettings debugSettings,
        GuiSettings guiSettings,
        IVideoFrameDistributor videoFrameDistributor,
        IMessageDialogService messageDialogService)
    {
        _messageDialogService = messageDialogService;

        ArgumentNullException.ThrowIfNull(videoCaptureSettings);
        ArgumentNullException.ThrowIfNull(videoFilterProcessingStateModel);
        ArgumentNullException.ThrowIfNull(debugSettings);
        ArgumentNullException.ThrowIfNull(guiSettings);
        ArgumentNullException.ThrowIfNull(videoSource);

        VideoDevice = deviceVM ?? throw new ArgumentNullException(nameof(deviceVM));
        VideoSource = videoSource;
        VideoPreview = videoPreview ?? throw new ArgumentNullException(nameof(videoPreview));
        _device = device;
        _videoSinkElement = videoSinkElement ?? throw new ArgumentNullException(nameof(videoSinkElement));

        Config = new VideoDeviceConfigVM(
            device,
            videoSource,
            videoCaptureSettings,
            videoFilterProcessingStateModel,
            debugSettings,
            guiSettings,
            _messageDialogService,
            videoFrameDistributor);

        Zoom = new ZoomVM(null)
        {
            ZoomingEnabled = true, // Always true.
        };

        // ICommand.Execute does not wait for OpenAsync, so construction finishes while the device
        // is still opening; an open failure reaches the user only through the error dialog in
        // OpenCommandAction.
        OpenCommand.Execute(null);

        FrameRate = deviceVM.CreateFrameRateVM();

        DialogUnloaded += HandleDialogUnloaded;
    }

    private void HandleDialogUnloaded()
    {
        // Runs on every unload without checking IsCalibrating, unlike StopPreviewCommandAction,
        // which checks first.
        Config.DetectArucoVM.StopCalibrationCommand.Execute(null);
    }

    public ICommand OpenCommand
    {
        // Created on first read and cached by ??=, so every later read returns the same command
        // instance; the two preview commands below work the same way.
        get { return _openCommand ??= ReactiveCommand.CreateFromTask(OpenCommandAction); }
    }

    public ICommand StartPreviewCommand
    {
        get { return _startPreviewCommand ??= ReactiveCommand.CreateFromTask(StartPreviewCommandAction); }
    }

    public ICommand StopPreviewCommand
    {
        get { return _stopPreviewCommand ??= ReactiveCommand.CreateFromTask(StopPreviewCommandAction); }
    }

    public IVideoDeviceConfigVM Config { get; }
    public FrameworkElement VideoPreview { get; }
    public IVideoDeviceVM VideoDevice { get; }
    public VideoSource VideoSource { get; }
    public IFrameRateVM FrameRate { get; }
    public string Title => string.Empty;
    public IZoomVM Zoom { get; }

    /// <summary>
    /// Opens the camera without starting the preview; a failure is logged and shown, as the preview
    /// start does.
    /// </summary>
    private async Task OpenCommandAction()
    {
        try
        {
            await _device.OpenAsync();
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Failed to open camera");
            _messageDialogService.ShowErrorDialog("Failed to open camera", "Failed to open camera, unknown error");
        }
    }

    private async Task StartPreviewCommandAction()
    {
        try
        {
            // Opening again here means a preview start does not depend on the constructor's open
            // having succeeded.
            await _device.OpenAsync();
            // The video sink element is passed as the only target for frames.
            var startScope = await _device.StartAsync(750.ms(), new[] { _videoSinkElement }, CancellationToken.None);
            // Any scope from an earlier start is disposed here, so after pressing start twice only
            // the second scope is held.
            Interlocked.Exchange(ref _startScope, startScope)?.Dispose();

            // If Dispose ran while StartAsync was awaited, its ReleaseStartScope found nothing to
            // release, so this scope is released here rather than left held after disposal.
            if (Volatile.Read(in _isDisposed))
            {
                ReleaseStartScope();
            }
        }
        catch (VideoException e) when (e.ErrorType == VideoErrorEnum.ApplicationRestartRequired)
        {
            // Only restart-required errors show the library's friendly explanation. Connection and
            // start failures share one generic message, and other VideoException kinds fall
            // through to the final catch.
            Log.VM.Warn(e, "Failed to start camera that needs an application restart");
            _messageDialogService.ShowErrorDialog("Failed to start camera", new VideoError(e).FriendlyExplanation);
        }
        catch (CameraControlledElsewhereException e)
        {
            Log.VM.Info(e, "Failed to connect to camera that another program or computer controls");
            _messageDialogService.ShowErrorDialog("Failed to start camera", e.Message);
        }
        catch (VideoException e) when (e.ErrorType == VideoErrorEnum.ConnectionFailed)
        {
            Log.VM.Info(e, "Failed to connect to camera");
            _messageDialogService.ShowErrorDialog("Failed to start camera", "Please, check your camera connection or use different camera.");
        }
        catch (VideoException e) when (e.ErrorType == VideoErrorEnum.StartFailed)
        {
            Log.VM.Info(e, "Failed to start camera");
            _messageDialogService.ShowErrorDialog("Failed to start camera", "Please, check your camera connection or use different camera.");
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Failed to open and start camera with an unexpected error");
            _messageDialogService.ShowErrorDialog("Failed to open and start camera", "Failed to open camera, unknown error");
        }
    }

    private async Task StopPreviewCommandAction()
    {
        try
        {
            // The device is stopped before the scope is released; if StopAsync throws, the scope
            // stays held and calibration is not stopped.
            await _device.StopAsync();
            ReleaseStartScope();

            if (Config.IntrinsicsCorrectVM.IsCalibrating)
            {
                Config.DetectArucoVM.StopCalibrationCommand.Execute(null);
            }
        }
        catch (VideoException e) when (e.ErrorType is VideoErrorEnum.ConnectionFailed or VideoErrorEnum.Disconnected)
        {
            Log.VM.Info(e, "Failed to stop camera");
            _messageDialogService.ShowErrorDialog("Failed to stop camera", "Please, check your camera connection or use different camera.");
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Failed to stop camera with an unexpected error");
            _messageDialogService.ShowErrorDialog("Failed to stop camera", "Please, check your camera connection or use different camera.");
        }
    }

    private void ReleaseStartScope()
    {
        Interlocked.Exchange(ref _startScope, null)?.Dispose();
    }

    public void Dispose()
    {
        // A plain read: a second Dispose call returns here without touching the children again.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            FrameRate.Dispose();
            _sub.Dispose();
            Config.Dispose();

            // The device is stopped only while a scope is held. The stop is not awaited, and a
            // fault in it is only logged, never thrown to the caller.
            if (Volatile.Read(in _startScope) is not null)
            {
                _device.StopAsync().ContinueWith(v =>
                {
                    if (v.IsFaulted)
                    {
                        Log.VM.Error(v.Exception, "Failed to stop device");
                    }
                }).ForgetAsync();
            }
        }
        finally
        {
            // Set in finally so the flag is written and the scope released even when a child's
            // Dispose throws.
            Volatile.Write(ref _isDisposed, true);

            ReleaseStartScope();
        }
    }

    public Task Save()
    {
        // Hands saving to the configuration view model and returns its task to the caller.
        return Config?.Save();
    }
}
