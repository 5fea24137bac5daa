/*
 * Represents one camera to the UI as a ReactiveUI reactive object that can be disposed. It opens
 * and closes the camera asynchronously, offers preview commands and a preview element, camera
 * angle selection and a command for the config dialog. Flags report busy, open, buffering and
 * video error states, with an explanation text, and CreateFrameRateVM builds a frame rate view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IVideoDeviceVM : IReactiveObject, IDisposable
    {
        IList<CameraAngleEnum> AvailableCameraAngles { get; }
        CameraAngleEnum CameraAngle { get; set; }
        bool IsCameraAngleSet { get; }
        ICommand ShowConfigDialogCommand { get; }
        ICommand StartPreviewCommand { get; }
        ICommand StopPreviewCommand { get; }
        string TypeName { get; }
        FrameworkElement VideoPreview { get; }
        VideoSource VideoSource { get; }
        /// <summary>
        /// Open and close both return Tasks, so callers await them to see completion or errors.
        /// </summary>
        Task OpenCameraAsync();
        Task CloseCameraAsync();

        bool IsBusy { get; }
        bool IsOpen { get; }
        bool IsBuffering { get; }
        bool HasVideoError { get; }
        string VideoErrorExplanation { get; }

        ICommand CloseDeviceCommand { get; }
        IFrameRateVM CreateFrameRateVM();
    }
}
