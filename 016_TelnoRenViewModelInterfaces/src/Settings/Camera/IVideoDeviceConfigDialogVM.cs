/*
 * Dialog view model for one video device. It ties the device, its source and its config to a live
 * preview element with start and stop commands, and adds frame rate and zoom view models.
 */
using MelraLin.Collect.Core.Video;
using System.Windows;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface IVideoDeviceConfigDialogVM : IDialogVM
{
    ICommand StartPreviewCommand { get; }

    ICommand StopPreviewCommand { get; }

    IVideoDeviceConfigVM Config { get; }

    FrameworkElement VideoPreview { get; }

    IVideoDeviceVM VideoDevice { get; }

    VideoSource VideoSource { get; }

    IFrameRateVM FrameRate { get; }

    string Title { get; }

    IZoomVM Zoom { get; }
}
