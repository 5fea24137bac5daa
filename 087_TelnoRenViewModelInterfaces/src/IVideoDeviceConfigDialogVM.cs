/*
 * Defines a dialog view model for configuring a video device. It joins IDialogVM with IDisposable
 * and offers start and stop preview commands, the device configuration, a preview element, the
 * device and its video source, and a frame rate view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.Interfaces
{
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
}
