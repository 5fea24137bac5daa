/*
 * Hosts a ZoomAndPanControl around video content, applies the zoom mode chosen through a
 * dependency property and turns mouse input into drag modes. A mode change, or a size change of
 * the content, re-runs UpdateZoomMode, which scales to fill or to fit. Mouse down picks a mode and
 * captures the mouse, mouse move pans while in the panning mode, and mouse up releases the capture
 * and resets the mode, so the three handlers share the mode field and the press point and rely on
 * being called in that order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using TelnoRen.ViewModel.Analysis;
using System.Windows.Controls.Primitives;
using ZoomAndPan = TelnoRen.Present.MyControls.ZoomAndPan;

namespace TelnoRen.Present.GUI.UserControls
{
    /// <summary>
    /// Interaction logic for MultiVideoWindowEntryControl.xaml
    /// </summary>
    public partial class MultiVideoWindowEntryControl : UserControl
    {
        /// <summary>
        /// Set on mouse down and reset to None on mouse up; the move handler reads it between the
        /// two.
        /// </summary>
        private MultiVideoWindowControl.MouseHandlingMode _mouseHandlingMode;
        private MouseButton          _mouseButtonDown;

        /// <summary>
        /// Anchor in content coordinates; it stays fixed for the whole drag.
        /// </summary>
        private Point                _origContentMouseDownPoint;

        public ViewPortStatusVM.VideoZoomModeEnum VideoZoomMode
        {
            get { return (ViewPortStatusVM.VideoZoomModeEnum)GetValue(VideoZoomModeProperty); }
            set { SetValue(VideoZoomModeProperty, value); }
        }

        /// <summary>
        /// Defaults to Fill; any change runs HandleZoomModechanged, which reapplies the scaling.
        /// </summary>
        public static readonly DependencyProperty VideoZoomModeProperty = DependencyProperty.Register("VideoZoomMode", typeof(ViewPortStatusVM.VideoZoomModeEnum), typeof(MultiVideoWindowEntryControl),new PropertyMetadata(ViewPortStatusVM.VideoZoomModeEnum.Fill, HandleZoomModechanged));

        public bool PanningEnabled { get; set; }

        static void HandleZoomModechanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var theControl = (MultiVideoWindowEntryControl)d;
            theControl.UpdateZoomMode();
        }

        public MultiVideoWindowEntryControl()
        {
            InitializeComponent();

            // Fill and fit depend on the content size, so the scaling is recomputed whenever that
            // size changes.
            ViewPortContent.SizeChanged += (a, b) => UpdateZoomMode(); 
        }

        public void UpdateZoomMode()
        {
            // Enum values other than Fill and Widest leave the current scale untouched.
            switch (VideoZoomMode)
            {
                case ViewPortStatusVM.VideoZoomModeEnum.Fill:
                    ZoomAndPanControl.ScaleToFill();
                    break;
                case ViewPortStatusVM.VideoZoomModeEnum.Widest:
                    ZoomAndPanControl.ScaleToFit();
                    break;
            }
        }

        private void ZoomAndPanControlMouseDown(object sender, MouseButtonEventArgs e)
        {
            var theControl = ((ZoomAndPan.ZoomAndPanControl)sender);
            // Moves focus and keyboard focus to the content so later key input goes to it.
            theControl.GetContent().Focus();
            Keyboard.Focus(theControl.GetContent());

            _mouseButtonDown = e.ChangedButton;
            _origContentMouseDownPoint = e.GetPosition(theControl.GetContent());

            // Shift with left or right takes precedence, so Shift plus left drag never pans; the
            // move handler below acts only in the panning mode.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 &&
                (   (e.ChangedButton == MouseButton.Left) ||
                    (e.ChangedButton == MouseButton.Right) ))
            {
                _mouseHandlingMode = MultiVideoWindowControl.MouseHandlingMode.Zooming;
            }
            else if (_mouseButtonDown == MouseButton.Left && PanningEnabled == true)
            {
                _mouseHandlingMode = MultiVideoWindowControl.MouseHandlingMode.Panning;
            }

            // Capture makes the mouse up arrive here even if the button is released outside the
            // control, which is what resets the mode.
            if (_mouseHandlingMode != MultiVideoWindowControl.MouseHandlingMode.None)
            {
                // Capture the mouse so that we eventually receive the mouse up event.
                theControl.CaptureMouse();
                e.Handled = true;
            }

        }

        private void ZoomAndPanControlMouseUp(object sender, MouseButtonEventArgs e)
        {
            var theControl = ((ZoomAndPan.ZoomAndPanControl)sender);
            if (_mouseHandlingMode != MultiVideoWindowControl.MouseHandlingMode.None)
            {
                theControl.ReleaseMouseCapture();
                _mouseHandlingMode = MultiVideoWindowControl.MouseHandlingMode.None;
                e.Handled = true;
            }
        }

        private void ZoomAndPanControlMouseMove(object sender, MouseEventArgs e)
        {
            var theControl = ((ZoomAndPan.ZoomAndPanControl)sender);
            if (_mouseHandlingMode == MultiVideoWindowControl.MouseHandlingMode.Panning && PanningEnabled == true)
            {
                //
                // The user is left-dragging the mouse.
                // Pan the viewport by the appropriate amount.
                //
                Point curContentMousePoint = e.GetPosition(theControl.GetContent());
                // Example: a drift of (10, -4) from the anchor lowers ContentOffsetX by 10 and
                // raises ContentOffsetY by 4.
                Vector dragOffset = curContentMousePoint - _origContentMouseDownPoint;

                theControl.ContentOffsetX -= dragOffset.X;
                theControl.ContentOffsetY -= dragOffset.Y;
                e.Handled = true;
            }
        }

        private void ZoomAndPanControlMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Exposes the inner content element to callers outside this control.
        /// </summary>
        public FrameworkElement GetContent()
        {
            return ViewPortContent;
        }

        private void ZoomAndPanControlMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
