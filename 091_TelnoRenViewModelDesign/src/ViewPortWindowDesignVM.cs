/*
 * Base window view model shared by the capture and playback design classes. The constructor builds
 * a DirectShow video source with a sample angle and name, and a drawing control whose controller
 * is exposed. It also builds an Image whose source is an embedded JPEG, decoded through
 * ImageFromBuffer. Rotation starts at 0, and the remaining flags, commands and references keep
 * their defaults.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils;
using MelraLin.WpfFramework.Controls.Drawing;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using Image = System.Windows.Controls.Image;

namespace TelnoRen.ViewModel.Design
{
    public class ViewPortWindowDesignVM : ReactiveObject, IViewPortWindowVM
    {
        public ViewPortWindowDesignVM()
        {
            VideoRotateAngle = 0;
            // The object is created as a VideoSourceDirectShow but handled only through the
            // VideoSource base type.
            VideoSource videoSource = new VideoSourceDirectShow();
            videoSource.Angle = "Down the line";
            videoSource.Name = "Canon DV Camera";
            VideoSource = videoSource;

            // Kept private. Only its Controller reaches callers, through DrawingController.
            DrawingControl = new DrawControl();

          
                 // GetType() returns the runtime subclass, so the resource is looked up in that
                 // subclass's assembly.
                 VideoImageControl = new Image
                 {
                     Source = ImageFromBuffer(EmbeddedResourceUtils.GetResourceStream(GetType().Assembly, "Data.SwingTestImage.jpg"))
                 };
            
        }

        /// <summary>
        /// Sets StreamSource between BeginInit and EndInit, as BitmapImage requires, and EndInit
        /// then loads the image from it. The stream is neither rewound nor closed here.
        /// </summary>
        public BitmapImage ImageFromBuffer(Stream stream)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            return bitmap;
        }

        public void Dispose()
        {
            
        }

        public bool IsBusy { get; set; }
        public FrameworkElement VideoImageControl { get; }
        /// <summary>
        /// Reads through to the private DrawControl created in the constructor.
        /// </summary>
        public DrawingController DrawingController => DrawingControl.Controller;

        private DrawControl DrawingControl { get; }

        public bool Enabled { get; set; }

        public VideoSource VideoSource { get; set; }
        public double VideoRotateAngle { get; set; }
        public bool IsVideoFlipped { get; set; }
        public System.Windows.Input.ICommand Rotate90DegreesLeftCommand { get; private set; }
        public System.Windows.Input.ICommand Rotate90DegreesRightCommand { get; private set; }

        public bool IsVideoMirrored { get; set; }
        public bool IsCcmEnabled { get; set; }
        public bool CanToggleCcm { get; set; }
        /// <summary>
        /// No-op. PositionChanged is never raised.
        /// </summary>
        public void AlertPositionChanged()
        {
           
        }

        public event System.Action PositionChanged;
        public event System.Action<IViewPortWindowVM> ShowQuickConfigDialog;
        public IZoomVM Zoom { get; set; }
        public ViewPort ViewPort { get; set; }
        public IDataVisualsViewPortVM DataVisualsViewPortVM { get; set; }
        /// <summary>
        /// Always null, so there is no quick-config action.
        /// </summary>
        public System.Windows.Input.ICommand OpenQuickConfigCommand => null;
    }
}
