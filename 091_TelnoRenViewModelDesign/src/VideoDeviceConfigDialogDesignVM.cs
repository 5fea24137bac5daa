/*
 * Implements IVideoDeviceConfigDialogVM on ViewModelDialogReactiveBase. The commands, config,
 * preview, device, source and title are settable and stay null until assigned, while the frame
 * rate and zoom objects are created for each instance.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design
{
    public sealed class VideoDeviceConfigDialogDesignVM: ViewModelDialogReactiveBase, IVideoDeviceConfigDialogVM
    {
        public ICommand StartPreviewCommand { get; set; }

        public ICommand StopPreviewCommand { get; set; }

        public IVideoDeviceConfigVM Config
        {
            get; set;
        }

        public FrameworkElement VideoPreview
        {
            get; set;
        }

        public IVideoDeviceVM VideoDevice
        {
            get; set;
        }

        public VideoSource VideoSource
        {
            get; set;
        }

        /// <summary>
        /// Getter-only with an initializer, so each dialog gets its own FrameRateDesignVM and it
        /// cannot be replaced later.
        /// </summary>
        public IFrameRateVM FrameRate { get; } = new FrameRateDesignVM();

        /// <summary>
        /// Also starts with its own ZoomDesignVM, but the public setter lets a caller swap it out.
        /// </summary>
        public IZoomVM Zoom
        {
            get; set;
        } = new ZoomDesignVM();

        public string Title
        {
            get; set;
        }
        /// <summary>
        /// Has no body, so disposing releases nothing at this level.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
