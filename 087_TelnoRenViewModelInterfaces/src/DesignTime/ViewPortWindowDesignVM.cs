/*
 * Builds a viewport window model that shows a still image. The constructor sets an identity
 * transform, a DirectShow video source object with a sample angle and name, a new drawing control,
 * and a WPF Image. That image's bitmap is decoded by ImageFromBuffer from a resource stream in
 * this class's assembly. Panning, zoom mode, position tag and flip keep their defaults. Neither
 * event is raised, and Dispose and AlertPositionChanged do nothing.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelnoRen.Present.MyControls.Drawing;
using TelnoRen.Video.Interfaces;
using System.Windows.Media.Imaging;
using FormUtilities = TelnoRen.Utilities.FileHelper;


namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class ViewPortWindowDesignVM : IViewPortWindowVM, IDisposable
    {
        public ViewPortWindowDesignVM()
        {
            // A scale of 1 on both axes and an angle of 0 form the identity transform, so the
            // image is shown unscaled and unrotated. The setters are private, and only this
            // constructor sets these values.
            VideoScaleTransformX = 1;
            VideoScaleTransformY = 1;
            VideoRotateAngle = 0;
            VideoSource = new VideoSourceDirectShow()
            {
                Angle = "Down the line",
                Name = "Canon DV Camera"
            };
            DrawingControl = new DrawControl();
            // The resource named "Data.SwingTestImage.jpg" is looked up in the assembly that
            // defines this class. Its stream goes straight into ImageFromBuffer and is not closed
            // here.
            VideoImageControl = new Image()
            {
                Source =  ImageFromBuffer(FormUtilities.GetResourceStream(GetType().Assembly, "Data.SwingTestImage.jpg"))
            };
        }

        /// <summary>
        /// StreamSource must be set between BeginInit and EndInit. With the default cache option
        /// the stream may be read after this returns, so the caller has to keep it open and
        /// positioned at its start. A null stream leaves no source set, and EndInit then throws.
        /// </summary>
        public BitmapImage ImageFromBuffer(Stream stream)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }

        public void Dispose()
        {
            // no implementation
        }

        /// <summary>
        /// Returns a 75 by 75 rectangle filled with a tiling brush. Each tile is a 100 by 100 white
        /// square with two 50 by 50 squares filled with a black-to-gray gradient on its diagonal,
        /// which makes a checkerboard pattern.
        /// </summary>
        private System.Windows.Shapes.Rectangle CreateExampleImage()
        {
            var rectangle = new System.Windows.Shapes.Rectangle();
            rectangle.Width = 75;
            rectangle.Height = 75;

            var drawingBrush = new DrawingBrush();

            var rectangleOutline = new GeometryDrawing();
            rectangleOutline.Brush = Brushes.White;
            rectangleOutline.Geometry = new RectangleGeometry(new Rect(0, 0, 100, 100));;

            var tile_gs = new GeometryGroup();
            tile_gs.Children.Add(new RectangleGeometry(new Rect(0, 0, 50, 50)));
            tile_gs.Children.Add(new RectangleGeometry(new Rect(50, 50, 50, 50)));

            var linearBrush = new LinearGradientBrush();
            linearBrush.GradientStops.Add(new GradientStop(Colors.Black, 0.0));
            linearBrush.GradientStops.Add(new GradientStop(Colors.Gray, 1.0));

            // A null pen means the gradient squares are filled with no outline.
            var tile = new GeometryDrawing(linearBrush, null, tile_gs);

            var group = new DrawingGroup();
            group.Children.Add(rectangleOutline);
            group.Children.Add(tile);

            drawingBrush.Drawing = group;
            // The viewport is in units relative to the filled area, so each tile is 0.25 of 75,
            // which is 18.75 pixels square.
            drawingBrush.Viewport = new Rect(0, 0, 0.25, 0.25); // Puts 16 tiles on surface
            drawingBrush.TileMode = TileMode.Tile;

            rectangle.Fill = drawingBrush;

            return rectangle;
        }
        #region IViewPortWindowVM Members

        public FrameworkElement VideoImageControl
        {
            get;
            private set;
        }

        public DrawControl DrawingControl
        {
            get;
            private set;
        }

        public VideoZoomModeEnum ViewPortZoomMode
        {
            get;
            set;
        }

        public bool PanningEnabled
        {
            get;
            set;
        }

        public int PositionTag
        {
            get;
            set;
        }

        public event Action<int, bool> EnabledChanged;

        public bool Enabled
        {
            get;
            set;
        }

        public VideoSource VideoSource
        {
            get;
            set;
        }

        public double VideoScaleTransformX
        {
            get;
            private set;
        }

        public double VideoScaleTransformY
        {
            get;
            private set;
        }

        public double VideoRotateAngle
        {
            get;
            private set;
        }

        /// <summary>
        /// This flag is separate from VideoScaleTransformX, so setting it does not change the scale
        /// values.
        /// </summary>
        public bool IsVideoFlipped
        {
            get;
            set;
        }

        public void AlertPositionChanged()
        {
            // no implementation
        }

        public event Action PositionChanged;

        #endregion
    }
}
