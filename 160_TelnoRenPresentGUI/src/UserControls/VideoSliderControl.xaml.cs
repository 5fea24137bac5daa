/*
 * A WPF user control that lays two sets of three draggable bookmark buttons, one set per viewport
 * A and B, over a video slider, positioned on a canvas purely by left margin. The constructor
 * subscribes to workspace and analysis events so that bookmark visibility and colour follow the
 * system state, view mode and take analysis, and PlaceBookmarks turns an analysis's key-point
 * times into pixel margins. Mouse handlers on the canvas buttons drive editing: button-down
 * records the start point and raises BookmarkClick, moves past the system drag threshold slide the
 * active bookmark (and push its neighbours, and its partner in the other set when both viewports
 * show the same take), and button-up converts bookmark centres back to times, stores them in the
 * analysis and saves. PlaceBookmarks must have run before a drag, because it sets the total
 * duration and timeline offsets that the pixel-to-time conversions divide by and subtract.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TelnoRen.Common;
using TelnoRen.DALRETIX;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Data;
using TelnoRen.Model.State;
using TelnoRen.Model.System;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Present.GUI.UserControls
{
    /// <summary>
    /// Interaction logic for VideoSliderControl.xaml
    /// </summary>
    public partial class VideoSliderControl
    {
        #region Dependency Properties
        /// <summary>
        /// Defines the DependecyProperty of PlaybackPosition. 
        /// </summary>
        public static readonly DependencyProperty PlaybackPositionProperty =
            DependencyProperty.Register(
            "PlaybackPosition",
            typeof(double),
            typeof(VideoSliderControl));

        /// <summary>
        /// Gets or sets the PlaybackPosition DependencyProperty.
        ///</summary>
        public double PlaybackPosition
        {
            // Registered without metadata, so the value starts at 0.0 and no change callback runs;
            // the constructor makes this control its own DataContext so XAML bindings reach it.
            get { return (double)GetValue(PlaybackPositionProperty); }
            set { SetValue(PlaybackPositionProperty, value); }
        }
        #endregion //  Dependency Properties

        #region Private Variables
        /// <summary>
        /// Ordered left to right (A1, A2, A3); that order defines the preceding and succeeding
        /// neighbours used for width sums and push-apart, and membership in this list is what makes
        /// a button belong to viewport A.
        /// </summary>
        private readonly LinkedList<Button> _bookmarksA;
        private readonly LinkedList<Button> _bookmarksB;
        /// <summary>
        /// The bookmark canvas: pointer positions are measured relative to it and its ActualWidth
        /// is the right-hand limit for dragged bookmarks.
        /// </summary>
        private readonly Panel _parent;
        /// <summary>
        /// Set by button-down and then read by move and button-up; button-up needs it non-null
        /// whenever BookmarkIsDraggingChanged has subscribers, because GetOwnerViewport throws for
        /// a button in neither list.
        /// </summary>
        private Button _activeBookmark;
        /// <summary>
        /// Pointer position at button-down, compared against the system minimum drag distances
        /// before a move counts as a drag.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// Total timeline length last passed to PlaceBookmarks; every pixel/time conversion divides
        /// by or scales with it, so it stays zero until the first placement.
        /// </summary>
        private TimeSpan _duration;
        /// <summary>
        /// The three pixel margins from the most recent PlaceBookmarks call; A and B share them, so
        /// each call overwrites the values used by the other viewport.
        /// </summary>
        private double _impactPosition;
        private bool _isDragging;
        /// <summary>
        /// Guards the mirrored drag: true only while UpdateBookmarkPositions is moving the partner
        /// bookmark, so the partner call does not mirror back again.
        /// </summary>
        private bool _isUpdatingPosition;
        /// <summary>
        /// When true, StartDrag does nothing, so bookmarks stay put although the start/end drag
        /// events still fire.
        /// </summary>
        private bool _locked;
        private double _takeAwayPosition;
        private double _topOfBackSwingPosition;
        /// <summary>
        /// The slider's thumb; stays null until VideoSliderLoaded runs, and its width enters every
        /// pointer-to-position conversion.
        /// </summary>
        private Thumb _videoSliderThumb;
        /// <summary>
        /// Per-viewport take lengths remembered so a resize can re-place the bookmarks without the
        /// caller supplying them again.
        /// </summary>
        private TimeSpan _takeDurationA;
        private TimeSpan _takeDurationB;

        /// <summary>
        /// Event happening when the bookmark is clicked. The argument contains what would be the value of the slider if
        /// it had been updated to the bookmark position.
        /// </summary>
        public event BookMarkClickDelegate BookmarkClick;

        /// <summary>
        /// Event happening when a given bookmark begins to be dragged.
        /// </summary>
        public event BookMarkStartDrag BookMarkStartDrag;

        /// <summary>
        /// Event happening when a given bookmark stops being dragged.
        /// </summary>
        public event BookMarkEndDrag BookmarkEndDrag;

        /// <summary>
        /// Event happening while bookmark is dragged. The value in the argument contains what would be the value of the slider if
        /// it had been updated to the bookmark position.
        /// </summary>
        public event BookMarkDragUpdate BookmarkDragUpdate;
        /// <summary>
        /// Event happening when bookmark dragging state has changed. The value in the argument contains true if bookmark is now being dragged
        /// and false if it's not.
        /// </summary>
        public event BookMarkIsDragging BookmarkIsDraggingChanged;
        #endregion //  Private Variables

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoSliderControl"/> class.
        /// </summary>
        public VideoSliderControl()
        {
            // Must come first: the Marker buttons, BookmarkCanvas and VideoSlider fields read
            // below are created by the XAML load.
            InitializeComponent();

            // The array order fixes the left-to-right neighbour order that the clamping and
            // push-apart code relies on.
            _bookmarksA = new LinkedList<Button>(new[] { MarkerA1, MarkerA2, MarkerA3 });
            _bookmarksB = new LinkedList<Button>(new[] { MarkerB1, MarkerB2, MarkerB3 });

            _parent = BookmarkCanvas;

            // The thumb lives inside the slider's template, so it can only be looked up once the
            // slider has loaded.
            VideoSlider.Loaded += VideoSliderLoaded;

            DataContext = this;
            VideoSlider.DataContext = this;

            // Bookmark margins are absolute pixels derived from ActualWidth, so a size change has
            // to re-run placement.
            SizeChanged += this.VideoSliderControl_SizeChanged;

            // These handlers keep bookmark visibility and colour in step with the workspace and
            // the analysis model.
            StateModel.Instance.Workspace.SystemStateChanged += this.WorkspaceSystemStateChanged;

            AnalysisModel.Instance.WorkAnalysis.TakeAnalysisChanged += this.WorkAnalysisTakeAnalysisChanged;
            StateModel.Instance.Workspace.TakeClosed += this.WorkspaceTakeClosed;

            StateModel.Instance.Workspace.GUIStateChanged += this.GUIStateChanged;

            // The control starts locked: bookmark drags are ignored until a caller sets Locked to
            // false.
            _locked = true;

            if (_parent != null)
            {

                // Only Button children present at construction get the mouse handlers; buttons
                // added to the canvas later receive none.
                foreach (var child in _parent.Children)
                {
                    if (child is Button)
                    {
                        (child as Button).PreviewMouseLeftButtonDown += Window1PreviewMouseLeftButtonDown;
                        (child as Button).PreviewMouseMove += Window1PreviewMouseMove;
                        (child as Button).PreviewMouseLeftButtonUp += Window1PreviewMouseLeftButtonUp;
                    }
                }
            }
        }

        /// <summary>
        /// Re-places bookmarks from the stored take durations and timeline positions so they scale
        /// with the new width; in single view only viewport A is re-placed, in any other mode each
        /// viewport with an active take is.
        /// </summary>
        private void VideoSliderControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (StateModel.Instance.Workspace.CurrentViewMode == ViewMode.Single)
            {
                if (StateModel.Instance.Workspace.ActivePlaybackTakeA != null)
                {
                    PlaceBookmarks(ViewPort.A, _takeDurationA, _duration, _timelinePosA);
                }
            }
            else
            {
                if (StateModel.Instance.Workspace.ActivePlaybackTakeA != null)
                {
                    PlaceBookmarks(ViewPort.A, _takeDurationA, _duration, _timelinePosA);
                }
                if (StateModel.Instance.Workspace.ActivePlaybackTakeB != null)
                {
                    PlaceBookmarks(ViewPort.B, _takeDurationB, _duration, _timelinePosB);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the slider is locked for changes or not.
        /// If the slider is locked, changing the value is not handled and no events are emitted.
        /// </summary>
        /// <value><c>true</c> if the slider is locked; otherwise <c>false</c>. Default <c>true</c>.</value>
        public bool Locked
        {
            get { return _locked; }
            set { _locked = value; }
        }

        /// <summary>
        /// Gets or sets the sync time a.
        /// </summary>
        /// <value>The sync time a.</value>
        public TimeSpan SyncTimeA { get; set; }

        /// <summary>
        /// Gets or sets the sync time b.
        /// </summary>
        /// <value>The sync time b.</value>
        public TimeSpan SyncTimeB { get; set; }

        /// <summary>
        /// Handles taking close event in the workspace
        /// </summary>
        /// <param name="viewPort">Viewport that closed</param>
        /// <param name="take">Take that was closed</param>
        private void WorkspaceTakeClosed(ViewPort viewPort, TelnoRen.Model.Interfaces.ITake take)
        {
            // Only hides the closed viewport's markers; their stored margins and times stay as
            // they were.
            HideBookmarks(viewPort);
        }

        /// <summary>
        /// Handles takes analysis change in model
        /// </summary>
        /// <param name="viewPort">View port of the take analysis</param>
        /// <param name="analysis">Changed analysis</param>
        private void WorkAnalysisTakeAnalysisChanged(ViewPort viewPort, SwingAnalysis analysis)
        {
            // Recolours only; bookmark positions are left as they are.
            ColorBookmarks(viewPort, analysis);
        }

        /// <summary>
        /// Handles event of GUI state changes in the model
        /// </summary>
        /// <param name="mode">New view mode</param>
        private void GUIStateChanged(ViewMode mode)
        {
            // Single view always hides set B; dual view shows B only when a take B is active, at
            // whatever margins were last placed for it.
            if (mode == ViewMode.Single)
            {
                HideBookmarks(ViewPort.B);
            }
            if (mode == ViewMode.Dual && StateModel.Instance.Workspace.ActivePlaybackTakeB != null)
            {
                ShowBookmarks(ViewPort.B);
            }
        }

        /// <summary>
        /// Handles system state changes in the workspace.
        /// </summary>
        private void WorkspaceSystemStateChanged(SystemStateEnum currentState, SystemStateEnum previousState)
        {
            // Any state other than Playback hides set A; A is shown again only on the step from
            // Sync to Playback with a take A active, Sync also hides set B, and TakeSelection
            // hides both sets.
            if (currentState != SystemStateEnum.Playback)
            {
                HideBookmarks(ViewPort.A);
            }
            if (currentState == SystemStateEnum.Playback && previousState == SystemStateEnum.Sync && StateModel.Instance.Workspace.ActivePlaybackTakeA != null)
            {
                ShowBookmarks(ViewPort.A);
            }
            if (currentState == SystemStateEnum.Sync)
            {
                HideBookmarks(ViewPort.B);
            }
            if(currentState == SystemStateEnum.TakeSelection)
            {
                HideBookmarks(ViewPort.A);
                HideBookmarks(ViewPort.B);
            }
        }


        /// <summary>
        /// Places the bookmarks on Slider to positions based on current analysis of take.
        /// </summary>
        /// <param name="viewPort">Viewport the bookmarks belongs to</param>
        /// <param name="takeDuration">Length of the take.</param>
        /// <param name="totalDuration">The total duration.</param>
        /// <param name="timeLinePosition">Start time of take in theTake</param>
        public void PlaceBookmarks(ViewPort viewPort, TimeSpan takeDuration, TimeSpan totalDuration, TimeSpan timeLinePosition)
        {
            // The per-viewport offset and take length are stored for later resizes and for
            // UpdateAnalysis, which subtracts the same offset; a viewport other than A or B stores
            // nothing but is still placed.
            if (viewPort == ViewPort.A)
            {
                _timelinePosA = timeLinePosition;
                _takeDurationA = takeDuration;
            }
            else if (viewPort == ViewPort.B)
            {
                _timelinePosB = timeLinePosition;
                _takeDurationB = takeDuration;
            }
            _duration = totalDuration;

            // A zero take length falls back to the total duration; the substitute only feeds the
            // comparison below.
            if(takeDuration == TimeSpan.Zero)
            {
                takeDuration = totalDuration;
            }
            // With no analysis for the viewport, the else branch hides its markers instead of
            // placing them.
            SwingAnalysis analysis = SystemModel.Instance.Analysis.WorkAnalysis[viewPort];

            if (analysis != null)
            {
                // When StartOfRelax lies past the take, the analysis's key points are replaced by
                // fractions of the total duration; for 10,000 ms that gives 3,000, 6,000, 7,500
                // and 9,000 ms.
                if (analysis.KeyPoints.StartOfRelax > takeDuration)
                {
                    Log.Debug("Duration was too small to place bookmarks directly. Using magic values!");
                    KeyPoints keyPoints = new KeyPoints()
                    {
                        StartOfTakeAway = TimeSpan.FromMilliseconds(0.30 * _duration.TotalMilliseconds),
                        TBS = TimeSpan.FromMilliseconds(0.60 * _duration.TotalMilliseconds),
                        Impact = TimeSpan.FromMilliseconds(0.75 * _duration.TotalMilliseconds),
                        StartOfRelax = TimeSpan.FromMilliseconds(0.90 * _duration.TotalMilliseconds)
                    };
                    analysis.KeyPoints = keyPoints;
                }

                // Current playback position is taken into account
                TimeSpan timeline = timeLinePosition;
                // The first bookmark comes from the analysis's TakeAwayPhase.Start, while the
                // other two come from KeyPoints; all three are shifted by the take's start on the
                // timeline.
                TimeSpan returnStart = timeline + analysis.TakeAwayPhase.Start;
                TimeSpan returnTBS = timeLinePosition + analysis.KeyPoints.TBS;
                TimeSpan returnImpact = timeLinePosition + analysis.KeyPoints.Impact;

                // Example: ActualWidth 500 px, total 10,000 ms and returnTBS 6,000 ms give scale
                // 0.05 and 300 px, minus half of MarkerA1's width; with a 10 px marker the margin
                // is 295.
                _takeAwayPosition = CalculateBookmarkPositionFromMilliseconds(returnStart, _duration);
                _topOfBackSwingPosition = CalculateBookmarkPositionFromMilliseconds(returnTBS, _duration);
                _impactPosition = CalculateBookmarkPositionFromMilliseconds(returnImpact, _duration);

                Log.Debug("Placing bookmarks directly for " + viewPort + ": " + Convert.ToInt32(returnStart.TotalMilliseconds) + ", " + Convert.ToInt32(returnTBS.TotalMilliseconds) + ", " + Convert.ToInt32(returnImpact.TotalMilliseconds));

                // different colors to bookmarks
                ColorBookmarks(viewPort, analysis);

                // hide other points if in single view mode
                if (StateModel.Instance.Workspace.CurrentViewMode == ViewMode.Single)
                {
                    // In single view, placing either viewport hides set B, so B stays hidden even
                    // right after being placed.
                    HideBookmarks(ViewPort.B);
                }

                // calculate positions
                if (viewPort == ViewPort.A)
                {
                    // Only the left margin positions a marker on the canvas; the other three sides
                    // are zero.
                    MarkerA1.Margin = new Thickness(_takeAwayPosition, 0, 0, 0);
                    MarkerA2.Margin = new Thickness(_topOfBackSwingPosition, 0, 0, 0);
                    MarkerA3.Margin = new Thickness(_impactPosition, 0, 0, 0);
                }
                else if (viewPort == ViewPort.B)
                {
                    MarkerB1.Margin = new Thickness(_takeAwayPosition, 0, 0, 0);
                    MarkerB2.Margin = new Thickness(_topOfBackSwingPosition, 0, 0, 0);
                    MarkerB3.Margin = new Thickness(_impactPosition, 0, 0, 0);
                }

                // ShowBookmarks treats every viewport other than A as B.
                ShowBookmarks(viewPort);
            }
            else
            {
                HideBookmarks(viewPort);
            }
        }

        /// <summary>
        /// Colors the bookmarks.
        /// </summary>
        /// <param name="viewport">View port that bookmark color belongs to</param>
        /// <param name="analysis">Take analysis belonging to the viewport</param>
        private void ColorBookmarks(ViewPort viewport, SwingAnalysis analysis)
        {
            // Each marker first gets the base brush (analysed when the analysis exists and is not
            // default, otherwise default), then any key point reported as modified gets the
            // user-defined brush; a missing resource key makes FindResource throw.
            if (viewport == ViewPort.A)
            {
                var userDefinedBrush = (DrawingBrush)FindResource("UserDefinedBookmark");
                var defaultBrush = (analysis != null && !analysis.IsDefault) ? (DrawingBrush)FindResource("AnalyzedBookmark") : (DrawingBrush)FindResource("DefaultBookmark");

                ChangeBookmarkFill(MarkerA1, defaultBrush);
                ChangeBookmarkFill(MarkerA2, defaultBrush);
                ChangeBookmarkFill(MarkerA3, defaultBrush);

                if (analysis != null)
                {
                    // In the A branch, an exception from IsModified or a fill is logged and
                    // swallowed, so the markers not yet reached keep the base brush; the B branch
                    // has no such catch.
                    try
                    {
                        if (analysis.IsModified(SwingAnalysis.KeyPointTypes.StartOfTakeAway))
                        {
                            ChangeBookmarkFill(MarkerA1, userDefinedBrush);
                        }

                        if (analysis.IsModified(SwingAnalysis.KeyPointTypes.TopOfBackswing))
                        {
                            ChangeBookmarkFill(MarkerA2, userDefinedBrush);
                        }

                        if (analysis.IsModified(SwingAnalysis.KeyPointTypes.Impact))
                        {
                            ChangeBookmarkFill(MarkerA3, userDefinedBrush);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("Failed to modify color. " + ex);
                    }
                }
            }
            else
            {
                // This branch runs for every viewport other than A and uses the second set of
                // brush resources.
                var brushB1 = (DrawingBrush)FindResource("UserDefinedBookmark2");

                var defaultbrushB1 = (analysis != null && !analysis.IsDefault) ? (DrawingBrush)FindResource("AnalyzedBookmark2") : (DrawingBrush)FindResource("DefaultBookmark2");

                ChangeBookmarkFill(MarkerB1, defaultbrushB1);
                ChangeBookmarkFill(MarkerB2, defaultbrushB1);
                ChangeBookmarkFill(MarkerB3, defaultbrushB1);

                if (analysis != null)
                {
                    if (analysis.IsModified(SwingAnalysis.KeyPointTypes.StartOfTakeAway))
                    {
                        ChangeBookmarkFill(MarkerB1, brushB1);
                    }

                    if (analysis.IsModified(SwingAnalysis.KeyPointTypes.TopOfBackswing))
                    {
                        ChangeBookmarkFill(MarkerB2, brushB1);
                    }

                    if (analysis.IsModified(SwingAnalysis.KeyPointTypes.Impact))
                    {
                        ChangeBookmarkFill(MarkerB3, brushB1);
                    }
                }
            }
        }

        /// <summary>
        /// Method for changin fill color of the bookmark.
        /// </summary>
        /// <param name="bookmark">Bookmark in-question</param>
        /// <param name="color">Fill-color</param>
        private static void ChangeBookmarkFill(Button bookmark, DrawingBrush color)
        {
            // The button's template must already be applied and contain a Rectangle named Marker;
            // otherwise marker is null and the Fill assignment throws.
            var marker = bookmark.Template.FindName("Marker", bookmark) as Rectangle;
            marker.Fill = color;
        }

        /// <summary>
        /// Calculates position of bookmark on screen based on time on timeline.
        /// </summary>
        /// <param name="time">Time on timeline</param>
        /// <param name="duration">Total duration of the timeline</param>
        /// <returns>Pixel-position</returns>
        private double CalculateBookmarkPositionFromMilliseconds(TimeSpan time, TimeSpan duration)
        {
            // Pixels per millisecond times the time, minus half of MarkerA1's width so the
            // marker's centre lands on the time; with a zero duration the double division gives a
            // non-finite scale.
            var scale = ActualWidth / duration.TotalMilliseconds;
            return (scale * time.TotalMilliseconds) - MarkerA1.Width / 2;
        }

        /// <summary>
        /// Hides the bookmarks.
        /// </summary>
        /// <param name="viewPort"> viewport that bookmarks belong to</param>
        public void HideBookmarks(ViewPort viewPort)
        {
            // Hidden keeps the markers in layout; a viewport other than A or B changes nothing.
            if (viewPort == ViewPort.A)
            {

                MarkerA1.Visibility = Visibility.Hidden;
                MarkerA2.Visibility = Visibility.Hidden;
                MarkerA3.Visibility = Visibility.Hidden;
            }
            else if (viewPort == ViewPort.B)
            {
                MarkerB1.Visibility = Visibility.Hidden;
                MarkerB2.Visibility = Visibility.Hidden;
                MarkerB3.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows the bookmarks.
        /// </summary>
        /// <param name="viewPort">View port the requested bookmarks belong to</param>
        private void ShowBookmarks(ViewPort viewPort)
        {
            if (viewPort == ViewPort.A)
            {
                MarkerA1.Visibility = Visibility.Visible;
                MarkerA2.Visibility = Visibility.Visible;
                MarkerA3.Visibility = Visibility.Visible;
            }
            else
            {
                MarkerB1.Visibility = Visibility.Visible;
                MarkerB2.Visibility = Visibility.Visible;
                MarkerB3.Visibility = Visibility.Visible;
            }
        }

        private void VideoSliderLoaded(object sender, RoutedEventArgs e)
        {
            // Forcing the template makes PART_Track findable even if it has not been applied yet.
            VideoSlider.ApplyTemplate();
            var thumb = VideoSlider.Template.FindName("PART_Track", VideoSlider);
            // Once set, StartDrag can proceed and button-down can convert bookmark centres; both
            // need the thumb's width.
            _videoSliderThumb = ((Track)thumb).Thumb;
        }

        /// <summary>
        /// Maps a marker to its key point by its position in the set, the same for A and B; any
        /// other button throws.
        /// </summary>
        private BookmarkType FindBookmarkType(Button bookmark)
        {
            if (bookmark.Equals(MarkerA1) || bookmark.Equals(MarkerB1))
            {
                return BookmarkType.StartOfTakeAway;
            }
            if (bookmark.Equals(MarkerA2) || bookmark.Equals(MarkerB2))
            {
                return BookmarkType.TopOfBackSwing;
            }
            if (bookmark.Equals(MarkerA3) || bookmark.Equals(MarkerB3))
            {
                return BookmarkType.Impact;
            }
            throw new Exception("Undefined bookmark type");
        }

        /// <summary>
        /// Analysis is written back only for a real drag, but capture release, the dragging-changed
        /// event and the repository flush happen on every button-up, plain clicks included.
        /// </summary>
        private void Window1PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                Button clickedBookmark = sender as Button;
                if (clickedBookmark != null)
                {
                    UpdateAnalysis(GetOwnerViewport(clickedBookmark));
                }
            }

            // Releases the capture taken at button-down so the pointer goes back to normal hit
            // testing.
            Mouse.Capture(_activeBookmark, CaptureMode.None);
            _isDragging = false;
            if (BookmarkIsDraggingChanged != null)
            {
                BookmarkIsDraggingChanged(GetOwnerViewport(_activeBookmark), false, FindBookmarkType(_activeBookmark));
            }

            // save stuff
            DataModel.Instance.Persistence.Database.Repository.FlushScope();
        }

        /// <summary>
        /// Ownership is decided by membership in the two linked lists, searched linearly; a button
        /// in neither throws.
        /// </summary>
        private ViewPort GetOwnerViewport(Button bookmark)
        {
            if (_bookmarksA.Contains(bookmark))
            {
                return ViewPort.A;
            }
            if (_bookmarksB.Contains(bookmark))
            {
                return ViewPort.B;
            }
            throw new ArgumentException("Could not find any matching bookmark. Make sure the bookmark lists are up-to-date and that the argument is actually one of the bookmarks.");
        }

        private void Window1PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves without the left button held are ignored, so hovering never starts a drag.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point point = e.GetPosition(_parent);

                if (sender is Rectangle)
                {
                    _activeBookmark = sender as Button;
                }

                // if delta is enough, initiate drag
                if (_isDragging ||
                    Math.Abs(point.X - _dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(point.Y - _dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // The start and end events bracket each StartDrag call, so they fire on every
                    // qualifying move, not once per gesture, and fire even while locked.
                    if (BookMarkStartDrag != null)
                    {
                        BookMarkStartDrag();
                    }
                    StartDrag(e);
                    if (BookmarkEndDrag != null)
                    {
                        BookmarkEndDrag();
                    }
                }
            }
        }

        private void StartDrag(MouseEventArgs e)
        {
            // Locked drags end here without raising BookmarkIsDraggingChanged or moving anything.
            if (_locked == false)
            {
                _isDragging = true;

                if (BookmarkIsDraggingChanged != null)
                {
                    // Raised on every drag move, not only at the first one.
                    BookmarkIsDraggingChanged(GetOwnerViewport(_activeBookmark), true, FindBookmarkType(_activeBookmark));
                }

                if (_videoSliderThumb == null)
                {
                    return;
                }

                if (_activeBookmark == null)
                {
                    return;
                }

                // Moves within about half a thumb width of either canvas edge are ignored and the
                // bookmark stays where it was; with a 500 px canvas and 20 px thumb, X must lie
                // strictly between 10 and 490.
                if ((e.GetPosition(_parent).X - (_videoSliderThumb.ActualWidth/2)) > 0 &&
                    (e.GetPosition(_parent).X + _videoSliderThumb.Width/2) < _parent.ActualWidth)
                {

                    var pixels = e.MouseDevice.GetPosition(_parent).X;
                    var position = SliderCentreToPlaybackPosition(pixels, _videoSliderThumb.ActualWidth);

                    // Only the list containing the active bookmark acts; the other call finds no
                    // node and returns at once, so a drag works on either set.
                    UpdateBookmarkPositions(pixels, _activeBookmark, _bookmarksA, 0);
                    UpdateBookmarkPositions(pixels, _activeBookmark, _bookmarksB, 0);

                    if (BookmarkDragUpdate != null)
                    {
                        BookmarkDragUpdate(position, GetOwnerViewport(_activeBookmark));
                    }
                }
            }
        }

        /// <summary>
        /// Sets the bookmark's left margin from the pointer, kept inside the room left by its
        /// neighbours, then pushes overlapped neighbours; when both viewports play the same take it
        /// first moves the partner marker in the other set by the same amount through a recursive
        /// call.
        /// </summary>
        private void UpdateBookmarkPositions(double currentMousePositionX, Button bookmark,  LinkedList<Button> bookmarks, double offset)
        {
            var currentBookmark = bookmarks.Find(bookmark);

            if (currentBookmark == null) return;

            // Mirroring needs the same take active in both viewports and runs only from the outer
            // call, since the flag is raised before recursing.
            if(!_isUpdatingPosition && StateModel.Instance.Workspace.ActivePlaybackTakeA != null && StateModel.Instance.Workspace.ActivePlaybackTakeA.Equals(StateModel.Instance.Workspace.ActivePlaybackTakeB))
            {
                _isUpdatingPosition = true;
                if (bookmark.Equals(MarkerA1))
                {
                    // The partner's target keeps the current gap; with A1 at 100, B1 at 80 and the
                    // pointer at 150, B1 is aimed at 130 and offset becomes 20, which is passed
                    // down and also kept for this call's own bounds.
                    var positionX = currentMousePositionX - (MarkerA1.Margin.Left - MarkerB1.Margin.Left);
                    if (offset == 0)
                    {
                        offset = MarkerA1.Margin.Left - MarkerB1.Margin.Left;
                    }
                    UpdateBookmarkPositions(positionX, MarkerB1, _bookmarksB, offset);
                }
                else if (bookmark.Equals(MarkerA2))
                {
                    var positionX = currentMousePositionX - (MarkerA2.Margin.Left - MarkerB2.Margin.Left);
                    if (offset == 0)
                    {
                        offset = MarkerA2.Margin.Left - MarkerB2.Margin.Left;
                    }
                    UpdateBookmarkPositions(positionX, MarkerB2, _bookmarksB, offset);
                }
                else if (bookmark.Equals(MarkerA3))
                {
                    var positionX = currentMousePositionX - (MarkerA3.Margin.Left - MarkerB3.Margin.Left);
                    if (offset == 0)
                    {
                        offset = MarkerA3.Margin.Left - MarkerB3.Margin.Left;
                    }
                    UpdateBookmarkPositions(positionX, MarkerB3, _bookmarksB, offset);
                }
                else if (bookmark.Equals(MarkerB1))
                {
                    var positionX = currentMousePositionX - (MarkerB1.Margin.Left - MarkerA1.Margin.Left);
                    if (offset == 0)
                    {
                        offset = MarkerB1.Margin.Left - MarkerA1.Margin.Left;
                    }
                    UpdateBookmarkPositions(positionX, MarkerA1, _bookmarksA, offset);
                }
                else if (bookmark.Equals(MarkerB2))
                {
                    var positionX = currentMousePositionX - (MarkerB2.Margin.Left - MarkerA2.Margin.Left);
                    if (offset == 0)
                    {
                        offset = MarkerB2.Margin.Left - MarkerA2.Margin.Left;
                    }
                    UpdateBookmarkPositions(positionX, MarkerA2, _bookmarksA, offset);
                }
                else if (bookmark.Equals(MarkerB3))
                {
                    var positionX = currentMousePositionX - (MarkerB3.Margin.Left - MarkerA3.Margin.Left);
                    if (offset == 0)
                    {
                        offset = MarkerB3.Margin.Left - MarkerA3.Margin.Left;
                    }
                    UpdateBookmarkPositions(positionX, MarkerA3, _bookmarksA, offset);
                }
            } 

            // The active bookmark's width stands in for the moved bookmark's width, for the
            // partner as well.
            var width = _activeBookmark.ActualWidth;
            var totalWidthOfPrecedingBookmarks = GetTotalWidthOfPrecedingBookmarks(currentBookmark);
            var totalWidthOfSucceedingBookmarks = GetTotalWidthOfSucceedingBookmarks(currentBookmark);

            double newMarginLeft;

            // True only inside the partner call; that call resets the flag at its end, so the
            // outer call then takes the else branch, and the sign of offset picks which end of the
            // range it shrinks.
            if(_isUpdatingPosition)
            {
                if (offset < 0)
                {
                    // Passes MathUtils.Clamp the width of the preceding bookmarks, the pointer
                    // position centred on the bookmark, and the canvas width less the succeeding
                    // bookmarks and this one, with offset moving one of the two limits.
                    newMarginLeft = MathUtils.Clamp(
                        totalWidthOfPrecedingBookmarks - offset,
                        currentMousePositionX - _activeBookmark.ActualWidth/2,
                        _parent.ActualWidth - (totalWidthOfSucceedingBookmarks + width));
                }
                else
                {
                    newMarginLeft = MathUtils.Clamp(
                        totalWidthOfPrecedingBookmarks,
                        currentMousePositionX - _activeBookmark.ActualWidth/2,
                        _parent.ActualWidth - (totalWidthOfSucceedingBookmarks + width + offset));
                }
            }
            else
            {
                if (offset < 0)
                {
                    newMarginLeft = MathUtils.Clamp(
                        totalWidthOfPrecedingBookmarks,
                        currentMousePositionX - _activeBookmark.ActualWidth/2,
                        _parent.ActualWidth - (totalWidthOfSucceedingBookmarks + width - offset));
                }
                else
                {
                    newMarginLeft = MathUtils.Clamp(
                        totalWidthOfPrecedingBookmarks + offset,
                        currentMousePositionX - _activeBookmark.ActualWidth/2,
                        _parent.ActualWidth - (totalWidthOfSucceedingBookmarks + width));
                }
            }

            // The marker is moved before its neighbours are pushed, so the push-apart works from
            // the new edges.
            bookmark.Margin = new Thickness(newMarginLeft, 0, 0, 0);
            RepositionNeighboringBookmarks(currentBookmark);

            _isUpdatingPosition = false;
        }

        /// <summary>
        /// Shifts a thumb-centre pixel to the thumb's left edge, scales by width over travel, and
        /// limits the result to 0 through width minus thumb; with 500 px and a 20 px thumb, centre
        /// 250 gives 250 and centre 490 gives 480.
        /// </summary>
        private double SliderCentreToPlaybackPosition(double sliderCentrePixels, double sliderWidth)
        {
            const double startPosition = 0;
            var width = ActualWidth;
            var maxSliderValue = width - sliderWidth;
            var currentSliderValue = sliderCentrePixels - (sliderWidth / 2);
            return Math.Max(startPosition, Math.Min(maxSliderValue, width * currentSliderValue / maxSliderValue));
        }

        /// <summary>
        /// Maps a position back to a thumb centre: with 500 px and a 20 px thumb, 250 gives 250/500
        /// × 480 + 10 = 250, limited to 10 through 500.
        /// </summary>
        private double PlaybackPositionToSliderCentre(double position, double sliderWidth)
        {
            var width = ActualWidth;
            return Math.Max(sliderWidth / 2, Math.Min(width, position / width * (width - sliderWidth) + sliderWidth / 2));
        }

        /// <summary>
        /// Pushes right-hand neighbours past the moved marker's right edge and left-hand neighbours
        /// before its left edge, so markers in one set never overlap and keep their order.
        /// </summary>
        private static void RepositionNeighboringBookmarks(LinkedListNode<Button> bookmark)
        {
            double currentBookmarkPositionX = bookmark.Value.Margin.Left;
            double currentBookmarkRightEdge = currentBookmarkPositionX + bookmark.Value.ActualWidth;

            var nextBookmark = bookmark.Next;
            if (nextBookmark != null)
            {
                RepositionSucceedingBookmarks(nextBookmark, currentBookmarkRightEdge);
            }

            var previousBookmark = bookmark.Previous;
            if (previousBookmark != null)
            {
                RepositionPrecedingBookmarks(previousBookmark, currentBookmarkPositionX);
            }
        }

        private static void RepositionPrecedingBookmarks(LinkedListNode<Button> currentBookmark, double maximumRightEdge)
        {
            double currentWidth = currentBookmark.Value.ActualWidth;
            var currentRightEdge = currentBookmark.Value.Margin.Left + currentWidth;

            // A neighbour already clear of the limit ends the cascade; with A2 moved to 100, A1 at
            // 95 with 10 px width (right edge 105) moves to 90, and A1's own predecessor is then
            // checked against 90.
            if (currentRightEdge <= maximumRightEdge)
            {
                return;
            }

            var newPositionX = maximumRightEdge - currentWidth;
            var currentMargin = currentBookmark.Value.Margin;
            currentMargin.Left = newPositionX;
            currentBookmark.Value.Margin = currentMargin;
            maximumRightEdge = newPositionX;

            var previousBookmark = currentBookmark.Previous;
            if (previousBookmark != null)
            {
                RepositionPrecedingBookmarks(previousBookmark, maximumRightEdge);
            }
        }

        private static void RepositionSucceedingBookmarks(LinkedListNode<Button> currentBookmark, double minimumLeftEdge)
        {
            double currentWidth = currentBookmark.Value.ActualWidth;
            double currentPosition = currentBookmark.Value.Margin.Left;

            // With A2 at 100 and 10 px wide the limit is 110, so A3 at 105 moves to 110 and the
            // next marker is checked against 120.
            if (currentPosition >= minimumLeftEdge)
            {
                return;
            }

            var currentMargin = currentBookmark.Value.Margin;
            currentMargin.Left = minimumLeftEdge;
            currentBookmark.Value.Margin = currentMargin;
            minimumLeftEdge = minimumLeftEdge + currentWidth;

            var nextBookmark = currentBookmark.Next;
            if (nextBookmark != null)
            {
                RepositionSucceedingBookmarks(nextBookmark, minimumLeftEdge);
            }
        }

        /// <summary>
        /// Total width of the bookmarks before this one in its set; for A2 with three 10 px markers
        /// this is 10, and GetTotalWidthOfSucceedingBookmarks likewise gives 10.
        /// </summary>
        private static double GetTotalWidthOfPrecedingBookmarks(LinkedListNode<Button> bookmark)
        {
            var result = 0D;
            for (var it = bookmark.Previous; it != null; it = it.Previous)
            {
                result += it.Value.ActualWidth;
            }
            return result;
        }

        private static double GetTotalWidthOfSucceedingBookmarks(LinkedListNode<Button> bookmark)
        {
            var result = 0D;
            for (var it = bookmark.Next; it != null; it = it.Next)
            {
                result += it.Value.ActualWidth;
            }
            return result;
        }

        private void Window1PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press while a drag is in progress changes nothing, so the active bookmark cannot
            // switch mid-drag.
            if (!_isDragging)
            {
                _activeBookmark = sender as Button;

                if (_activeBookmark != null)
                {
                    _dragStartPoint = e.GetPosition(_parent);
                    // centreX holds the bookmark's full width and leftX its centre; a margin of 95
                    // with 10 px width gives 100.
                    double centreX = _activeBookmark.ActualWidth;
                    double leftX = _activeBookmark.Margin.Left + (centreX / 2);
                    // Needs the slider thumb, so a press before the slider has loaded leaves
                    // _videoSliderThumb null.
                    double bookmarkPositionInPercentages = SliderCentreToPlaybackPosition(leftX, _videoSliderThumb.ActualWidth);

                    if (BookmarkClick != null)
                    {
                        BookmarkClick(bookmarkPositionInPercentages);
                    }

                    // Capturing the mouse keeps move and button-up events coming to this bookmark
                    // even when the pointer leaves it.
                    Mouse.Capture(_activeBookmark);
                }
            }
        }

        private TimeSpan BookmarkToTime(Button bookmark)
        {
            // Uses the bookmark's centre, the counterpart of the half-width offset added when
            // placing.
            var centreX = bookmark.Margin.Left + (bookmark.ActualWidth / 2);
            return BookmarkToTime(centreX);
        }

        private TimeSpan BookmarkToTime(double bookmarkCentre)
        {
            // Milliseconds per pixel times the centre; 10,000 ms over 500 px at centre 300 gives
            // 6,000 ms, and Convert.ToInt64 rounds to the nearest whole millisecond, ties to even.
            var timePosition = (double)_duration.TotalMilliseconds / ActualWidth * bookmarkCentre;
            return TimeSpan.FromMilliseconds(Convert.ToInt64(timePosition));
        }

        private void UpdateAnalysis(ViewPort ownerViewPort)
        {
            // With no analysis for the viewport nothing is stored or saved, but the change event
            // below still fires.
            var analysis = SystemModel.Instance.Analysis.WorkAnalysis[ownerViewPort];

            if (analysis != null)
            {

                var keyPoints = new KeyPoints();
                // StartOfRelax has no bookmark, so it is carried over unchanged while the other
                // three come from marker positions.
                keyPoints.StartOfRelax = analysis.KeyPoints.StartOfRelax;
                if (ownerViewPort == ViewPort.A)
                {
                    // Times are relative to the take: with the take starting at 2,000 ms on the
                    // timeline and A2 at 6,000 ms, TBS becomes 4,000 ms, the reverse of the
                    // addition in PlaceBookmarks.
                    keyPoints.StartOfTakeAway = BookmarkToTime(MarkerA1) - _timelinePosA;
                    keyPoints.TBS = BookmarkToTime(MarkerA2) - _timelinePosA;
                    keyPoints.Impact = BookmarkToTime(MarkerA3) - _timelinePosA;
                }
                else
                {
                    keyPoints.StartOfTakeAway = BookmarkToTime(MarkerB1) - _timelinePosB;
                    keyPoints.TBS = BookmarkToTime(MarkerB2) - _timelinePosB;
                    keyPoints.Impact = BookmarkToTime(MarkerB3) - _timelinePosB;
                }


                analysis.KeyPoints = keyPoints;

                var take = ownerViewPort == ViewPort.A
                               ? StateModel.Instance.Workspace.ActivePlaybackTakeA
                               : StateModel.Instance.Workspace.ActivePlaybackTakeB;

                // Entries are copied by key into the active take's analysis, overwriting existing
                // ones, and only when that take and its phase dictionary exist.
                foreach (var phaseInfo in analysis.PhaseInfo)
                {
                    if (take != null && take.Analysis.PhaseInfo != null)
                        take.Analysis.PhaseInfo[phaseInfo.Key] = phaseInfo.Value;
                }

                if (take != null)
                {
                    take.SaveAndFlush();
                }
            }

            // Fired for every drag that ends on a bookmark, so listeners are notified even when no
            // analysis was present.
            AnalysisModel.Instance.WorkAnalysis.FireTakeAnalysisChanged(ownerViewPort);
        }

        /// <summary>
        /// Start of each viewport's take on the timeline: PlaceBookmarks sets and adds it,
        /// UpdateAnalysis subtracts it, and it stays zero until the first placement.
        /// </summary>
        private TimeSpan _timelinePosA;
        private TimeSpan _timelinePosB;
    }
}
