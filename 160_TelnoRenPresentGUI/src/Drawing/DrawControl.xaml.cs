/*
 * Code-behind for a drawing control that hosts an InkCanvas inside a view box, along with a
 * rectangle exposed as AntsRectangle. The constructor sizes the canvas to 720x480, and SetSize
 * later resizes it and keeps the rectangle within the canvas bounds. When the control's size
 * changes, every child element's position and size and every stroke are scaled by the ratio of the
 * new size to the previous size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace TelnoRen.Present.GUI.Drawing
{
    public partial class DrawControl : UserControl
    {
        public Rectangle AntsRectangle => antsRect;

        public InkCanvas InkCanvas
        {
            get => drawingArea;
            private set => drawingArea = value;
        }

        public DrawControl()
        {
            InitializeComponent();
            // UniformToFill keeps the aspect ratio and fills the view box, cropping any overflow.
            viewBox.Stretch = Stretch.UniformToFill;

            SetSize(720, 480);
        }

        public void SetSize(double width, double height)
        {
            // A zero or negative width or height is ignored and the current size is kept.
            if (width > 0 && height > 0)
            {
                drawingArea.Height = height;
                drawingArea.Width = width;
                ClipToBounds = true;
                if (drawingArea.Height > 0 && drawingArea.Width > 0)
                {
                    // Caps the rectangle so it cannot grow beyond the canvas.
                    antsRect.MaxHeight = drawingArea.Height;
                    antsRect.MaxWidth = drawingArea.Width;
                }
            }
        }

        private void MouseLeave(object sender, DragEventArgs e)
        {
        }

        private void OnDrawControlChanged(object sender, SizeChangedEventArgs e)
        {
            // The first layout pass has a previous size of 0, which would make these ratios
            // infinite, so that pass is skipped and the child and stroke values are left unscaled.
            if (e.PreviousSize.Width <= 0 || e.PreviousSize.Height <= 0)
                return;
            // Growing from 720x480 to 1080x720 gives factors of 1.5 and 1.5, so a child at Left
            // 100 moves to 150.
            double scaleWidth = e.NewSize.Width/e.PreviousSize.Width,
                   scaleHeight = e.NewSize.Height/e.PreviousSize.Height;

            UIElementCollection collection = InkCanvas.Children;
            StrokeCollection allstrokes = InkCanvas.Strokes;

            for (var i = 0; i < collection.Count; i++)
            {
                // Each attached Top and Left value and each Width and Height is read and written
                // back multiplied by the factor for its axis.
                InkCanvas.Children[i].SetValue(InkCanvas.TopProperty, (Double)collection[i].GetValue(InkCanvas.TopProperty) * scaleHeight);
                InkCanvas.Children[i].SetValue(InkCanvas.LeftProperty, (Double)collection[i].GetValue(InkCanvas.LeftProperty) * scaleWidth);
                InkCanvas.Children[i].SetValue(WidthProperty, (Double)collection[i].GetValue(WidthProperty) * scaleWidth);
                InkCanvas.Children[i].SetValue(HeightProperty, (Double)collection[i].GetValue(HeightProperty) * scaleHeight);
            }
          
            for(var j = 0; j < allstrokes.Count;j++)
            {
                // The stroke's bounds are scaled about the canvas origin, which moves and
                // stretches the stroke in proportion to the control.
                Rect r1 = allstrokes[j].GetBounds();
                Rect r2 = new Rect(r1.X * scaleWidth, r1.Y * scaleHeight, r1.Width * scaleWidth, r1.Height * scaleHeight);
                Matrix m = GetTransformFromRectToRect(r1, r2);
                // Passing false leaves the stylus tip unchanged, so the stroke's thickness does
                // not scale.
                allstrokes[j].Transform(m, false);
            }
        }
        /// <summary>
        /// Moves src's corner to the origin, scales by the width and height ratios, then moves it
        /// to dst's corner. For src (10,20,40,30) and dst (15,30,60,45), the point (50,50) maps to
        /// (40,30), then to (60,45), then to (75,75).
        /// </summary>
        private static Matrix GetTransformFromRectToRect(Rect src, Rect dst)
        {
            Matrix m = Matrix.Identity;
            m.Translate(-src.X, -src.Y);
            m.Scale(dst.Width / src.Width, dst.Height / src.Height);
            m.Translate(dst.X, dst.Y);
            return m;
        }  
    }
}
