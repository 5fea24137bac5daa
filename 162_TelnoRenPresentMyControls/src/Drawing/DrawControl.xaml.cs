/*
 * Hosts the drawing surface: an ink canvas named drawingArea inside a view box, plus a rectangle
 * named antsRect that DrawingController uses as the rubber-band selection box. The constructor
 * sizes the canvas and then creates the controller, which takes the canvas from the InkCanvas
 * property and hooks its mouse and key events. Three dependency properties (tool, colour and
 * thickness) pass each change to that controller through static callbacks, so values bound in
 * markup drive the controller's state.
 */
namespace TelnoRen.Present.MyControls.Drawing {
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DrawControl.xaml
    /// </summary>
    public partial class DrawControl : UserControl {
        public DrawControl () {

            InitializeComponent ();

            viewBox.Stretch = System.Windows.Media.Stretch.UniformToFill;
            // Gives the canvas a default 720 by 480 size, which the view box then scales with
            // UniformToFill.
            SetSize (720, 480);

            // Built after InitializeComponent because the controller's constructor reads InkCanvas
            // and antsRect, and both come from the markup.
            Controller = new DrawingController (this);
        }

        public DrawingController Controller { get; private set; }

        public void SetSize (double width, double height)
        {
            // Non-positive sizes are ignored and the previous size stays, so SetSize(0, 480)
            // changes nothing.
            if (width > 0 & height > 0)
            {
                drawingArea.Height = height;
                drawingArea.Width = width;

                ClipToBounds = true;

                if (drawingArea.Height > 0 && drawingArea.Width > 0)
                {
                    // Caps the rubber-band rectangle at the canvas size so a selection drag cannot
                    // grow it past the drawing area.
                    antsRect.MaxHeight = drawingArea.Height;
                    antsRect.MaxWidth = drawingArea.Width;
                }
            }
        }

        public static DependencyProperty DrawingToolProperty =
            DependencyProperty.Register ("DrawingTool",
                                          typeof (DrawingController.Tool),
                                          typeof (DrawControl),
                                          new PropertyMetadata (DrawingController.Tool.None,
                                                                HandleDrawingToolChanged));

        static void HandleDrawingToolChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
            DrawControl drawControl = d as DrawControl;
            if (drawControl != null) {
                // Casts NewValue back to the tool enum and passes it to the controller, whose
                // setter switches modes through setTool.
                drawControl.Controller.DrawingTool = (DrawingController.Tool)e.NewValue;
            }
        }
        
        public DrawingController.Tool DrawingTool {
            get { return (DrawingController.Tool) GetValue (DrawingToolProperty); }
            set { SetValue (DrawingToolProperty, value); }
        }

        public static DependencyProperty DrawingColorProperty =
            DependencyProperty.Register ("DrawingColor",
                                          typeof (Color),
                                          typeof (DrawControl),
                                          new PropertyMetadata (Colors.Yellow,
                                                                HandleDrawingColorChanged));

        static void HandleDrawingColorChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
            DrawControl drawControl = d as DrawControl;
            if (drawControl != null) {
                drawControl.Controller.DrawingColor = (Color)e.NewValue;
            }
        }

        public Color DrawingColor {
            get { return (Color) GetValue (DrawingColorProperty); }
            set { SetValue (DrawingColorProperty, value); }
        }

        public static DependencyProperty DrawingThicknessProperty =
            DependencyProperty.Register ("DrawingThickness",
                                          typeof (double),
                                          typeof (DrawControl),
                                          new PropertyMetadata (2.5,
                                                                HandleDrawingThicknessChanged));

        static void HandleDrawingThicknessChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
            DrawControl drawControl = d as DrawControl;
            if (drawControl != null) {
                drawControl.Controller.DrawingThickness = (double)e.NewValue;
            }
        }

        public double DrawingThickness {
            get { return (double) GetValue (DrawingThicknessProperty); }
            set { SetValue (DrawingThicknessProperty, value); }
        }

        public System.Windows.Controls.InkCanvas InkCanvas {
            get { return drawingArea; }
        }

        public void BindSizeToElement (FrameworkElement videoImageControl) {
            if (videoImageControl != null) {
                // Binds this control's Width and Height to the element's rendered size, so the
                // overlay follows the element as it resizes; a null element leaves the size
                // unchanged.
                var w = new System.Windows.Data.Binding ("ActualWidth") { Source = videoImageControl };
                var h = new System.Windows.Data.Binding ("ActualHeight") { Source = videoImageControl };

                SetBinding (WidthProperty, w);
                SetBinding (HeightProperty, h);
            }
        }
    }
}
