/*
 * InkHelper holds static drawing settings and a save path, and InkControl records strokes.
 * ProcessDirectory sets the save path inside a folder and makes sure a file exists there.
 * InkControl shows the stroke live through a DynamicRenderer while the stylus or mouse moves. It
 * collects points between pen or button down and up, and on release it turns them into one Stroke
 * in its InkPresenter.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.MyControls.Drawing
{
    using System.Windows;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Input.StylusPlugIns;
    using TelnoRen.Present.MyControls.ZoomAndPan;

    public class InkHelper
    {
        private static double _strokeSize;
        public static double StrokeSize
        {
            get { return _strokeSize; }
            set { _strokeSize = value; }
        }

        private static SolidColorBrush _strokeBrush;
        public static SolidColorBrush StrokeBrush
        {
            get { return _strokeBrush; }
            set { _strokeBrush = value; }
        }

        private static Brush _fillBrush;
        public static Brush FillBrush
        {
            get { return _fillBrush; }
            set { _fillBrush = value; }
        }

        private static InkCanvasEditingMode _editingMode;
        public static InkCanvasEditingMode EditingMode
        {
            get { return _editingMode; }
            set { _editingMode = value; }
        }

        private static string _saveFile;
        public static string SaveFile { get { return _saveFile; } set { _saveFile = value; } }

        public static void ProcessDirectory (string p)
        {
            // This is set before any file work, so SaveFile holds the path even if creating the
            // folder or file throws; for example, C:\Ink gives C:\Ink\Drawing.ink.
            SaveFile = p + "\\Drawing.ink";

            if (System.IO.Directory.Exists(p))
            {
                // An existing file keeps its content; only a missing file is created, and it is
                // created empty.
                if (System.IO.File.Exists(SaveFile))
                {
                    // Leave it alone
                    return;
                }

                // File.Create returns an open stream, and disposing it at once leaves an empty,
                // closed file.
                using (System.IO.File.Create(SaveFile))
                {
                    // Create a file at the specified location.
                }
            }
            else
            {
                // CreateDirectory also creates any missing parent folders.
                System.IO.Directory.CreateDirectory(p);
                using (System.IO.File.Create(SaveFile))
                {
                    // Create a file at the specified location.
                }
            }
        }
    }

    /// <summary>
    /// A WPF component for drawing ink strokes with a stylus or the mouse.
    /// </summary>
    class InkControl : Label
    {
        /// <summary>
        /// stylusPoints is null between strokes, and the move and up handlers check it so that
        /// input without a matching down is ignored.
        /// </summary>
        InkPresenter ip;
        DynamicRenderer dr;
        StylusPointCollection stylusPoints;

        public InkControl()
        {
            ip = new InkPresenter();
            Content = ip;

            dr = new DynamicRenderer();
            // Attaching the renderer's visuals lets the stroke show while it is being drawn,
            // before the finished Stroke is added to Strokes.
            ip.AttachVisuals(dr.RootVisual, dr.DrawingAttributes);
            StylusPlugIns.Add(dr);
        }

        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            // Capture keeps move and up events coming when the pen leaves the control, so the
            // stroke can still end.
            Stylus.Capture(this);
            stylusPoints = new StylusPointCollection();
            // Points are requested in the collection's own description so that Add accepts them.
            StylusPointCollection sps = e.GetStylusPoints(this,
                                                          stylusPoints.Description);
            stylusPoints.Add(sps);
        }

        protected override void OnStylusMove(StylusEventArgs e)
        {
            if (stylusPoints == null) return;
            StylusPointCollection sps = e.GetStylusPoints(this, stylusPoints.Description);
            stylusPoints.Add(sps);
        }

        protected override void OnStylusUp(StylusEventArgs e)
        {
            if (stylusPoints == null) return;
            StylusPointCollection sps = e.GetStylusPoints(this, stylusPoints.Description);
            stylusPoints.Add(sps);
            Stroke s = new Stroke(stylusPoints);
            ip.Strokes.Add(s);
            stylusPoints = null;
            Stylus.Capture(null);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // A mouse event raised from stylus input carries a StylusDevice, and skipping it keeps
            // the stroke the stylus handlers record from being recorded a second time.
            if (e.StylusDevice != null) return;
            Mouse.Capture(this);
            stylusPoints = new StylusPointCollection();
            Point p = e.GetPosition(this);
            stylusPoints.Add(new StylusPoint(p.X, p.Y));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.StylusDevice != null) return;
            if (e.LeftButton != MouseButtonState.Pressed || stylusPoints == null) return;
            Point p = e.GetPosition(this);
            stylusPoints.Add(new StylusPoint(p.X, p.Y));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (e.StylusDevice != null) return;
            if (stylusPoints == null) return;
            Point p = e.GetPosition(this);
            stylusPoints.Add(new StylusPoint(p.X, p.Y));
            Stroke s = new Stroke(stylusPoints);
            // The mouse stroke takes the renderer's drawing attributes, so it keeps the look it
            // had while being drawn.
            s.DrawingAttributes = dr.DrawingAttributes;
            ip.Strokes.Add(s);
            stylusPoints = null;
            Mouse.Capture(null);
        }
    }
}
