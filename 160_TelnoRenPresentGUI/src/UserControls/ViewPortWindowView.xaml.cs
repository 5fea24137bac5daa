/*
 * Hosts content inside a ZoomAndPanControl and applies a fill or fit scale, with optional drag
 * panning. VideoZoomMode is re-applied whenever the content resizes, the data context changes,
 * layout is arranged or the mode itself changes. PanningEnabled controls visual states that show
 * or hide a pan helper while the pointer is over the control. The mouse handlers share a handling
 * mode and a down point: mouse down picks the mode and captures the pointer, mouse move pans by
 * the drag distance, and mouse up releases capture and resets the mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelnoRen.Present.MyControls.ZoomAndPan;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.UserControls
{
    public partial class ViewPortWindowView : UserControl
    {
        /// <summary>
        /// Button that started the current press, read within the mouse-down handler to decide
        /// whether a plain press pans.
        /// </summary>
        private MouseButton _mouseButtonDown;
        /// <summary>
        /// Current drag mode. It is set on mouse down, reset to None on mouse up, and read by the
        /// move handler.
        /// </summary>
        private MouseHandlingMode _mouseHandlingMode;
        /// <summary>
        /// Press position in content coordinates, the fixed reference that each pan step measures
        /// from.
        /// </summary>
        private Point _origContentMouseDownPoint;

        /// <summary>
        /// Defaults to ScaleToFill. Changing it re-scales immediately through
        /// HandleZoomModechanged.
        /// </summary>
        public static readonly DependencyProperty VideoZoomModeProperty = DependencyProperty.Register(
            "VideoZoomMode", 
            typeof(VideoZoomModeEnum), 
            typeof(ViewPortWindowView), 
            new PropertyMetadata(VideoZoomModeEnum.ScaleToFill, HandleZoomModechanged));
        
        /// <summary>
        /// Defaults to false, so dragging does not pan until a host enables it.
        /// </summary>
        public static readonly DependencyProperty PanningEnabledProperty = 
            DependencyProperty.Register(
                "PanningEnabled", 
                typeof(bool), 
                typeof(ViewPortWindowView),
                new PropertyMetadata((object)false, HandlePanningChanged));
        
        public ViewPortWindowView()
        {
            InitializeComponent();
            // Re-scales on content size changes so that fill or fit stays matched to the new
            // content size.
            ViewPortContent.SizeChanged += (s, a) => UpdateZoomMode();
            MouseEnter += MultiVideoWindowEntryControlMouseEnter;
            MouseLeave += MultiVideoWindowEntryControlMouseLeave;
            DataContextChanged += HandleDataContextChanged;
        }

        public VideoZoomModeEnum VideoZoomMode
        {
            get => (VideoZoomModeEnum) GetValue (VideoZoomModeProperty);
            set => SetValue (VideoZoomModeProperty, value);
        }

        public bool PanningEnabled
        {
            get => (bool) GetValue (PanningEnabledProperty);
            set => SetValue (PanningEnabledProperty, value);
        }

        private static void HandlePanningChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewPortWindowView = (ViewPortWindowView) d;
            // Disabling panning hides the helper at once. Enabling it shows nothing until the
            // pointer next enters the control.
            if (!((bool) e.NewValue))
            {
                VisualStateManager.GoToState (viewPortWindowView, "HidePanHelper", true);
            }
        }

        private static void HandleZoomModechanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewPortWindowView = (ViewPortWindowView) d;
            viewPortWindowView.UpdateZoomMode();
        }

        private void HandleDataContextChanged (object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateZoomMode();
        }

        protected override Size ArrangeOverride (Size arrangeBounds)
        {
            Size size = base.ArrangeOverride (arrangeBounds);
            // Re-applies the scale after base layout so it uses the newly arranged size.
            UpdateZoomMode();
            return (size);
        }

        private void MultiVideoWindowEntryControlMouseLeave (object sender, MouseEventArgs e)
        {
            if (PanningEnabled)
            {
                VisualStateManager.GoToState (this, "HidePanHelper", true);
            }
        }

        private void MultiVideoWindowEntryControlMouseEnter (object sender, MouseEventArgs e)
        {
            if (PanningEnabled)
            {
                VisualStateManager.GoToState (this, "ShowPanHelper", true);
            }
        }

        public void UpdateZoomMode()
        {
            // Any other mode value leaves the current scale untouched.
            switch (VideoZoomMode)
            {
                case VideoZoomModeEnum.ScaleToFill:
                    ZoomAndPanControl.ScaleToFill();
                    break;

                case VideoZoomModeEnum.ScaleToFit:
                    ZoomAndPanControl.ScaleToFit();
                    break;
            }
        }

        private void ZoomAndPanControlMouseDown (object sender, MouseButtonEventArgs e)
        {
            var zoomAndPanControl = (ZoomAndPanControl) sender;

            // Focuses the content both logically and for keyboard input, so key presses reach it
            // after a click.
            zoomAndPanControl.GetContent().Focus ();
            Keyboard.Focus(zoomAndPanControl.GetContent());

            _mouseButtonDown = e.ChangedButton;
            _origContentMouseDownPoint = e.GetPosition (zoomAndPanControl.GetContent());

            // Shift with the left or right button selects zooming even when panning is disabled. A
            // plain left press pans only if PanningEnabled is true.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 &&
               (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right))
            {
                _mouseHandlingMode = MouseHandlingMode.Zooming;
            }
            else if ((_mouseButtonDown == MouseButton.Left) && PanningEnabled)
            {
                _mouseHandlingMode = MouseHandlingMode.Panning;
            }
            // Capture keeps move and up events coming to this control while the pointer is outside
            // it, so the drag can end in the up handler.
            if (_mouseHandlingMode != MouseHandlingMode.None)
            {
                zoomAndPanControl.CaptureMouse ();
                e.Handled = true;
            }
        }

        private void ZoomAndPanControlMouseUp (object sender, MouseButtonEventArgs e)
        {
            var zoomAndPanControl = (ZoomAndPanControl) sender;

            // Releases only the capture that the down handler took, and consumes the event in that
            // case.
            if (_mouseHandlingMode != MouseHandlingMode.None)
            {
                zoomAndPanControl.ReleaseMouseCapture();
                _mouseHandlingMode = MouseHandlingMode.None;
                e.Handled = true;
            }
        }

        private void ZoomAndPanControlMouseMove (object sender, MouseEventArgs e)
        {
            var zoomAndPanControl = (ZoomAndPanControl) sender;

            // PanningEnabled is checked again so that turning it off mid-drag stops panning
            // immediately.
            if (_mouseHandlingMode == MouseHandlingMode.Panning 
                && PanningEnabled)
            {
                Point point = e.GetPosition (zoomAndPanControl.GetContent());
                // Example: a press at (100,50) with the pointer now at (110,45) gives a diff of
                // (10,-5). The X offset drops by 10 and the Y offset rises by 5, dragging the
                // content with the pointer. Because the position is measured in content
                // coordinates, which shift with the offset, the down point stays valid without
                // being updated.
                Vector diff = point - _origContentMouseDownPoint;

                zoomAndPanControl.ContentOffsetX = zoomAndPanControl.ContentOffsetX - diff.X;
                zoomAndPanControl.ContentOffsetY = zoomAndPanControl.ContentOffsetY - diff.Y;

                e.Handled = true;
            }
        }

        private void ZoomAndPanControlMouseWheel (object sender, MouseWheelEventArgs e)
        {
        }

        private void ZoomAndPanControlMouseDoubleClick (object sender, MouseButtonEventArgs e)
        {
        }
    }
}
