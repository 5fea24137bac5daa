/*
 * Draws two groups of three draggable marker buttons, one group for viewport A and one for
 * viewport B, over a video slider, and turns their times into left margins on a canvas. The view
 * model is taken from DataContext. It pushes marker times through BookmarksDataChanged and the
 * timeline length through PositionSliderMaximumChanged; both handlers re-post themselves to the UI
 * thread before storing values and repositioning. A drag runs mouse-down (capture, report the
 * clicked time), then mouse-move (past the system drag threshold: convert to a time, move markers,
 * push neighbours aside), then mouse-up (send the marker times back as analysis and end the drag).
 * When the same swing is open in both viewports, moving a marker also moves its counterpart in the
 * other group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Math;
using TelnoRen.ViewModel.Interfaces;
using Point = System.Windows.Point;
using Path = System.IO.Path;

namespace TelnoRen.Present.GUI.UserControls
{
    /// <summary>
    /// Interaction logic for BookmarkControl.xaml
    /// </summary>
    public partial class BookmarkControl : UserControl
    {
        /// <summary>
        /// Setting this while a drag is in progress moves the pressed marker, in whichever group
        /// holds it, to the given time. Changes made when no drag is running are ignored by the
        /// callback.
        /// </summary>
        public static readonly DependencyProperty DraggedBookmarkPositionProperty =
            DependencyProperty.Register("DraggedBookmarkPosition", typeof(TimeSpan), typeof(BookmarkControl),
                                        new PropertyMetadata(TimeSpan.Zero, HandleDraggedBookmarkPositionChanged));

        /// <summary>
        /// Registered under the name "IsUnlocked" and backing the IsUnlocked property.
        /// HandleDragging moves markers only while it is true.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsUnlocked",
                                                                                               typeof (bool),
                                                                                               typeof (BookmarkControl),
                                                                                               new PropertyMetadata(false));

        /// <summary>
        /// Set during mouse-move handling and reset on mouse-up, so bindings can follow the drag
        /// state.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register("IsDragging",
                                                                                                   typeof (bool),
                                                                                                   typeof (
                                                                                                       BookmarkControl),
                                                                                                   new PropertyMetadata(
                                                                                                       false));

        /// <summary>
        /// The A markers in left-to-right order. Neighbour pushing and the width sums read this
        /// list order, so it has to match the on-screen order.
        /// </summary>
        private readonly LinkedList<Button> _bookmarksA;

        private readonly LinkedList<Button> _bookmarksB;

        /// <summary>
        /// Canvas whose coordinate space is used for mouse positions and for every marker margin.
        /// </summary>
        private readonly Panel _parent;
        /// <summary>
        /// Taken by the three mouse handlers, so the drag state fields change together.
        /// </summary>
        private readonly object SyncRoot = new object();
        /// <summary>
        /// Marker pressed on mouse-down; it is cleared on mouse-up and is null when no marker is
        /// pressed.
        /// </summary>
        private Button _activeBookmark;
        /// <summary>
        /// Mirrors the view model's IsOpenChanged. Mouse-move reads it only when no marker is
        /// pressed.
        /// </summary>
        private bool _canDrag;
        /// <summary>
        /// Total duration from the latest PlaceBookmarks call. It is the basis of PixelsToTime,
        /// TimeToPixels and the default marker fractions, and is kept apart from _totalDuration.
        /// </summary>
        private TimeSpan _duration;
        /// <summary>
        /// Becomes true once HandleDragging has run with the control unlocked and a marker pressed.
        /// Mouse-up uses it to decide whether analysis times are sent.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Guards the mirroring step in UpdateBookmarkPositions, so the counterpart call does not
        /// mirror back again.
        /// </summary>
        private bool _isUpdatingPosition;
        /// <summary>
        /// Mouse position at press time. Mouse-move compares against it to detect the drag
        /// threshold.
        /// </summary>
        private Point _startOfDragPos;

        /// <summary>
        /// Take length for viewport A as given to PlaceBookmarks, falling back to the total
        /// duration when that length is zero.
        /// </summary>
        private TimeSpan _takeDurationA;

        private TimeSpan _takeDurationB;

        /// <summary>
        /// Where each take starts on the timeline. PlaceBookmarks adds it to analysis times and
        /// UpdateAnalysis subtracts it, so the view model only sees take-relative times.
        /// </summary>
        private TimeSpan _timelinePosA;
        private TimeSpan _timelinePosB;
        /// <summary>
        /// Found once the slider template is loaded. HandleDragging does nothing while it is null,
        /// and its width enters the pixel conversions.
        /// </summary>
        private Thumb _videoSliderThumb;

        /// <summary>
        /// Slider maximum in milliseconds, taken from the playback view model. SetBookmarkPosition
        /// does nothing until it exceeds the slider minimum.
        /// </summary>
        private TimeSpan _totalDuration;
        private IBookmarksVM _vm;

        /// <summary>
        /// Last time assigned to each marker. UpdatePositions reapplies these after a resize or a
        /// change in the slider maximum.
        /// </summary>
        private TimeSpan _markerA1Position;
        private TimeSpan _markerA2Position;
        private TimeSpan _markerA3Position;
        private TimeSpan _markerB1Position;
        private TimeSpan _markerB2Position;
        private TimeSpan _markerB3Position;

        public BookmarkControl()
        {
            InitializeComponent();
            // Array order becomes list order: index 1 is takeaway, 2 is top of backswing and 3 is
            // impact, matching FindBookmarkType.
            _bookmarksA = new LinkedList<Button>(new[] {MarkerA1, MarkerA2, MarkerA3});
            _bookmarksB = new LinkedList<Button>(new[] {MarkerB1, MarkerB2, MarkerB3});
            _parent = BookmarkCanvas;

            // The slider thumb exists only after the template is applied, so it is looked up on
            // Loaded rather than here.
            VideoSlider.Loaded += VideoSliderLoaded;

            foreach (var button in _bookmarksA)
            {
                button.IsVisibleChanged += button_IsVisibleChanged;
                // All six markers share the same handlers; each handler finds the marker's group
                // and type from the sender.
                button.PreviewMouseLeftButtonDown += BookmarkMouseLeftButtonDown;
                button.PreviewMouseMove += BookmarkMouseMove;
                button.PreviewMouseLeftButtonUp += BookmarkMouseLeftButtonUp;
            }

            foreach (var button in _bookmarksB)
            {
                button.IsVisibleChanged += button_IsVisibleChanged;
                button.PreviewMouseLeftButtonDown += BookmarkMouseLeftButtonDown;
                button.PreviewMouseMove += BookmarkMouseMove;
                button.PreviewMouseLeftButtonUp += BookmarkMouseLeftButtonUp;
            }

            // Margins depend on ActualWidth, so any resize recomputes them.
            SizeChanged += HandleSizeChanged;
            // Swaps the view model subscriptions whenever the data context changes.
            DataContextChanged += HandleDataContextChanged;
        }

        /// <summary>
        /// Handles the view model event that may arrive off the UI thread, re-posting itself
        /// through BeginInvoke. The value is in milliseconds, so 5000 becomes 5 s. A zero or
        /// negative value is stored but causes no repositioning.
        /// </summary>
        private void HandlePositionSliderMaximumChanged(double totalDuration)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<double>(HandlePositionSliderMaximumChanged), totalDuration);
                return;
            }

            _totalDuration = TimeSpan.FromMilliseconds(totalDuration);

            if (_totalDuration > TimeSpan.Zero)
            {
                UpdatePositions();
            }
        }

        /// <summary>
        /// Static callback for DraggedBookmarkPosition. It converts the new time with TimeToPixels
        /// and feeds it into the same positioning path a mouse drag uses, once per group. The group
        /// that does not contain the pressed marker returns at once because Find yields null.
        /// </summary>
        private static void HandleDraggedBookmarkPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bookmarkControl = d as BookmarkControl;
            if (bookmarkControl != null)
            {
                var draggedBookmarkPosition = (TimeSpan) e.NewValue;
                if (!bookmarkControl._isDragging)
                    return;
                bookmarkControl.UpdateBookmarkPositions(bookmarkControl.TimeToPixels(draggedBookmarkPosition),
                                                        bookmarkControl._activeBookmark,
                                                        bookmarkControl._bookmarksA, 0);

                bookmarkControl.UpdateBookmarkPositions(bookmarkControl.TimeToPixels(draggedBookmarkPosition),
                                                        bookmarkControl._activeBookmark,
                                                        bookmarkControl._bookmarksB, 0);
            }
        }

        public TimeSpan DraggedBookmarkPosition
        {
            get { return (TimeSpan) GetValue(DraggedBookmarkPositionProperty); }
            set { SetValue(DraggedBookmarkPositionProperty, value); }
        }

        public bool IsUnlocked
        {
            get { return (bool) GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public bool IsDragging
        {
            get { return (bool) GetValue(IsDraggingProperty); }
            set { SetValue(IsDraggingProperty, value); }
        }


        /// <summary>
        /// Unbind runs first and clears _vm, which Bind requires. Reversing the order would make
        /// Bind throw.
        /// </summary>
        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        /// <summary>
        /// Throws if a view model is still bound. A data context that is not an IBookmarksVM leaves
        /// _vm null and subscribes to nothing.
        /// </summary>
        private void Bind(object newValue)
        {
            if (_vm != null)
                throw new ArgumentException("_vm is not null");

            _vm = newValue as IBookmarksVM;
            if (_vm != null)
            {
                _vm.BookmarksDataChanged += PlaceBookmarks;
                _vm.IsOpenChanged += HandleIsOpenChanged;
                _vm.Playback.PositionSliderMaximumChanged += HandlePositionSliderMaximumChanged;
            }
        }

        /// <summary>
        /// Throws ArgumentException when the outgoing data context is not the view model this
        /// control subscribed to. Otherwise it detaches the handlers and clears _vm.
        /// </summary>
        private void Unbind(object oldValue)
        {
            var vm = oldValue as IBookmarksVM;

            if (_vm != vm)
                throw new ArgumentException("vm argument is not same as already bound vm");

            if (vm != null)
            {
                vm.BookmarksDataChanged -= PlaceBookmarks;
                vm.IsOpenChanged -= HandleIsOpenChanged;
                vm.Playback.PositionSliderMaximumChanged -= HandlePositionSliderMaximumChanged;
            }

            _vm = null;
        }

        /// <summary>
        /// Only consulted by mouse-move when no marker is pressed.
        /// </summary>
        private void HandleIsOpenChanged(bool isOpen)
        {
            _canDrag = isOpen;
        }

        private void button_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public TimeSpan SyncTimeA { get; set; }
        public TimeSpan SyncTimeB { get; set; }

        private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePositions();
        }

        /// <summary>
        /// Receives marker data for one viewport and re-posts itself to the UI thread when needed.
        /// With analysis, each marker sits at the timeline offset plus its analysis time, e.g.
        /// offset 2 s and takeaway 1.5 s put A1 at 3.5 s. Without analysis, the markers sit at 30%,
        /// 60% and 70% of the total duration, e.g. 3 s, 6 s and 7 s of a 10 s timeline.
        /// </summary>
        private void PlaceBookmarks(ViewPort viewPort, TimeSpan takeDuration,
                                    TimeSpan totalDuration, TimeSpan timeLinePositionOffset, TimeSpan takeaway,
                                    TimeSpan topOfBackswing, TimeSpan impact, bool hasAnalysis)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<ViewPort, TimeSpan, TimeSpan, TimeSpan, TimeSpan,
                                           TimeSpan, TimeSpan, bool>(
                                               PlaceBookmarks),
                                       viewPort,
                                       takeDuration,
                                       totalDuration,
                                       timeLinePositionOffset,
                                       takeaway,
                                       topOfBackswing, impact, hasAnalysis
                    );
                return;
            }


            _duration = totalDuration;

            if (takeDuration == TimeSpan.Zero)
                //in freestyle view modes we don't have a TakeDuration (the TakeDuration is supposed to match the drawn duration of the video)
                takeDuration = totalDuration;

            var vp = viewPort;
            switch (vp)
            {
                case ViewPort.A:
                    _timelinePosA = timeLinePositionOffset;
                    _takeDurationA = takeDuration;

                    // Each marker setter stores the time and immediately repositions the button.
                    MarkerA1Position = hasAnalysis
                                           ? timeLinePositionOffset + takeaway
                                           : TimeSpan.FromMilliseconds(0.3*_duration.TotalMilliseconds);
                    MarkerA2Position = hasAnalysis
                                           ? timeLinePositionOffset + topOfBackswing
                                           : TimeSpan.FromMilliseconds(0.6*_duration.TotalMilliseconds);
                    MarkerA3Position = hasAnalysis
                                           ? timeLinePositionOffset + impact
                                           : TimeSpan.FromMilliseconds(0.7*_duration.TotalMilliseconds);

                    break;
                case ViewPort.B:

                    _timelinePosB = timeLinePositionOffset;
                    _takeDurationB = takeDuration;

                    MarkerB1Position = hasAnalysis
                                           ? timeLinePositionOffset + takeaway
                                           : TimeSpan.FromMilliseconds(0.3*_duration.TotalMilliseconds);
                    MarkerB2Position = hasAnalysis
                                           ? timeLinePositionOffset + topOfBackswing
                                           : TimeSpan.FromMilliseconds(0.6*_duration.TotalMilliseconds);
                    MarkerB3Position = hasAnalysis
                                           ? timeLinePositionOffset + impact
                                           : TimeSpan.FromMilliseconds(0.7*_duration.TotalMilliseconds);
                    break;
            }

            // Reapplies all six stored times, so the other viewport's markers follow the current
            // geometry too.
            UpdatePositions();
        }

        /// <summary>
        /// Setter stores the time and positions the button through SetBookmarkPosition; getter
        /// returns the stored time.
        /// </summary>
        private TimeSpan MarkerB3Position
        {
            set
            {
                _markerB3Position = value;
                SetBookmarkPosition(MarkerB3, value);
            }
            get { return _markerB3Position; }
        }

        private TimeSpan MarkerB2Position
        {
            set
            {
                _markerB2Position = value;
                SetBookmarkPosition(MarkerB2, value);
            }
            get { return _markerB2Position; }
        }

        private TimeSpan MarkerB1Position
        {
            set
            {
                _markerB1Position = value;
                SetBookmarkPosition(MarkerB1, value);
            }
            get { return _markerB1Position; }
        }

        private TimeSpan MarkerA3Position
        {
            set
            {
                _markerA3Position = value;
                SetBookmarkPosition(MarkerA3, value);
            }
            get { return _markerA3Position; }
        }

        private TimeSpan MarkerA2Position
        {
            set
            {
                _markerA2Position = value;
                SetBookmarkPosition(MarkerA2, value);
            }
            get { return _markerA2Position; }
        }

        private TimeSpan MarkerA1Position
        {
            set
            {
                _markerA1Position = value;
                SetBookmarkPosition(MarkerA1, value);
            }
            get { return _markerA1Position; }
        }

        /// <summary>
        /// Recomputes every margin from the stored times. It is called after size, duration and
        /// marker data changes.
        /// </summary>
        private void UpdatePositions()
        {
            SetBookmarkPosition(MarkerA1, MarkerA1Position);
            SetBookmarkPosition(MarkerA2, MarkerA2Position);
            SetBookmarkPosition(MarkerA3, MarkerA3Position);

            SetBookmarkPosition(MarkerB1, MarkerB1Position);
            SetBookmarkPosition(MarkerB2, MarkerB2Position);
            SetBookmarkPosition(MarkerB3, MarkerB3Position);
        }

        /// <summary>
        /// Maps a time to a left margin. Slider units per pixel (named pixelsPerMs) are (total -
        /// minimum) / slider width. The time divided by that ratio gives a raw pixel, which is then
        /// scaled by (parentWidth - markerWidth) / parentWidth after adding half the marker width.
        /// Example: total 10000 ms, minimum 0, slider 500 px gives 20 per px, so 3000 ms becomes
        /// 150 px. With a 500 px canvas and a 10 px marker, (155) * 490/500 = 151.9.
        /// </summary>
        private void SetBookmarkPosition(Button bookmark, TimeSpan time)
        {
            // No usable duration yet, so there is nothing to scale against.
            if (_totalDuration.TotalMilliseconds - VideoSlider.Minimum <= 0 )
            {
                return;
            }

            // Before layout the width is zero, which would make the ratio infinite.
            if (VideoSlider.ActualWidth <= 0)
                return;

            var timeMs = time.TotalMilliseconds;

            double pixelsPerMs = (_totalDuration.TotalMilliseconds - VideoSlider.Minimum)/VideoSlider.ActualWidth;

            var bookmarkPosition = timeMs/pixelsPerMs;

            var parentWidth = _parent.ActualWidth;
            var bookmarkWidth = bookmark.ActualWidth;
            var px = (bookmarkPosition + bookmarkWidth/2)/(parentWidth/(parentWidth - bookmarkWidth));

            // Zero or negative, infinite and NaN results leave the margin unchanged.
            if (px <= 0 || double.IsInfinity(px))
                return;

            if (double.IsNaN(px))
            {
                Log.Present.Debug("NAN!!!");
                return;
            }

            bookmark.Margin = new Thickness(px, 0, 0, 0);
        }

        /// <summary>
        /// ApplyTemplate makes sure the template parts exist before PART_Track is looked up for its
        /// thumb.
        /// </summary>
        private void VideoSliderLoaded(object sender, RoutedEventArgs e)
        {
            VideoSlider.ApplyTemplate();
            var track = VideoSlider.Template.FindName("PART_Track", VideoSlider) as Track;
            _videoSliderThumb = track.Thumb;
        }

        /// <summary>
        /// Maps a marker to its role by position within its group, the same for A and B. Any other
        /// button throws NotSupportedException.
        /// </summary>
        private BookmarkType FindBookmarkType(Button bookmark)
        {
            if (bookmark.Equals(MarkerA1) || bookmark.Equals(MarkerB1))
                return BookmarkType.Takeaway;

            if (bookmark.Equals(MarkerA2) || bookmark.Equals(MarkerB2))
                return BookmarkType.TopOfBackSwing;

            if (bookmark.Equals(MarkerA3) || bookmark.Equals(MarkerB3))
                return BookmarkType.Impact;

            throw new NotSupportedException("Unknown bookmark object " + bookmark.Name);
        }

        /// <summary>
        /// Ends a press that started on a marker. If a real drag happened, it sends analysis for
        /// the released marker's viewport. It then releases capture, tells the view model the drag
        /// ended, and resets the drag state.
        /// </summary>
        private void BookmarkMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            lock (SyncRoot)
            {
                if (_activeBookmark == null)
                    return;

                // A click without movement past the threshold sends no analysis.
                if (_isDragging)
                {
                    var button = sender as Button;
                    if (button != null)
                        UpdateAnalysis(GetOwnerViewport(button));
                }

                // CaptureMode.None releases the capture taken on mouse-down.
                Mouse.Capture(_activeBookmark, CaptureMode.None);
                IsDragging = false;

                if (_vm != null && _activeBookmark != null)
                {
                    var bookmarkType = FindBookmarkType(_activeBookmark);
                    _vm.FireBookmarkIsDraggingChanged(GetOwnerViewport(_activeBookmark), false, bookmarkType);
                }

                _isDragging = false;
                _activeBookmark = null;
            }
        }

        /// <summary>
        /// Resolves a marker's group by list membership. An unknown button is logged and treated as
        /// viewport A.
        /// </summary>
        private ViewPort GetOwnerViewport(Button bookmark)
        {
            if (_bookmarksA.Contains(bookmark))
                return ViewPort.A;

            if (_bookmarksB.Contains(bookmark))
                return ViewPort.B;

            Log.Present.Error("Could not find any matching bookmark. This indicates a concurrency bug and may happen when opening a new take. Returning ViewPort.A and hoping for the best.");

            return ViewPort.A;
        }

        /// <summary>
        /// Returns only when no marker is pressed and dragging is not allowed. Otherwise the drag
        /// begins once horizontal movement from the press point exceeds the system minimum drag
        /// distance, and after that every move is handled.
        /// </summary>
        private void BookmarkMouseMove(object sender, MouseEventArgs e)
        {
            lock (SyncRoot)
            {
                if (_activeBookmark == null && !_canDrag)
                    return;

                var relativePos = e.GetPosition(_parent);
                var diff = relativePos - _startOfDragPos;

                if (_isDragging || Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance)
                {
                    if (!_isDragging && _activeBookmark != null)
                    {
                        FindBookmarkType(_activeBookmark);
                    }

                    // IsDragging stays true while the drag goes on, so bindings observing it see
                    // the whole drag.
                    IsDragging = true;
                    HandleDragging(e);
                    // Re-syncs with the internal flag, so IsDragging drops back to false when
                    // HandleDragging declined because the control is locked or no marker is
                    // pressed.
                    IsDragging = _isDragging;
                }
            }
        }

        /// <summary>
        /// Only acts while IsUnlocked is true and a marker is pressed. On every move it marks the
        /// drag, notifies the view model, turns the mouse X into a slider time, moves the marker in
        /// whichever group holds it, and reports the time.
        /// </summary>
        private void HandleDragging(MouseEventArgs e)
        {
            if (IsUnlocked)
            {
                if (_activeBookmark == null)
                    return;

                _isDragging = true;
                if (_vm != null)
                    _vm.FireBookmarkIsDraggingChanged(GetOwnerViewport(_activeBookmark), _isDragging, FindBookmarkType(_activeBookmark));

                if (_videoSliderThumb == null)
                    return;

                if (_activeBookmark == null)
                    return;

                var pos = e.GetPosition(_parent);
                // Positions outside the canvas are ignored, so the marker keeps its last valid
                // place.
                if (pos.X <= 0 || pos.X >= _parent.ActualWidth)
                    return;

                double currentMousePositionRelativeToVideoSlider =
                    e.MouseDevice.GetPosition(_parent).X;

                var parentWidth = _parent.ActualWidth;
                var thumbWidth = _videoSliderThumb.ActualWidth;

                // Shifts the mouse X left by half the thumb width and stretches it by parentWidth
                // / (parentWidth - thumbWidth), so a thumb centred at either track end maps to 0
                // or parentWidth. With a 500 px canvas and a 20 px thumb, X 10 gives 0 and X 490
                // gives 500. The result is bounded with MathUtils.Clamp between 0 and parentWidth.
                double playbackPositionPixels = MathUtils.Clamp(0, parentWidth/(parentWidth - thumbWidth)*
                                                                   (currentMousePositionRelativeToVideoSlider -
                                                                    thumbWidth/2),
                                                                parentWidth);

                TimeSpan curTime = SliderPixelsToTime(playbackPositionPixels);

                // Called for both groups; only the group containing the pressed marker acts.
                UpdateBookmarkPositions(TimeToPixels(curTime),
                                        _activeBookmark,
                                        _bookmarksA,
                                        0);

                UpdateBookmarkPositions(TimeToPixels(curTime),
                                        _activeBookmark,
                                        _bookmarksB,
                                        0);

                if (_vm != null)
                    _vm.FireBookmarkPositionChanged(curTime);
            }
        }

        /// <summary>
        /// Same thumb-compensation formula as in HandleDragging. Mouse-down uses it to turn a
        /// marker's centre into a playback pixel.
        /// </summary>
        private double SliderThumbToPlaybackPositionPixels(double sliderCentrePixels)
        {
            var parentWidth = _parent.ActualWidth;
            var thumbWidth = _videoSliderThumb.ActualWidth;

            return MathUtils.Clamp(0, parentWidth/(parentWidth - thumbWidth)*
                                      (sliderCentrePixels - thumbWidth/2),
                                   parentWidth);
        }

        /// <summary>
        /// Slider units per pixel times pixels. With minimum 0, maximum 10000 and width 500, 250 px
        /// gives 5000 ms.
        /// </summary>
        private TimeSpan SliderPixelsToTime(double playbackPositionPixels)
        {
            var pixelsPerMs = (VideoSlider.Maximum - VideoSlider.Minimum)/VideoSlider.ActualWidth;
            var time = playbackPositionPixels*pixelsPerMs;
            return TimeSpan.FromMilliseconds(time);
        }

        /// <summary>
        /// Moves one marker to a mouse X. When the same swing is open in both viewports and
        /// mirroring is not yet running, it first moves the counterpart by the same displacement,
        /// remembering the current margin gap as offset. The marker is then bounded so it and its
        /// group's other markers fit on the canvas, with offset narrowing the bounds so the
        /// counterpart can also stay inside. Finally it places the marker and pushes overlapping
        /// neighbours aside.
        /// </summary>
        private void UpdateBookmarkPositions(double currentMousePositionX, Button bookmark,
                                             LinkedList<Button> bookmarks, double offset)
        {
            var bookmarkNode = bookmarks.Find(bookmark);

            if (bookmarkNode == null)
                return;

            if (!_isUpdatingPosition && _vm.IsSameSwingOpenInBothViewports)
            {
                _isUpdatingPosition = true;
                if (bookmark.Equals(MarkerA1))
                {
                    // Keeps the gap between the pair: A1 at 200, B1 at 150 and a mouse at 260 send
                    // B1 toward 210, with offset 50.
                    var otherMousePoint = currentMousePositionX - (MarkerA1.Margin.Left - MarkerB1.Margin.Left);
                    if (offset == 0)
                        offset = MarkerA1.Margin.Left - MarkerB1.Margin.Left;
                    UpdateBookmarkPositions(otherMousePoint, MarkerB1, _bookmarksB, offset);
                }
                else if (bookmark.Equals(MarkerA2))
                {
                    var otherMousePoint = currentMousePositionX - (MarkerA2.Margin.Left - MarkerB2.Margin.Left);
                    if (offset == 0)
                        offset = MarkerA2.Margin.Left - MarkerB2.Margin.Left;
                    UpdateBookmarkPositions(otherMousePoint, MarkerB2, _bookmarksB, offset);
                }
                else if (bookmark.Equals(MarkerA3))
                {
                    var otherMousePoint = currentMousePositionX - (MarkerA3.Margin.Left - MarkerB3.Margin.Left);
                    if (offset == 0)
                        offset = MarkerA3.Margin.Left - MarkerB3.Margin.Left;
                    UpdateBookmarkPositions(otherMousePoint, MarkerB3, _bookmarksB, offset);
                }
                else if (bookmark.Equals(MarkerB1))
                {
                    var otherMousePoint = currentMousePositionX - (MarkerB1.Margin.Left - MarkerA1.Margin.Left);
                    if (offset == 0)
                        offset = MarkerB1.Margin.Left - MarkerA1.Margin.Left;
                    UpdateBookmarkPositions(otherMousePoint, MarkerA1, _bookmarksA, offset);
                }
                else if (bookmark.Equals(MarkerB2))
                {
                    var otherMousePoint = currentMousePositionX - (MarkerB2.Margin.Left - MarkerA2.Margin.Left);
                    if (offset == 0)
                        offset = MarkerB2.Margin.Left - MarkerA2.Margin.Left;
                    UpdateBookmarkPositions(otherMousePoint, MarkerA2, _bookmarksA, offset);
                }
                else if (bookmark.Equals(MarkerB3))
                {
                    var otherMousePoint = currentMousePositionX - (MarkerB3.Margin.Left - MarkerA3.Margin.Left);
                    if (offset == 0)
                        offset = MarkerB3.Margin.Left - MarkerA3.Margin.Left;
                    UpdateBookmarkPositions(otherMousePoint, MarkerA3, _bookmarksA, offset);
                }
            }

            // The pressed marker's width supplies the centring and the bounds, for the counterpart
            // call as well.
            var width = _activeBookmark.ActualWidth;
            var widthOfPrev = GetTotalWidthOfPrecedingBookmarks(bookmarkNode);
            var widthOfLater = GetTotalWidthOfSucceedingBookmarks(bookmarkNode);

            double posX;

            // Flag still set means this is the counterpart call. A positive offset means the
            // pressed marker lies right of it, so the upper bound shrinks by offset; a negative
            // offset raises the lower bound instead.
            if (_isUpdatingPosition)
            {
                if (offset < 0)
                {
                    posX =
                        MathUtils.Clamp(
                            widthOfPrev - offset,
                            currentMousePositionX - _activeBookmark.ActualWidth/2,
                            _parent.ActualWidth - (widthOfLater + width));
                }
                else
                {
                    posX =
                        MathUtils.Clamp(
                            widthOfPrev,
                            currentMousePositionX - _activeBookmark.ActualWidth/2,
                            _parent.ActualWidth - (widthOfLater + width + offset));
                }
            }
            else
            {
                // Flag clear means either the pressed marker, after the nested call has cleared
                // the flag, or no mirroring, where offset 0 gives the plain range. Example: a 500
                // px canvas with three 10 px markers lets the middle one range from 10 to 480.
                if (offset < 0)
                {
                    posX =
                        MathUtils.Clamp(widthOfPrev, currentMousePositionX - _activeBookmark.ActualWidth/2,
                                        _parent.ActualWidth - (widthOfLater + width - offset));
                }
                else
                {
                    posX =
                        MathUtils.Clamp(widthOfPrev + offset, currentMousePositionX - _activeBookmark.ActualWidth/2,
                                        _parent.ActualWidth - (widthOfLater + width));
                }
            }

            var px = posX;

            // The bounded pixel becomes a time and then goes back through SetBookmarkPosition's
            // own scaling.
            SetBookmarkPosition(bookmark, PixelsToTime(px));

            RepositionNeighboringBookmarks(bookmarkNode);

            // Clearing here also ends mirroring for the outer call once the nested call returns.
            _isUpdatingPosition = false;
        }

        /// <summary>
        /// Pushes later markers right so none starts before the moved marker's right edge, and
        /// earlier markers left so none ends after its left edge.
        /// </summary>
        private static void RepositionNeighboringBookmarks(LinkedListNode<Button> bookmark)
        {
            var x = bookmark.Value.Margin.Left;
            var maxX = x + bookmark.Value.ActualWidth;

            var next = bookmark.Next;
            if (next != null)
            {
                RepositionSucceedingBookmarks(next, maxX);
            }

            var previous = bookmark.Previous;
            if (previous != null)
            {
                RepositionPrecedingBookmarks(previous, x);
            }
        }

        /// <summary>
        /// Example: the moved marker's left edge is 100 and the previous marker sits at 95 with
        /// width 10. Its right edge 105 exceeds 100, so it moves to 90 and the check continues
        /// leftwards with 90. The cascade stops at the first marker that already fits.
        /// </summary>
        private static void RepositionPrecedingBookmarks(LinkedListNode<Button> currentBookmark, double maximumRightEdge)
        {
            var currentBookmarkWidth = currentBookmark.Value.ActualWidth;
            var currentRightEdge = currentBookmark.Value.Margin.Left + currentBookmarkWidth;
            var restrict = currentRightEdge > maximumRightEdge;

            if (!restrict)
                return;

            var x1 = maximumRightEdge - currentBookmarkWidth;
            var margin = currentBookmark.Value.Margin;
            margin.Left = x1;
            currentBookmark.Value.Margin = margin;

            var previousBookmark = currentBookmark.Previous;
            if (previousBookmark != null)
            {
                RepositionPrecedingBookmarks(previousBookmark, x1);
            }
        }

        /// <summary>
        /// Mirror of the preceding case: a marker starting before the limit is moved to the limit,
        /// and the next marker's limit becomes this one's new right edge.
        /// </summary>
        private static void RepositionSucceedingBookmarks(LinkedListNode<Button> currentBookmark, double minimumLeftEdge)
        {
            var currentBookmarkWidth = currentBookmark.Value.ActualWidth;
            var currentLeftEdge = currentBookmark.Value.Margin.Left;
            var restrict = currentLeftEdge < minimumLeftEdge;

            if (!restrict)
                return;

            var x1 = minimumLeftEdge;

            var margin = currentBookmark.Value.Margin;
            margin.Left = x1;
            currentBookmark.Value.Margin = margin;

            var x2 = minimumLeftEdge + currentBookmarkWidth;

            var nextBookmark = currentBookmark.Next;
            if (nextBookmark != null)
            {
                RepositionSucceedingBookmarks(nextBookmark, x2);
            }
        }

        /// <summary>
        /// Sum of widths before the node; it is 0 for the first marker and is used as the lowest
        /// allowed left margin.
        /// </summary>
        private static double GetTotalWidthOfPrecedingBookmarks(LinkedListNode<Button> bookmark)
        {
            var width = 0d;
            var current = bookmark.Previous;
            while (current != null)
            {
                width += current.Value.ActualWidth;
                current = current.Previous;
            }
            return width;
        }

        /// <summary>
        /// Sum of widths after the node; it is 0 for the last marker and reserves room at the right
        /// edge.
        /// </summary>
        private static double GetTotalWidthOfSucceedingBookmarks(LinkedListNode<Button> bookmark)
        {
            var width = 0d;
            var current = bookmark.Next;
            while (current != null)
            {
                width += current.Value.ActualWidth;
                current = current.Next;
            }
            return width;
        }

        /// <summary>
        /// Starts a press on a marker, ignored while a drag is running. It records the start point,
        /// computes the time under the marker's centre, captures the mouse so later move and up
        /// events keep reaching this marker, and reports that time to the view model.
        /// FindBookmarkType throws for a button that is not a marker.
        /// </summary>
        private void BookmarkMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            lock (SyncRoot)
            {
                if (_isDragging)
                    return;

                _activeBookmark = sender as Button;
                if (_activeBookmark == null)
                    return;

                _startOfDragPos = e.GetPosition(_parent);

                // Marker centre in canvas pixels, then playback pixels via the thumb mapping, then
                // a slider time.
                var are = _activeBookmark.Margin.Left + _activeBookmark.ActualWidth / 2;
                var areTail = SliderThumbToPlaybackPositionPixels(are);
                var areTail1 = SliderPixelsToTime(areTail);

                Mouse.Capture(_activeBookmark);

                var type = FindBookmarkType(_activeBookmark);

                Log.Interaction.Info("BookmarkControl.BookmarkMouseLeftButtonDown(): " +
                    string.Format("Bookmark clicked: {0}", type));
                if (_vm != null)
                    _vm.FireBookmarkClicked(areTail1);
            }
        }

        /// <summary>
        /// Time at the marker's centre, not at its left edge.
        /// </summary>
        private TimeSpan BookmarkToTime(Button bookmark)
        {
            var bookmarkLocation = bookmark.Margin.Left + bookmark.ActualWidth/2;
            return PixelsToTime(bookmarkLocation);
        }

        /// <summary>
        /// Uses _duration per control width, rounded to whole milliseconds. With 10 s over 500 px,
        /// 125.3 px gives 2506 ms.
        /// </summary>
        private TimeSpan PixelsToTime(double bookmarkCentre)
        {
            return TimeSpan.FromMilliseconds(Convert.ToInt64(_duration.TotalMilliseconds/ActualWidth*bookmarkCentre));
        }

        /// <summary>
        /// Inverse of PixelsToTime, in seconds over the control width. 2.5 s of 10 s at 500 px
        /// gives 125 px.
        /// </summary>
        private double TimeToPixels(TimeSpan time)
        {
            return time.TotalSeconds/_duration.TotalSeconds*ActualWidth;
        }

        /// <summary>
        /// Reads the three marker centres of one viewport, subtracts that viewport's timeline
        /// offset, and sends the result to the view model. It reverses PlaceBookmarks' analysis
        /// branch, e.g. A1 at 3.5 s with offset 2 s reports a takeaway of 1.5 s.
        /// </summary>
        private void UpdateAnalysis(ViewPort ownerViewPort)
        {
            Log.Present.Debug("BookmarkControl.UpdateAnalysis().");

            var takeaway = new TimeSpan();
            var topOfBackswing = new TimeSpan();
            var impact = new TimeSpan();

            if (ownerViewPort == ViewPort.A)
            {
                takeaway = BookmarkToTime(MarkerA1) - _timelinePosA;
                topOfBackswing = BookmarkToTime(MarkerA2) - _timelinePosA;
                impact = BookmarkToTime(MarkerA3) - _timelinePosA;
            }
            else
            {
                takeaway = BookmarkToTime(MarkerB1) - _timelinePosB;
                topOfBackswing = BookmarkToTime(MarkerB2) - _timelinePosB;
                impact = BookmarkToTime(MarkerB3) - _timelinePosB;
            }

            _vm.UpdateAnalysis(ownerViewPort, takeaway, topOfBackswing, impact);
        }
    }
}
