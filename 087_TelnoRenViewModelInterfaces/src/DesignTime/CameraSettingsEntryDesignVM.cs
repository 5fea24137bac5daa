/*
 * Supplies fixed sample data for one camera entry in the camera settings screen, so the view shows
 * a populated, connected, primary camera with a video error. The constructor fills the angle list
 * from the CameraAngleEnum values, picks one of them, and derives IsCameraAngleSet from that pick.
 * Most other members are plain properties or constant getters. VideoPreview loads an embedded JPEG
 * into a WPF Image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using TelnoRen.Common;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class CameraSettingsEntryDesignVM : ICameraSettingsEntryVM
    {
        public CameraSettingsEntryDesignVM()
        {
            PreviewStopped = true;
            PreviewStarted = true;

            // Every CameraAngleEnum value except Unknown goes into the list, including Empty. If
            // the pick below lands on Empty, IsCameraAngleSet becomes false.
            var cameraAngleEnums = Enum.GetValues(typeof (CameraAngleEnum));
            AvailableCameraAngles = new List<CameraAngleEnum>();
            foreach (CameraAngleEnum item in cameraAngleEnums)
            {
                if (item != CameraAngleEnum.Unknown)
                {
                    AvailableCameraAngles.Add(item);
                }
            }
            Name = "Test Camera";
            CameraAngle = AvailableCameraAngles.GetRandomElement();
            // This must run after CameraAngle is assigned. Otherwise it would compare the enum
            // default instead of the chosen angle.
            IsCameraAngleSet = CameraAngle != CameraAngleEnum.Empty;

            HasVideoError = true;
            VideoError = new DesignVideoError();
            IsAvailable = true;
            IsConnected = true;
            IsEnabled = true;

            IsPrimary = true;
            Config = new CameraConfigDesignVM();
        }

        public string TypeName
        {
            get { return "AVT GigE"; }
        }

        public bool FlipImage { get; set; }

        public bool MirrorImage { get; set; }

        /// <summary>
        /// Returns a fixed string with a comma as the decimal separator. It is not formatted from a
        /// number or culture.
        /// </summary>
        public string FramesPerSecond
        {
            get { return "24,99"; }
        }

        /// <summary>
        /// The getter always returns 100 and the setter discards its value, so bindings that write
        /// to it see no change. FramesDropped behaves the same way.
        /// </summary>
        public UInt32 FramesReceived
        {
            get { return 100; }
            set { }
        }

        public UInt32 FramesDropped
        {
            get { return 100; }
            set { }
        }

        public IList<CameraAngleEnum> AvailableCameraAngles { get; set; }

        public ICameraConfigVM Config { get; private set; }
        public ICommand ShowAdvancedDialogCommand { get; private set; }
        public ICommand StartPreviewCommand { get; private set; }
        public ICommand StopPreviewCommand { get; private set; }

        public int? VideoDelayMilliSeconds { get; set; }

        public CameraAngleEnum CameraAngle { get; set; }
        public bool PreviewStarted { get; set; }
        public bool PreviewStopped { get; set; }

        public bool IsPrimary { get; set; }

        public bool IsConnected { get; set; }
        public bool IsNotConnected { get; set; }

        public string Name { get; set; }
        public bool FireNameChanged { get; set; }
        public bool FirePrimarySourceChange { get; set; }
        public bool FireEnabledChanged { get; set; }

        public bool IsEnabled { get; set; }
        public bool IsDisabled { get; set; }

        public bool IsAvailable { get; set; }

        public bool HasVideoError { get; set; }

        /// <summary>
        /// Each read builds a new Image and BitmapImage from the embedded resource
        /// "Data.SwingTestImage.jpg". Repeated reads therefore create separate elements and open
        /// the stream again.
        /// </summary>
        public FrameworkElement VideoPreview
        {
            get
            {
                return new Image()
                           {
                               Source =
                                   ImageFromBuffer(FileHelper.GetResourceStream(GetType().Assembly,
                                                                                "Data.SwingTestImage.jpg"))
                           };
            }
        }

        public IVideoError VideoError { get; set; }

        public bool AdvancedDialogOpen { get; set; }

        public bool IsCameraAngleSet { get; set; }

        /// <summary>
        /// Wraps the stream in a BitmapImage. StreamSource must be set between BeginInit and
        /// EndInit, as BitmapImage requires.
        /// </summary>
        private BitmapImage ImageFromBuffer(Stream stream)
        {
            var result = new BitmapImage();
            result.BeginInit();
            result.StreamSource = stream;
            result.EndInit();
            return result;

        }
    }
}
