using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TelnoRen.Common;
using TelnoRen.Model.State;
using TelnoRen.Present.GUI.CustomControls;
using TelnoRen.Present.GUI.Drawing;
using TelnoRen.Present.GUI.Views;

namespace TelnoRen.Present.GUI.UserControls
{
    public delegate void AngleChanged( FrameworkElement targetVideo, int videoIndex);

    /// <summary>
    /// Interaction logic for MultiVideoWindowControl.xaml
    /// </summary>
    public partial class MultiVideoWindowControl :UserControl
    {
        #region events

        public event AngleChanged AngleChangedEvent;
        #endregion

        #region members

        // dictionaries for accessing elements from ui controls by numeric index and not by explicit naming
        private readonly Dictionary<int, Decorator> _drawingContainers;
        private readonly Dictionary<int, DrawControl> _drawingElement;
        private readonly Dictionary<int, ComboBox> _dropDownComboBoxes;
        private readonly Dictionary<int, Decorator> _videoContainers;

        /// <summary>
        /// Panning for the four possible video flavors (up to 1x4 or 2x2)
        /// </summary>
        private TranslateTransform _panning1;
        private TranslateTransform _panning2;
        private TranslateTransform _panning3;
        private TranslateTransform _panning4;

        // dictionaries for accessing elements from ui controls by numeric index and not by explicit naming
        private Dictionary<int, DrawControl> _drawingControls;
        private View _lastView; // used for updating the video rendering transformation after 
        
        private Point _oldPoint;
        private bool _panningEnabled;

        private Point _startMousePos;
        private Dictionary<string, FrameworkElement> _videoNameElementDict;
        private List<string> _videoSourceList; // index <=> Video Source

        private bool IsDragging;
        private Storyboard lastPlayedAnimation;

        #endregion

        /// <summary>
        /// Create new instance of the MultiVideoWindowControl control
        /// </summary>
        public MultiVideoWindowControl()
        {
            InitializeComponent();

            // assign all the elements to our dictionaries for easier access. (don't try this at home!)
            _dropDownComboBoxes = new Dictionary<int, ComboBox>
                                  {
                                      {0, DropDownComboBox1},
                                      {1, DropDownComboBox2},
                                      {2, DropDownComboBox3},
                                      {3, DropDownComboBox4}
                                  };
            _videoContainers = new Dictionary<int, Decorator>
                               {
                                   {0, VideoContainer1},
                                   {1, VideoContainer2},
                                   {2, VideoContainer3},
                                   {3, VideoContainer4}
                               };
            _drawingContainers = new Dictionary<int, Decorator>
                                 {
                                     {0, DrawingContainer1},
                                     {1, DrawingContainer2},
                                     {2, DrawingContainer3},
                                     {3, DrawingContainer4}
                                 };
            _drawingControls = new Dictionary<int, DrawControl>
                               {
                                   {0, DrawingControl1},
                                   {1, DrawingControl2},
                                   {2, DrawingControl3},
                                   {3, DrawingControl4}
                               };
            _drawingElement = new Dictionary<int, DrawControl>
                              {
                                  {0, DrawingControl1},
                                  {1, DrawingControl2},
                                  {2, DrawingControl3},
                                  {3, DrawingControl4}
                              };

            // create the individual video transformation for each possible video window
            _panning1 = new TranslateTransform();
            _panning2 = new TranslateTransform();
            _panning3 = new TranslateTransform();
            _panning4 = new TranslateTransform();

            // add dragging events in preview mode to allow for pan gestures
            VideoContainer1.PreviewMouseMove += (sender, e) => Panning_PreviewMouseMove(sender, e, VideoGrid1, VideoViewbox1, ref _panning1);
            VideoContainer2.PreviewMouseMove += (sender, e) => Panning_PreviewMouseMove(sender, e, VideoGrid2, VideoViewbox2, ref _panning2);
            VideoContainer3.PreviewMouseMove += (sender, e) => Panning_PreviewMouseMove(sender, e, VideoGrid3, VideoViewbox3, ref _panning3);
            VideoContainer4.PreviewMouseMove += (sender, e) => Panning_PreviewMouseMove(sender, e, VideoGrid4, VideoViewbox4, ref _panning4);
            VideoContainer1.PreviewMouseLeftButtonDown += Panning_PreviewMouseLeftButtonDown;
            VideoContainer2.PreviewMouseLeftButtonDown += Panning_PreviewMouseLeftButtonDown;
            VideoContainer3.PreviewMouseLeftButtonDown += Panning_PreviewMouseLeftButtonDown;
            VideoContainer4.PreviewMouseLeftButtonDown += Panning_PreviewMouseLeftButtonDown;
            VideoContainer1.PreviewMouseLeftButtonUp += Panning_PreviewMouseLeftButtonUp;
            VideoContainer2.PreviewMouseLeftButtonUp += Panning_PreviewMouseLeftButtonUp;
            VideoContainer3.PreviewMouseLeftButtonUp += Panning_PreviewMouseLeftButtonUp;
            VideoContainer4.PreviewMouseLeftButtonUp += Panning_PreviewMouseLeftButtonUp;

            // Transforms must be attached before any pan is applied, otherwise the pan values
            // would have no visible effect.
            UpdateRenderTransforms();

            // bind to workspace state changes to needs overview when we enter/leave Record mode
            StateModel.Instance.Workspace.SystemStateChanged += Workspace_SystemStateChanged;

            // add change events to selection dropdowns
            foreach (var box in _dropDownComboBoxes)
            {
                // The handler captures this per-iteration copy, so each dropdown reports its own
                // slot key.
                var box1 = box;
                box.Value.SelectionChanged +=
                    (sender, e) =>
                        {
                            // determine index of dropdown currently re-assigning
                            // every tuple has to flip. So if 0 becomes 1 and 1 becomes 0, 2,3 stay same. If 0 becomes 1 and 1 becomes 2, then 2 becomes 0 and 3 becomes 3
                            SwitchVideoWindow(box1.Key, e.RemovedItems.Count > 0 ? box.Value.Items.IndexOf(e.RemovedItems[0]) : -1, box1.Value.SelectedIndex );
                        };
            }

            // Any slot resize reapplies the current view, because the centring offsets are derived
            // from container widths.
            VideoContainer1.SizeChanged += (sender, e) => UpdatePanning(CurrentView);
            VideoContainer2.SizeChanged += (sender, e) => UpdatePanning(CurrentView);
            VideoContainer3.SizeChanged += (sender, e) => UpdatePanning(CurrentView);
            VideoContainer4.SizeChanged += (sender, e) => UpdatePanning(CurrentView);
        }

        /// <summary>
        /// Property identifies the currenty active view mode (
        /// </summary>
        public static readonly DependencyProperty CurrentViewProperty = DependencyProperty.Register("CurrentView",
                                                                                                    typeof (View),
                                                                                                    typeof (MultiVideoWindowControl),
                                                                                                    new PropertyMetadata(View.Single, OnCurrentViewChanged));

        private static void OnCurrentViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MultiVideoWindowControl) d;
            control.UpdatePanning((View) e.NewValue);
        }

        public View CurrentView
        {
             get
                {
                    return (View) GetValue(CurrentViewProperty);
                }
                set
                {
                    // Setting the same view raises no change callback, so its layout and pans are
                    // reapplied here.
                    if (CurrentView == value)
                        UpdatePanning(value);
                    else
                        SetValue(CurrentViewProperty, value);
                } 
        }

        public bool PanningEnabled
        {
            get { return _panningEnabled; }
            // While panning, the drawing layers stop hit testing so that mouse input falls through
            // to the video containers. With panning off, they take input again for drawing.
            set
            {
                // always disable hittests on drawingelement
                if (value)
                {
                    DrawingControl1.IsHitTestVisible = false;
                    DrawingControl2.IsHitTestVisible = false;
                    DrawingControl3.IsHitTestVisible = false;
                    DrawingControl4.IsHitTestVisible = false;
                }
                else
                {
                    DrawingControl1.IsHitTestVisible = true;
                    DrawingControl2.IsHitTestVisible = true;
                    DrawingControl3.IsHitTestVisible = true;
                    DrawingControl4.IsHitTestVisible = true;
                }
                _panningEnabled = value;
            }
        }

        /// <summary>
        /// Identifies the visibility for the syncslider control
        /// </summary>
        public static readonly DependencyProperty SyncSliderVisibleProperty = DependencyProperty.Register("SyncVisible",
                                                                                                   typeof (bool),
                                                                                                   typeof(SyncTrimControl));

        public bool SyncSliderVisible
        {
            get 
            { 
                return (bool) GetValue(SyncSliderVisibleProperty);
            }
            set
            {
                // The early return means the show and hide events, and their animations, run only
                // on an actual change.
                if (value == SyncSliderVisible)
                    return;

                SetValue(SyncSliderVisibleProperty, value);

                if (value)
                    RaiseEvent(new RoutedEventArgs { RoutedEvent = SyncShowEvent });
                else
                    RaiseEvent(new RoutedEventArgs { RoutedEvent = SyncHideEvent });
            }
        }

        public static readonly DependencyProperty FadeoutBookmarkProperty = DependencyProperty.Register("FadeoutBookmark",
                                                                           typeof(bool),
                                                                           typeof(MultiVideoWindowControl));

        public bool FadeoutBookmark
        {
            get { return (bool)GetValue(FadeoutBookmarkProperty); }
            set
            {
                // This raises fade events only on change, so the grid opacity animation is not
                // restarted by repeated sets.
                if (value == FadeoutBookmark)
                    return;

                SetValue(FadeoutBookmarkProperty, value);

                if (value)
                    RaiseEvent(new RoutedEventArgs {RoutedEvent = StartFadeOutEvent});
                else
                    RaiseEvent (new RoutedEventArgs {RoutedEvent = StartFadeInEvent});
            }
        }

        #region BookmarkLabel
      
        public static readonly DependencyProperty ShowBookmarkLabelProperty = DependencyProperty.Register("ShowBookmarkLabel",
                                                                  typeof(bool),
                                                                  typeof(MultiVideoWindowControl));
        /// <summary>
        /// defines whether the bookmark indentifier will be shown
        /// </summary>
        public bool ShowBookmarkLabel
        {
            get { return (bool)GetValue(ShowBookmarkLabelProperty); }
            set
            {
                // Label events fire only on change, which keeps the label fade from restarting.
                if (value == ShowBookmarkLabel)
                    return;

                SetValue(ShowBookmarkLabelProperty, value);

                if (value)
                    RaiseEvent(new RoutedEventArgs { RoutedEvent = ShowLabelEvent });
                else
                    RaiseEvent(new RoutedEventArgs { RoutedEvent = HideLabelEvent });
            }

        }

        public string ActiveBookmarkName
        {
            set { BookmarkIdentifier.Content = value; }
        }

        #endregion BookmarkLabel
    
        /// <summary>
        /// Callback for when the system state changes
        /// </summary>
        /// <param name="currentState">The current system state</param>
        /// <param name="previousState">The prior system state</param>
        private void Workspace_SystemStateChanged(SystemStateEnum currentState, SystemStateEnum previousState)
        {
            // The dropdown sources are dropped when entering Record or Closing, so no stale angle
            // list remains selectable.
            if (currentState == SystemStateEnum.Record)
                ClearDropdownComboBoxes();

            if (currentState == SystemStateEnum.Closing)
                ClearDropdownComboBoxes();
        }

        /// <summary>
        /// Clear the dropdown list views
        /// </summary>
        private void ClearDropdownComboBoxes()
        {
            foreach (var box in _dropDownComboBoxes)
                box.Value.ItemsSource = null;
        }

        /// <summary>
        /// All four drawing controls take the size of whichever video element fired. With several
        /// elements, the last one to change wins.
        /// </summary>
        private void UpdateDrawSize(object sender, SizeChangedEventArgs e)
        {
            ((DrawControl)_drawingContainers[0].Child).SetSize(((FrameworkElement) sender).ActualWidth,
                                                                 ((FrameworkElement) sender).ActualHeight);
            ((DrawControl)_drawingContainers[1].Child).SetSize(((FrameworkElement)sender).ActualWidth,
                                                     ((FrameworkElement)sender).ActualHeight);
            ((DrawControl)_drawingContainers[2].Child).SetSize(((FrameworkElement)sender).ActualWidth,
                                     ((FrameworkElement)sender).ActualHeight);
            ((DrawControl)_drawingContainers[3].Child).SetSize(((FrameworkElement)sender).ActualWidth,
                         ((FrameworkElement)sender).ActualHeight);
        }

        /// <summary>
        /// Callback when the controls active view changes
        /// </summary>
        /// <param name="value">The newly active view</param>
        private void UpdatePanning(View value)
        {
            // This is recorded before the layout switch so that later size changes can reapply the
            // same view.
            _lastView = value; // remember last view so we can update matrix transform on view size change

            switch (value)
            {
                case View.Single:
                    // The Single view shows one video filling the grid, so every pan is reset to
                    // the origin.
                    PlayAnimation(1);
                    _panning1.X = 0;
                    _panning1.Y = 0;
                    _panning2.X = 0;
                    _panning2.Y = 0;
                    _panning3.X = 0;
                    _panning3.Y = 0;
                    _panning4.X = 0;
                    _panning4.Y = 0;
                    break;
                case View.Dual:
                    PlayAnimation(2);
                    _panning1.Y = 0;
                    _panning2.Y = 0;
                    _panning3.X = 0;
                    _panning3.Y = 0;
                    _panning4.X = 0;
                    _panning4.Y = 0;
                    // Two videos sit side by side, so each half shows a cropped frame. Shifting by
                    // a quarter of the width shows the centre, for example width 800 gives X =
                    // -200. A zero width means layout has not run yet, so the pan is left alone.
                    if (VideoContainer1.ActualWidth > 0)
                        _panning1.X = - (VideoContainer1.ActualWidth / 4);
                    if (VideoContainer2.ActualWidth > 0)
                        _panning2.X = - (VideoContainer2.ActualWidth/4);
                    break;
                case View.Triple:
                    PlayAnimation(3);
                    _panning1.Y = 0;
                    // In the Triple view only the large slot is shifted to centre it, and only
                    // once a video is present. The other slots start at the origin.
                    if (VideoContainer1.Child != null)
                        _panning1.X = -(VideoContainer1.ActualWidth / 4);
                    _panning2.Y = 0;
                    _panning2.X = 0;
                    _panning3.X = 0;
                    _panning3.Y = 0;
                    _panning4.X = 0;
                    _panning4.Y = 0;
                    break;
                case View.Quadruple:
                    // In the 2x2 view each slot keeps the full frame, so there is no offset.
                    PlayAnimation(4);
                    _panning1.X = 0;
                    _panning1.Y = 0;
                    _panning2.X = 0;
                    _panning2.Y = 0;
                    _panning3.X = 0;
                    _panning3.Y = 0;
                    _panning4.X = 0;
                    _panning4.Y = 0;
                   
                    break;
            }

        }

        /// <summary>
        /// Center the video view
        /// </summary>
        /// <param name="viewport">Element in which video is shown</param>
        /// <param name="videoViewbox">Video Viewbox which has to be transformed</param>
        /// <param name="resultingPan">Transformation to manipulate</param>
        private static void CenterPanning(FrameworkElement viewport, FrameworkElement videoViewbox, ref TranslateTransform resultingPan)
        {
            var viewportSize = new Point(viewport.ActualWidth, viewport.ActualHeight);
            var videoSize = new Point (videoViewbox.ActualWidth, videoViewbox.ActualHeight);
            // no resize/layout applied? bail out
            if (videoSize.X == 0 || videoSize.Y == 0)
                return;

            // Only the overflow beyond the viewport is considered, so a video that fits is not
            // shifted. For example, video 900 and viewport 400 give an offset of 500 and X = -125.
            double offsetX = Math.Max(0, videoSize.X - viewportSize.X);
            resultingPan.X = - offsetX/4;
            resultingPan.Y = 0;
        }
        /// <summary>
        /// invoke the animation for the movement between the different views
        /// </summary>
        /// <param name="i"></param>
        public void PlayAnimation(int i)
        {
            // The storyboard keys View1 to View4 in the XAML match the view numbers passed here.
            // An unknown number finds nothing and does nothing.
            var story = FindResource("View" + i) as Storyboard;
            if (story != null)
            {
                // stop last player animaton frst
                ResetAnimation();
                RegisterName("View" + i, story);
                // The storyboard is started as controllable, so that ResetAnimation can stop it
                // later through Stop(this).
                BeginStoryboard(story, HandoffBehavior.Compose, true);
                lastPlayedAnimation = story;
            }
        }

        /// <summary>
        /// Stop last player animation
        /// </summary>
        public void ResetAnimation()
        {
            if (lastPlayedAnimation != null)
                lastPlayedAnimation.Stop(this);
        }

        /// <summary>
        /// The threshold is measured from the press position in _startMousePos. After it is
        /// exceeded, every further move pans, because the press point is not reset.
        /// </summary>
        private void Panning_PreviewMouseMove(object sender,
            MouseEventArgs e,
            FrameworkElement videoGrid,
            FrameworkElement videoViewBox,
            ref TranslateTransform panning)
        {
            if (PanningEnabled)
            {
                if (e.LeftButton != MouseButtonState.Pressed || IsDragging)
                    return;

                Point currentMousePos = e.GetPosition(this);
                // The system drag distances keep a plain click from nudging the video, so small
                // jitter below the threshold never pans.
                if (Math.Abs(currentMousePos.X - _startMousePos.X) >
                    SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(currentMousePos.Y - _startMousePos.Y) >
                    SystemParameters.MinimumVerticalDragDistance)
                    HandlePanning(e, videoGrid, sender as FrameworkElement, videoViewBox, ref _oldPoint, ref panning);
            }
        }

        private void Panning_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (PanningEnabled)
            {
                _startMousePos = e.GetPosition(this);
                _oldPoint = e.GetPosition(this);
                // The mouse is captured so that moves and the release keep arriving at this
                // container even when the cursor leaves it during a drag.
                var iie = sender as IInputElement;
                if (iie != null)
                    Mouse.Capture(iie);
                else
                    Log.Debug("Cast of video container failed.");
            }
        }

        private void Panning_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Capture is released only while panning is enabled, which matches the only case in
            // which it was taken on button down.
            if (PanningEnabled)
                Mouse.Capture(null);
        }

        /// <summary>
        /// Calculate Transformation Matrix so that no fields are visible which are outside of the actual video
        /// </summary>
        /// <param name="e"></param>
        /// <param name="viewport"></param>
        /// <param name="videoContainer"></param>
        /// <param name="videoViewBox"></param>
        /// <param name="prevMousePos"></param>
        /// <param name="resultingPan"></param>
        private void HandlePanning(MouseEventArgs e, FrameworkElement viewport, FrameworkElement videoContainer, FrameworkElement videoViewBox, ref Point prevMousePos, ref TranslateTransform resultingPan)
        {
            // Calculation:
            // 1. How much has the mouse cursor actually moved?
            // 2. how much does this correspond to moving inside the video
            // 3. how does this one cursor move creates a translate matrix movement
            // 4. how does this translate matrix movement alter the actual final result
            // 5. has the new position been valid and does not include areas outside of video, if not fallback to last pos

            // ok. lets go.

            // 1 get new cursor position
            Point newMousePos = e.GetPosition(this);
            
            // 2 get container size
            var viewPortSize = new Point(viewport.ActualWidth, viewport.ActualHeight);
            var videoContainerSize = new Point(videoContainer.ActualWidth, videoContainer.ActualHeight);


            // scalingV converts a cursor distance measured on this control into container units,
            // and inverseScalingY converts back. For example, a viewport 300 high over a container
            // 600 high gives scalingV 2 and inverseScalingY 0.5.
            double inverseScalingY =  (viewPortSize.Y / (videoContainerSize.Y) );
            double scalingV = ( (videoContainerSize.Y) / viewPortSize.Y);

            // how much has the transformation matrix moved?
            var changedPoint = new Point(newMousePos.X - prevMousePos.X, newMousePos.Y - prevMousePos.Y);
            
            // get the scaling factor of the viewport compared to the video container size => how much has the left top corner moved
            var convertedCursorPosition = new Point(scalingV * changedPoint.X, scalingV * changedPoint.Y);
                    
            // 3 update the matrix transformation based on the above movement
            var newPan = new TranslateTransform(resultingPan.X + convertedCursorPosition.X, resultingPan.Y + convertedCursorPosition.Y);
            // 4 calculate the bounding box on how this transformation will be displayed
            var transformedRect = new Rect(inverseScalingY * newPan.X, inverseScalingY * newPan.Y, videoViewBox.ActualWidth, videoViewBox.ActualHeight);

            // Both limits are zero or negative whenever the viewbox is larger than the viewport.
            // For example, viewport width 400, viewbox width 900 and scalingV 2 give maxOffsetX =
            // 2 * (400 - 900) = -1000.
            double maxOffsetX = scalingV * (viewPortSize.X - transformedRect.Width);
            double maxOffserY = scalingV * (viewPortSize.Y - transformedRect.Height);

            // 5 check if the bounds are ok, if not ignore changed position
            resultingPan.X = Math.Min(0, Math.Max(maxOffsetX, newPan.X));
            resultingPan.Y = Math.Min(0, Math.Max(maxOffserY, newPan.Y));

            // The reference point advances on every move, so each call applies only the delta
            // since the previous event rather than since the button went down.
            prevMousePos = newMousePos;
        }

        /// <summary>
        /// initializing the video and drawing stuff
        /// </summary>
        /// <param name="newVideonameElementDict"></param>
        public void SetVideoWindows(Dictionary<string, FrameworkElement> newVideonameElementDict)
        {
            // Passing the same dictionary again skips rewiring, but the drawing layers are still
            // reset below.
            if (!ReferenceEquals(_videoNameElementDict, newVideonameElementDict))
            {
                // remove old size changed handlers
                if (_videoNameElementDict != null)
                {
                    // Handlers are removed from the old elements so that videos no longer shown do
                    // not resize the drawing controls.
                    foreach (var kvp in _videoNameElementDict)
                        kvp.Value.SizeChanged -= UpdateDrawSize;
                }

                // register event handlers with new elements
                if (newVideonameElementDict != null)
                {
                    foreach (var kvp in newVideonameElementDict)
                    {
                        kvp.Value.SizeChanged += UpdateDrawSize;
                        // The drawing controls are sized once immediately, because SizeChanged
                        // fires only on later changes. Null event arguments are fine here because
                        // UpdateDrawSize reads only the sender.
                        UpdateDrawSize(kvp.Value, null);
                    }
                }
                _videoNameElementDict = newVideonameElementDict;

                // update elements
                if (newVideonameElementDict == null)
                    _videoSourceList = null;
                else
                    _videoSourceList = new List<string>(newVideonameElementDict.Keys);

                // update dropdowns
                foreach (var kvp in _dropDownComboBoxes)
                {
                    // Each dropdown gets its own copy of the list, so that one selection does not
                    // move the others through a shared collection view.
                    kvp.Value.ItemsSource = _videoSourceList == null ? null : new List<string>(_videoSourceList);
                }

                // assign the original video sources
                // note that sync video is in second element
                if (_videoSourceList != null && newVideonameElementDict != null)
                {
                    foreach (var kvp in _dropDownComboBoxes)
                    {
                        kvp.Value.SelectedIndex = -1;
                    }
                    // At most four videos are placed. Any extra sources stay reachable only
                    // through the dropdowns.
                    for (int i = 0; i < _videoSourceList.Count && i < _videoContainers.Count; i++)
                    {
                        // The video is detached from its previous decorator first, because an
                        // element already parented cannot be added elsewhere.
                        if (newVideonameElementDict[_videoSourceList[i]].Parent != null)
                            ((Decorator) (newVideonameElementDict[_videoSourceList[i]].Parent)).Child = null;
                        
                        // The container is filled before the index is selected, so the handler
                        // finds the video already in this slot.
                        _videoContainers[i].Child = newVideonameElementDict[_videoSourceList[i]];
                        _dropDownComboBoxes[i].SelectedIndex = i;
                    }
                }

                foreach (var kvp in _videoContainers)
                {
                    // Once any container grows beyond 720 x 576, the outer grid's maximum size is
                    // set to that container's size.
                    if (kvp.Value.ActualWidth > 720 || kvp.Value.ActualHeight > 576)
                    {
                        grid.MaxWidth = kvp.Value.ActualWidth;
                        grid.MaxHeight = kvp.Value.ActualHeight;
                    }
                }
            }
            // update drawing elements
            ResetDrawingElements();
        }

        /// <summary>
        /// Removes all content from video windows
        /// </summary>
        public void ClearVideoWindows()
        {
            // The dictionary is cleared before the containers, so any selection change raised
            // during clearing returns early in SwitchVideoWindow.
            _videoNameElementDict = null;
            _videoSourceList = null;
            VideoContainer1.Child = null;
            VideoContainer2.Child = null;
            VideoContainer3.Child = null;
            VideoContainer4.Child = null;
            ResetDrawingElements();
            // The dropdowns are cleared last, after the containers have already been emptied.
            ClearDropdownComboBoxes();
        }

        /// <summary>
        /// Restore drawing elements in video windows
        /// </summary>
        private void ResetDrawingElements()
        {
            for (int i = 0; i < _drawingContainers.Count; i++)
            {
                var container = _drawingContainers[i];
                // Each drawing control is detached from whichever decorator holds it, then
                // returned to its own slot, which undoes any moves made by SwitchVideoWindow.
                var drawing = (Decorator) _drawingElement[i].Parent;
                if (drawing != null)
                    drawing.Child = null;
                container.Child = _drawingElement[i];
            }
        }

        /// <summary>
        /// move element inside view to new position
        /// </summary>
        private void SwitchVideoWindow(int numDropDownComboBox, int fromIndex, int toIndex)
        {
            if (_videoSourceList != null)
            {
                if (toIndex >= _videoSourceList.Count || toIndex < 0)
                    return;
            }
            if (_videoNameElementDict == null)
                return;

            // This is the container that currently shows the requested video. If that video is not
            // in any container, the switch is abandoned.
            var newLocParent = (Decorator)_videoNameElementDict[_videoSourceList[toIndex]].Parent;
            
            if (newLocParent == null)
                return;

            var originContainerVideo = _videoContainers[numDropDownComboBox].Child;
            ComboBox newLocDropDown = null;
            var currentCombBox = _dropDownComboBoxes[numDropDownComboBox];

            // This finds the dropdown that belongs to the slot the requested video is leaving, so
            // that the two selections can be exchanged.
            foreach (var kvp in _videoContainers)
            {
                // find dropdown combo box which will be replaced
                if (kvp.Value == newLocParent)
                    newLocDropDown =  _dropDownComboBoxes[kvp.Key];
            }

            // update combo box indices
            if (toIndex != -1 && newLocDropDown != null && currentCombBox != null)
            {
                if (newLocDropDown == currentCombBox)
                {
                    currentCombBox.SelectedIndex = toIndex;
                }
                else
                {
                    // if destination index already has this element, just swap, otherwise move from old index
                    if (currentCombBox.SelectedIndex == toIndex)
                        newLocDropDown.SelectedIndex = fromIndex;
                    else
                        newLocDropDown.SelectedIndex = currentCombBox.SelectedIndex;

                    // assigne destination index to this dropdown
                    currentCombBox.SelectedIndex = toIndex;
                }
            }

            // A WPF element can have only one parent. This slot is therefore emptied before its
            // old video is handed to the other container, and only then does it receive the
            // requested one.
            _videoContainers[numDropDownComboBox].Child = null;
            if (newLocParent != null)
            {
                newLocParent.Child = originContainerVideo;
            }
            _videoContainers[numDropDownComboBox].Child = _videoNameElementDict[_videoSourceList[toIndex]];

            // Drawings follow the video only when both indices are real, so an initial selection
            // (from -1) never moves a drawing layer.
            if (fromIndex != -1 && toIndex != -1)
            {
                // move drawing element
                var drawingContainer = _drawingContainers[numDropDownComboBox];
                // The drawing control is detached from its current decorator before being
                // reparented, which avoids the single-parent exception.
                var newDrawLoc = (Decorator)_drawingElement[toIndex].Parent;
                if (newDrawLoc != null)
                    newDrawLoc.Child = null;
                drawingContainer.Child = _drawingElement[toIndex];
                UpdateRenderTransforms();
            }
            if (currentCombBox != null && currentCombBox.SelectedIndex != -1)
            {
                var currentSelectedVideo = _videoNameElementDict[_videoSourceList[currentCombBox.SelectedIndex]];
                // Listeners are notified only when slot 0 changes angle. The element passed is the
                // video that this slot now shows.
                if (numDropDownComboBox == 0 && AngleChangedEvent != null)
                {
                    AngleChangedEvent( currentSelectedVideo, toIndex);
                }
            }
        }

        /// <summary>
        /// Update video rendering transformations after container has changed after relocation
        /// </summary>
        private void UpdateRenderTransforms()
        {
            // The video and the drawing layer of each slot share one transform instance, so
            // drawings stay aligned with the video while it pans.
            if (_videoContainers[0] != null)
            {
                _videoContainers[0].RenderTransform = _panning1;
                _drawingContainers[0].RenderTransform = _panning1;
            }
            if (_videoContainers[1] != null)
            {
                _videoContainers[1].RenderTransform = _panning2;
                _drawingContainers[1].RenderTransform = _panning2;
            }
            if (_videoContainers[2] != null)
            {
                _videoContainers[2].RenderTransform = _panning3;
                _drawingContainers[2].RenderTransform = _panning3;
            }
            if (_videoContainers[3] != null)
            {
                _videoContainers[3].RenderTransform = _panning4;
                _drawingContainers[3].RenderTransform = _panning4;
            }
        }

        /// <summary>
        /// get control for first video window, used for updating stance overview image
        /// </summary>
        /// <returns></returns>
        public FrameworkElement GetDrawingControl()
        {
            // This returns the drawing layer now in slot 0, which after a switch may be another
            // slot's drawing control.
            return _drawingContainers[0].Child as FrameworkElement;
        }

        /// <summary>
        /// Gets the video control in the first video window
        /// </summary>
        /// <returns></returns>
        public FrameworkElement GetVideoControl()
        {
            // This returns whichever video currently occupies slot 0, which changes when the angle
            // is switched.
            return _videoContainers[0].Child as FrameworkElement;
        }

        #region animation stuff
        public static readonly RoutedEvent StartFadeInEvent = EventManager.RegisterRoutedEvent("StartFadeIn", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiVideoWindowControl));
        public event RoutedEventHandler StartFadeIn
        {
            add { AddHandler(StartFadeInEvent, value); }
            remove { RemoveHandler(StartFadeInEvent, value); }
        }

        public static readonly RoutedEvent StartFadeOutEvent = EventManager.RegisterRoutedEvent("StartFadeOut", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiVideoWindowControl));
        public event RoutedEventHandler StartFadeOut
        {
            add { AddHandler(StartFadeOutEvent, value); }
            remove { RemoveHandler(StartFadeOutEvent, value); }
        }

        public static readonly RoutedEvent ShowLabelEvent = EventManager.RegisterRoutedEvent("ShowLabel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiVideoWindowControl));
        public event RoutedEventHandler ShowLabel
        {
            add { AddHandler(ShowLabelEvent, value); }
            remove { RemoveHandler(ShowLabelEvent, value); }
        }

        public static readonly RoutedEvent HideLabelEvent = EventManager.RegisterRoutedEvent("HideLabel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiVideoWindowControl));
        public event RoutedEventHandler HideLabel
        {
            add { AddHandler(HideLabelEvent, value); }
            remove { RemoveHandler(HideLabelEvent, value); }
        }


        public static readonly RoutedEvent SyncShowEvent = EventManager.RegisterRoutedEvent("SyncShow", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiVideoWindowControl));
        public event RoutedEventHandler SyncShow
        {
            add { AddHandler(SyncShowEvent, value); }
            remove { RemoveHandler(SyncShowEvent, value); }
        }

        public static readonly RoutedEvent SyncHideEvent = EventManager.RegisterRoutedEvent("SyncHide", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiVideoWindowControl));
        public event RoutedEventHandler SyncHide
        {
            add { AddHandler(SyncHideEvent, value); }
            remove { RemoveHandler(SyncHideEvent, value); }
        }

        #endregion
    }
}
