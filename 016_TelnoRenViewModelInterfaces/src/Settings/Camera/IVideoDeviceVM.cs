/*
 * Reactive view model for one video device in settings lists. It offers camera angle selection,
 * preview start and stop, a config dialog command and a close command. Read-only flags report
 * busy, open, buffering and error state, with an explanation text for errors. OpenCameraAsync and
 * CloseCameraAsync return Tasks for callers to await. CreateFrameRateVM builds a frame rate view
 * model on request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware.SensorPlateConfigDialog;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface IVideoDeviceVM : IReactiveObject, IDisposable
{
    List<CameraAngleEnum> AvailableCameraAngles { get; }

    /// <summary>
    /// Uses the CameraAngleEnum from the imported namespaces, with no alias in this file.
    /// </summary>
    CameraAngleEnum CameraAngle { get; set; }

    bool IsCameraAngleSet { get; }

    ICommand ShowConfigDialogCommand { get; }

    ICommand StartPreviewCommand { get; }

    ICommand StopPreviewCommand { get; }

    string TypeName { get; }

    FrameworkElement VideoPreview { get; }

    VideoSource VideoSource { get; }

    bool IsBusy { get; }

    bool IsOpen { get; }

    bool IsBuffering { get; }

    bool HasVideoError { get; }

    string VideoErrorExplanation { get; }

    ICommand CloseDeviceCommand { get; }

    Task OpenCameraAsync();
    Task CloseCameraAsync();

    IFrameRateVM CreateFrameRateVM();
}
