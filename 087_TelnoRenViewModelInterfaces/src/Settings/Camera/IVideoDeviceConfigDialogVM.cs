/*
 * Declares the video device config dialog as a disposable IDialogVM. It exposes preview start and
 * stop commands, the preview element, the device and its video source, the device configuration
 * and a frame rate view model.
 */
using System.Windows;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.WPF.VM;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface IVideoDeviceConfigDialogVM : IDialogVM, IDisposable
{
    ICommand StartPreviewCommand { get; }
    ICommand StopPreviewCommand { get; }
    IVideoDeviceConfigVM Config { get; }
    FrameworkElement VideoPreview { get; }
    IVideoDeviceVM VideoDevice { get; }
    VideoSource VideoSource { get; }
    IFrameRateVM FrameRate { get; }
}
