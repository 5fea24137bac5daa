/*
 * Declares a reactive, disposable view model for one video device. It offers camera angle
 * selection, preview and config-dialog commands, and the preview element and source. It reports
 * busy, open, buffering and error state, opens and closes asynchronously, and builds frame rate
 * view models on request.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using CameraAngleEnum = MelraLin.Collect.Core.Video.CameraAngleEnum;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface IVideoDeviceVM : IReactiveObject, IDisposable
{
    List<CameraAngleEnum> AvailableCameraAngles { get; }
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

    /// <summary>
    /// Open and close return Tasks, so callers can await them.
    /// </summary>
    Task OpenCameraAsync();
    Task CloseCameraAsync();
    IFrameRateVM CreateFrameRateVM();
}
