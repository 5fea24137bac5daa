/*
 * Lets the user pick a sync time on a slider whose double range is in milliseconds, by dragging
 * the slider's thumb, by dragging SyncPointButton across SyncPointCanvas, or with the mouse wheel.
 * The public properties expose that range as TimeSpans. Thumb drags raise SyncSliderValueChanging
 * on each delta and SyncSliderValueChanged on completion. Button drags and wheel steps set the
 * slider directly and raise SyncSliderValueChanged. Button drag state lives in _isDragging and
 * _dragStartPoint, and the slider's Loaded handler must run before a button drag, because it
 * fetches the thumb whose width bounds the drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
// ReSharper disable RedundantUsingDirective
using System.Windows.Input;
using System.Windows.Media.Animation;
using TelnoRen.Present.GUI.CustomControls;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.Present.GUI.Views
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class SyncTrimControl : UserControl
    {
        #region Fields

        /// <summary>
        /// When true, StartDrag returns before moving the button or changing the value.
        /// </summary>
        private bool _locked;

        /// <summary>
        /// Set once a button drag passes the system drag threshold and cleared on release; while it
        /// is set, every move with the button pressed updates the value.
        /// </summary>
        private bool _isDragging;
        private Point _dragStartPoint;
        /// <summary>
        /// Thumb from the slider's template, fetched in VideoSlider_Loaded; StartDrag reads its
        /// width to keep the button inside the canvas.
        /// </summary>
        private Thumb _videoSliderThumb;

        #endregion

        #region Constructors

        public SyncTrimControl()
        {
            InitializeComponent();

            // MouseWheel
            PreviewMouseWheel += SyncTrimControl_PreviewMouseWheel;

            // SyncPointButton Playhead Drag
            SyncPointButton.PreviewMouseLeftButtonDown += PreviewMouseLeftButtonDown;
            SyncPointButton.PreviewMouseMove += PreviewMouseMove;
            SyncPointButton.PreviewMouseLeftButtonUp += PreviewMouseLeftButtonUp;

            // Slider Timer PlayHead
            SyncSlider.Loaded += VideoSlider_Loaded;

            SyncSlider.LostMouseCapture += Position_LostMouseCapture;
            // AddHandler catches the drag events that bubble up from the template's Thumb without
            // needing a reference to it.
            SyncSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(Position_DragCompleted));
            SyncSlider.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Position_DragDelta));

            SyncSlider.ValueChanged += SyncSlider_ValueChanged;
            // The mouse wheel handler steps by this same tick size.
            SyncSlider.TickFrequency = TimeExtensions.ms(20).TotalMilliseconds;
            SyncSlider.IsSnapToTickEnabled = true;
            SyncSlider.TickPlacement = TickPlacement.None;
        }

        #endregion

        #region Methods

        private void Position_DragDelta(object sender, DragDeltaEventArgs e1)
        {
            if (SyncSliderValueChanging != null)
            {
                // Raised on each thumb drag step, so subscribers can follow the value before the
                // drag ends.
                SyncSliderValueChanging(this.SyncSliderValue);
            }
        }

        private void Position_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (SyncSliderValueChanged != null)
            {
                SyncSliderValueChanged(this.SyncSliderValue);
            }
        }

        private void Position_LostMouseCapture(object sender, MouseEventArgs e1)
        {
        }

        public TimeSpan SyncSliderMin
        {
            get { return TimeSpan.FromMilliseconds(SyncSlider.Minimum); }
            set { SyncSlider.Minimum = value.TotalMilliseconds; }
        }

        public TimeSpan SyncSliderMax
        {
            get { return TimeSpan.FromMilliseconds(SyncSlider.Maximum); }
            set { SyncSlider.Maximum = value.TotalMilliseconds; }
        }

        public TimeSpan SyncSliderValue
        {
            get { return TimeSpan.FromMilliseconds(SyncSlider.Value); }
            set { SyncSlider.Value = value.TotalMilliseconds; }
        }

        public TimeSpan SyncSliderTickFrequency
        {
            get { return TimeSpan.FromMilliseconds(SyncSlider.TickFrequency); }
            set { SyncSlider.TickFrequency = value.TotalMilliseconds; }
        }

        #endregion

        #region EventHandlers

        public event Action<TimeSpan> SyncSliderValueChanged;
        public event Action<TimeSpan> SyncSliderValueChanging;

        private void SyncSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        private void SyncTrimControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A standard notch is 120, so with 3 scroll lines one notch gives 3. Integer division
            // means a small high-resolution delta such as 30 gives 0 and is ignored. Only the sign
            // is used below, so each counted event moves exactly one tick.
            var numberOfLinesToScroll = e.Delta * System.Windows.Forms.SystemInformation.MouseWheelScrollLines / 120;

            if (Math.Abs(numberOfLinesToScroll) > 0)
            {
                var direction = numberOfLinesToScroll / Math.Abs(numberOfLinesToScroll);
                SyncSliderValue = SyncSliderValue + TimeSpan.FromMilliseconds(direction * SyncSliderTickFrequency.TotalMilliseconds);
                if (SyncSliderValueChanged != null)
                {
                    SyncSliderValueChanged(this.SyncSliderValue);
                }
            }

        }

        private void VideoSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // ApplyTemplate makes sure the template parts exist before PART_Track is looked up.
            SyncSlider.ApplyTemplate();

            var track = (Track)SyncSlider.Template.FindName("PART_Track", SyncSlider);
            _videoSliderThumb = track.Thumb;
            Canvas.SetLeft(SyncPointButton, _videoSliderThumb.ActualWidth / 2);
        }
        #endregion

        private void OnSyncSliderOnThumbDragValueChange(double obj)
        {
            if (SyncSliderValueChanging != null) SyncSliderValueChanging(TimeSpan.FromMilliseconds(obj));
        }

        private void PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // CaptureMode.None releases the capture taken on mouse down.
            Mouse.Capture(SyncPointButton, CaptureMode.None);
            _isDragging = false;
        }

        private void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // capture the mouse
            if (!_isDragging)
            {
                // The press point is the origin from which PreviewMouseMove measures the drag
                // threshold.
                _dragStartPoint = e.GetPosition(SyncPointCanvas);
                Mouse.Capture(SyncPointButton);
            }
        }

        private void PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // are we dragging? 
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Distances are measured from the press point; once a drag has started, every move
                // counts.
                if (_isDragging ||
                    Math.Abs(e.GetPosition(SyncPointCanvas).X - _dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(e.GetPosition(SyncPointCanvas).Y - _dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    StartDrag(e);
                }
            }
        }
        private void StartDrag(MouseEventArgs e)
        {
            if (_locked) return;
            _isDragging = true;

            var mouseMovementPosition = e.GetPosition(SyncPointCanvas);

            // Ignores positions where a thumb-wide span centred on the pointer would touch either
            // canvas edge. For a 200 px canvas and a 20 px thumb, x must lie strictly between 10
            // and 190. _isDragging stays set, so later moves try again.
            if ((mouseMovementPosition.X - _videoSliderThumb.ActualWidth / 2 <= 0 ||
                 mouseMovementPosition.X + _videoSliderThumb.ActualWidth / 2 >= SyncPointCanvas.ActualWidth)) return;

            double mouseX = e.MouseDevice.GetPosition(SyncPointCanvas).X;
            // Centres the button under the pointer using the button's own width.
            double thumbBorderX = mouseX - (SyncPointButton.ActualWidth / 2);

            Canvas.SetLeft(SyncPointButton, thumbBorderX); 

            var parentCanvasActualWidth = SyncPointCanvas.ActualWidth;
            var videoSliderThumbActualWidth = _videoSliderThumb.ActualWidth;

            // Stretches the range of thumb-centre positions onto the full canvas width, then
            // clamps the result to 0..width. With a 200 px canvas, a 20 px thumb and x = 110, this
            // gives 200 / 180 × 100 ≈ 111.1 px.
            double pxPos = Math.Max(0, Math.Min(parentCanvasActualWidth,
                parentCanvasActualWidth / (parentCanvasActualWidth - videoSliderThumbActualWidth)
                * (mouseX - (videoSliderThumbActualWidth / 2))));

            // Maps onto Minimum..Maximum and treats the slider as wide as the canvas. For 111.1 px
            // of 200 with Minimum 0 and Maximum 1000, the value is ≈ 555.6 ms.
            var p2 = SyncSlider.Minimum + (pxPos / SyncSlider.ActualWidth) * (SyncSlider.Maximum - SyncSlider.Minimum);

            var NEWt = TimeSpan.FromMilliseconds(p2);

            SyncSlider.Value = NEWt.TotalMilliseconds;

            // tell the customers
            if (SyncSliderValueChanged != null)
            {
                SyncSliderValueChanged(NEWt);
            }
        }
    }
}
