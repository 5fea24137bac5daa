/*
 * Implements IVideoDeviceVM with a random camera angle, an error flag chosen by the caller, status
 * flags fixed to true, and async open and close calls that finish at once. The preview is rebuilt
 * on each read from an image embedded in this assembly, decoded through ImageFromBuffer into a new
 * WPF Image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using System.Threading.Tasks;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using CameraAngleEnum = MelraLin.Collect.Core.Video.CameraAngleEnum;

namespace TelnoRen.ViewModel.Design
{
    public sealed class VideoDeviceDesignVM : ReactiveObject, IVideoDeviceVM
    {

        public IFrameRateVM FrameRate { get; } = new FrameRateDesignVM();

        /// <summary>
        /// hasError decides both HasVideoError and whether VideoErrorExplanation returns text, so
        /// passing true gives an error state to display.
        /// </summary>
        public VideoDeviceDesignVM(bool hasError = false)
        {
            // Takes every CameraAngleEnum value, passes the list through ExceptOne with Unknown,
            // and GetRandomElement then picks CameraAngle from the result.
            AvailableCameraAngles = Enum.GetValues<CameraAngleEnum>()
                .ExceptOne(CameraAngleEnum.Unknown)
                .ToList();
            CameraAngle = AvailableCameraAngles.GetRandomElement();
            // Compares against the enum's zero value, so IsCameraAngleSet is false only when the
            // picked angle is that zero member.
            IsCameraAngleSet = CameraAngle != default(CameraAngleEnum);

            HasVideoError = hasError;
            CanBeEnabled = true;
        }

        public bool CanBeEnabled { get; set; }

        public string TypeName => "AVT GigE";
        public List<CameraAngleEnum> AvailableCameraAngles { get; set; }
        public ICommand ShowConfigDialogCommand { get; private set; }
        public ICommand StartPreviewCommand { get; private set; }
        public ICommand StopPreviewCommand { get; private set; }
        public CameraAngleEnum CameraAngle { get; set; }

        public FrameworkElement VideoPreview
        {
            get
            {
                // Runs on every get, so each read opens the resource again and returns a new Image
                // control; a view that reads it twice gets two separate elements.
                var buffer = EmbeddedResourceUtils.GetResourceStream(this.GetType().Assembly, "Data.SwingTestImage.jpg");
                var image = ImageFromBuffer(buffer);
                return new System.Windows.Controls.Image() { Source = image };
            }
        }

        public VideoSource VideoSource { get; set; } 

        /// <summary>
        /// These flags are constants, so bindings show busy, open and buffering all at the same
        /// time.
        /// </summary>
        public bool IsBusy => true;

        public bool IsOpen => true;

        public bool IsBuffering => true;

        public bool HasVideoError { get; }
        public string VideoErrorExplanation
        {
            get
            {
                // Returns null rather than text when there is no error, which lets a view hide the
                // explanation.
                if (!HasVideoError) return null;
                return "Error explanation";
            }
        }
        public ICommand CloseDeviceCommand { get; set; }

        /// <summary>
        /// Returns an already completed task, so an awaiting caller continues at once without
        /// touching a camera.
        /// </summary>
        public Task OpenCameraAsync()
        {
            return Task.CompletedTask;
        }
        public Task CloseCameraAsync()
        {
            return Task.CompletedTask;
        }
        public IFrameRateVM CreateFrameRateVM()
        {
            return new FrameRateDesignVM();
        }

        public bool IsCameraAngleSet { get; set; }

        public void Dispose()
        {
        }
        /// <summary>
        /// BitmapImage only accepts StreamSource between BeginInit and EndInit; EndInit then
        /// creates the image from the stream.
        /// </summary>
        private BitmapImage ImageFromBuffer(System.IO.Stream stream)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            return bitmap;
        }
    }
}
