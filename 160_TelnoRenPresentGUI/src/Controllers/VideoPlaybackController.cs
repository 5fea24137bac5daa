/*
 * Connects the playback buttons, the tempo slider, the position slider and the bookmark slider to
 * a VideoPlaybackService that drives eight video windows: slots 0 to 3 belong to viewport A and
 * slots 4 to 7 to viewport B, so a slot is always viewport times four plus the clip number. The
 * constructor calls Load to create the service; Activate then builds the eight Image elements,
 * registers them with the service and binds the controls, and Deactivate or Unload unbinds them
 * again. Playback events may arrive off the UI thread and are re-posted to the WPF dispatcher
 * before they update labels, sliders and the workspace positions. The flags _bound, _loaded and
 * _syncing gate most public calls, and _wasPlaying carries the play state across pauses caused by
 * dragging.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.State;
using TelnoRen.Model.System;
using TelnoRen.Present.GUI.CustomControls;
using TelnoRen.Present.GUI.UserControls;
using TelnoRen.Present.GUI.Views;
using TelnoRen.Video;
using TelnoRen.Video.DirectShow.GraphClasses;
using TelnoRen.Video.GUI;
using TelnoRen.Video.Interfaces;
using Image = System.Windows.Controls.Image;

namespace TelnoRen.Present.GUI.Controllers
{
    /// <summary>
    /// Takes are opened per viewport and their clips are shown in the single-swing view or in the
    /// two-swing view, so the same elements move between those two containers as the view mode
    /// changes.
    /// </summary>
    public class VideoPlaybackController
    {
        /// <summary>
        /// Set true while the controls are bound and inverted to false by Unbind, so the video
        /// elements stop updating while hidden.
        /// </summary>
        private const bool DoUpdateGUI = true;
        private readonly TelnoRenMainGui _ownerWindow;
        private readonly SingleSwingView _singleSwingView;
        private readonly TwoSwingView _twoSwingView;
        private readonly VideoSliderControl _videoSliderControl;
        private readonly VideoControlControl _videoControl;
        /// <summary>
        /// True between Rebind and Unbind; event handlers and most public calls return early while
        /// it is false.
        /// </summary>
        private bool _bound;
        /// <summary>
        /// Maps a clip name to its display element for viewport A; OpenTake replaces it with a
        /// fresh dictionary and SetCorrectMode hands it to whichever view is active.
        /// </summary>
        private Dictionary<string, FrameworkElement> _currentImageElementsA;
        private Dictionary<string, FrameworkElement> _currentImageElementsB;
        /// <summary>
        /// The last position reported by the service, which Activate writes back so playback
        /// resumes at the same point after a view switch.
        /// </summary>
        private TimeSpan _currentVideoPosition;
        /// <summary>
        /// Together with _mouseIsDown this stops position events from moving the slider and labels
        /// while TemporaryPause is in effect.
        /// </summary>
        private bool _disableSliderUpdate;
        private bool _isActive;
        /// <summary>
        /// The last time shown by VideoPlaybackUpdateGui; a repeated position is skipped.
        /// </summary>
        private TimeSpan _lastTime;
        private bool _loaded;
        private bool _mouseIsDown;
        /// <summary>
        /// While true Play, Pause, StepFrames, TemporaryPause and TemporaryPlay do nothing, so the
        /// sync sliders can move clips without the main transport interfering.
        /// </summary>
        private bool _syncing;
        private DragSlider _tempoSlider;
        /// <summary>
        /// Take B and its sync positions are kept here while single view is shown, so they can be
        /// reopened and realigned when two-swing view returns.
        /// </summary>
        private Take _twoSwingTakeBtmp;
        private TimeSpan _twoSwingTakeBtmpSyncA;
        private TimeSpan _twoSwingTakeBtmpSyncB;
        private VideoPlaybackService _videoPlayback;
        private DragSlider _videoSlider;
        /// <summary>
        /// Keyed by slot number 0 to 7, matching _videoFrameworkElements; Activate fills both, and
        /// Load re-registers them with a newly created service.
        /// </summary>
        private readonly Dictionary<int, IVideoElement> _videoElements = new Dictionary<int, IVideoElement>();
        private readonly Dictionary<int, FrameworkElement> _videoFrameworkElements = new Dictionary<int, FrameworkElement>();
        /// <summary>
        /// Records whether playback was running when a drag or temporary pause began, so the
        /// matching end call resumes only in that case.
        /// </summary>
        private bool _wasPlaying;

        /// <summary>
        /// The views and controls must already exist, because their events are wired here. Angle
        /// changes in the single view and in two-swing video A both refresh the student screen. The
        /// sync sliders move the clip's temporary position while dragging and commit it as the sync
        /// position when the value is changed.
        /// </summary>
        public VideoPlaybackController(TelnoRenMainGui ownerWindow, SingleSwingView singleSwingView, TwoSwingView twoSwingView, VideoControlControl videoControl, VideoSliderControl videoSliderControl)
        {
            _ownerWindow = ownerWindow;
            _videoSliderControl = videoSliderControl;
            _videoControl = videoControl;
            _singleSwingView = singleSwingView;
            _twoSwingView = twoSwingView;
            singleSwingView.Video.AngleChangedEvent += VideoAngleChangedEvent;
            twoSwingView.VideoA.AngleChangedEvent += VideoAngleChangedEvent;

            twoSwingView.VideoA.Sync.SyncSliderValueChanged += delegate(TimeSpan val) { SetClipSyncPosition(ViewPort.A, val); };
            twoSwingView.VideoA.Sync.SyncSliderValueChanging += delegate(TimeSpan val) { SetClipPosition(ViewPort.A, val); };
            twoSwingView.VideoB.Sync.SyncSliderValueChanged += delegate(TimeSpan val) { SetClipSyncPosition(ViewPort.B, val); };
            twoSwingView.VideoB.Sync.SyncSliderValueChanging += delegate(TimeSpan val) { SetClipPosition(ViewPort.B, val); };

            Load();
        }

        /// <summary>
        /// The finalizer disposes the playback service even if Unload was never called.
        /// </summary>
        ~VideoPlaybackController()
        {
            // DisposeUtils.Dispose takes the field by reference, so it can act on the service even
            // when Unload has already run.
            DisposeUtils.Dispose(ref _videoPlayback);
        }

        /// <summary>
        /// Locks the bookmark slider; Unbind also locks it and unchecks the lock toggle button.
        /// </summary>
        public void LockVideoBookmarks()
        {
            _videoSliderControl.Locked = true;
        }

        public void UnlockVideoBookmarks()
        {
            _videoSliderControl.Locked = false;
        }
        
        /// <summary>
        /// Activates the video playback service with handle to window (initialize)
        /// </summary>
        public void Activate(ViewMode mode)
        {
            // Relies on the service created by Load. The eight slots are created only when some
            // are missing, so repeated activations reuse the same Image elements and only register
            // new ones with the service.
            var frame = _videoPlayback.Position;
            if (_videoFrameworkElements.Count != 8)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (!_videoFrameworkElements.ContainsKey(i))
                    {
                        _videoFrameworkElements[i] = new Image();
                        _videoElements[i] = VideoElementHelper.CreateVideoElement(_videoFrameworkElements[i] as Image);
                        _videoPlayback.GraphVideoMultiWindow.SetVideoWindow(i, _videoElements[i]);
                    }
                }               
            }

            //set the visual output for the primary video controller based on which view state the system is in
            Unbind();
            // Unbind runs first because Rebind does nothing while already bound; the pair forces
            // fresh handlers and clears every view container before elements are placed again.
            // Binding must also happen before the sync restore below, since SetClipSyncPosition
            // returns early when unbound.
            Rebind();

            _videoPlayback.GraphPlaybackControl.Pause();
           
            if (mode == ViewMode.Single)
            {
                // On a switch to single view the current take B is remembered together with the
                // sync positions of slot 0 (A) and slot 4 (B). It is closed only when a take A
                // exists and is a different take, so a take shown in both viewports stays open.
                if (StateModel.Instance.Workspace.ActivePlaybackTakeB != null)
                {
                    //when going to single view, remember take B and its sync positions so it can be restored
                    _twoSwingTakeBtmp = StateModel.Instance.Workspace.ActivePlaybackTakeB;
                    _twoSwingTakeBtmpSyncA =
                        _videoPlayback.GraphPlaybackControl.GetClipSyncPosition(0 /*A clip 0*/);
                    _twoSwingTakeBtmpSyncB =
                        _videoPlayback.GraphPlaybackControl.GetClipSyncPosition(4 /*B clip 0*/);
                    if (StateModel.Instance.Workspace.ActivePlaybackTakeA != null && !StateModel.Instance.Workspace.ActivePlaybackTakeA.Equals(StateModel.Instance.Workspace.ActivePlaybackTakeB))
                    {
                        StateModel.Instance.Workspace.CloseTake(StateModel.Instance.Workspace.ActivePlaybackTakeB);
                    }
                }
            }

            if (mode == ViewMode.TwoSwing)
            {
                // On a switch back to two-swing view, the remembered take B is reopened only if it
                // is not already the active B. Its saved sync offsets are written between
                // StartSync and StopSync, and then the remembered state is cleared.
                if ((StateModel.Instance.Workspace.ActivePlaybackTakeB != _twoSwingTakeBtmp) && _twoSwingTakeBtmp != null)
                {
                    StateModel.Instance.Workspace.OpenTake(ViewPort.B, _twoSwingTakeBtmp);
                    _twoSwingTakeBtmp = null;
                    StartSync();
                    SetClipSyncPosition(ViewPort.A, _twoSwingTakeBtmpSyncA);
                    SetClipSyncPosition(ViewPort.B, _twoSwingTakeBtmpSyncB);
                    StopSync();
                    _twoSwingTakeBtmpSyncA = TimeSpan.Zero;
                    _twoSwingTakeBtmpSyncB = TimeSpan.Zero;
                }
            }
            
            // Each viewport with an open take gets its view reset and its elements placed for the
            // current mode.
            if (StateModel.Instance.Workspace.ActivePlaybackTakeA != null)
            {
                SetCorrectView(ViewPort.A);
                SetCorrectMode(ViewPort.A);
            }

            if (StateModel.Instance.Workspace.ActivePlaybackTakeB != null)
            {
                SetCorrectView(ViewPort.B);
                SetCorrectMode(ViewPort.B);
            }
            
            _videoPlayback.Position = _currentVideoPosition;

            _isActive = true;
        }

        /// <summary>
        /// Disables the playback controls and stops the graph before unbinding; Stop is passed
        /// false, while the to-start button passes true.
        /// </summary>
        public void Deactivate()
        {
            _videoControl.DisablePlaybackGUI();
            _videoPlayback.GraphPlaybackControl.Stop(false);
            Unbind();
            _isActive = false;
        }
        /// <summary>
        /// Loads the video playback graph.
        /// </summary>
        public void Load()
        {
            // Idempotent while loaded. Any previous service is disposed first, and video elements
            // created by an earlier Activate are registered with the new service so the windows
            // keep their slots.
            if (!_loaded)
            {
                DisposeUtils.Dispose(ref _videoPlayback);
                _videoPlayback = new VideoPlaybackService();
                _videoPlayback.PlaybackUpdate += HandleVideoEvent;
                foreach (var videoElement in _videoElements)
                {
                    _videoPlayback.GraphVideoMultiWindow.SetVideoWindow(videoElement.Key, videoElement.Value);
                }

                _loaded = true;
            }
        }

        /// <summary>
        /// Detaches the update handler before disposing, so no PlaybackUpdate reaches this
        /// controller after the service is gone; Load can create a new service afterwards.
        /// </summary>
        public void Unload()
        {
            if (_loaded)
            {
                if (_videoPlayback != null) _videoPlayback.PlaybackUpdate -= HandleVideoEvent;
                DisposeUtils.Dispose(ref _videoPlayback);
                Unbind();
                _loaded = false;
            }
        }

        /// <summary>
        /// Subscribes every control handler once, guarded by _bound. It clears all view containers
        /// and makes the eight elements visible and updating. The tempo slider is set from the
        /// current rate, where a rate of 1.0 shows as 100.
        /// </summary>
        private void Rebind()
        {
            if (!_bound)
            {
                _videoControl.ToStartButton.Click += StartButtonClick;
                _videoControl.StepBackwardButton.Click += StepBackwardButton_Click;
                _videoControl.StepForwardButton.Click += StepForwardButtonClick;
                _videoControl.PlayButton.Click += PlayButtonClick;

                _videoControl.VideoSliderControl.BookmarkClick += VideoSliderControl_BookmarkClick;
                _videoControl.VideoSliderControl.BookmarkDragUpdate += VideoSliderControl_BookmarkDragUpdate;
                _videoControl.VideoSliderControl.BookmarkIsDraggingChanged +=
                    VideoSliderControl_BookmarkIsDraggingChanged;
                _videoControl.VideoSliderControl.BookMarkStartDrag += VideoSliderControl_BookMarkStartDrag;
                _videoControl.VideoSliderControl.BookmarkEndDrag += VideoSliderControl_BookmarkEndDrag;

                _twoSwingView.ClearVideoWindowsA();
                _twoSwingView.ClearVideoWindowsB();
                _singleSwingView.ClearVideoWindows();
                foreach (var frameworkElement in _videoFrameworkElements)
                {
                    frameworkElement.Value.IsEnabled = true;
                    frameworkElement.Value.Visibility = Visibility.Visible;
                }
                foreach (var videoElement in _videoElements)
                {
                    videoElement.Value.DoUpdate = DoUpdateGUI;
                }

                _tempoSlider = _videoControl.TempoSlider;
                _tempoSlider.IsMoveToPointEnabled = true;
                if (_videoPlayback != null)
                {
                    _tempoSlider.Value = _videoPlayback.PlaybackRate * 100;
                }
                _tempoSlider.ThumbDragValueChange += HandleTempoSliderThumbDragValueChanged;
                _tempoSlider.ValueChanged += TempoSliderValueChanged;

                _videoSlider = _videoControl.VideoSliderControl.VideoSlider;
                _videoSlider.ThumbDragStart += VideoSliderDragStart;
                _videoSlider.ThumbDragStop += VideoSliderDragStop;
                _videoSlider.ThumbDragValueChange += VideoSliderDragChange;

                _bound = true;
            }
        }

        /// <summary>
        /// Maps the dragged bookmark type to its label text; any other type leaves the label empty.
        /// In two-swing view, when both takes are open, the other viewport's bookmark fades while
        /// this one is dragged.
        /// </summary>
        private void VideoSliderControl_BookmarkIsDraggingChanged(ViewPort viewPort, bool dragging, BookmarkType bookmarkType)
        {
            string bookmarkString = String.Empty;
            if (bookmarkType == BookmarkType.Impact)
            {
                bookmarkString = "Impact";
            }
            else if (bookmarkType == BookmarkType.TopOfBackSwing)
            {
                bookmarkString = "Top of backswing";
            }
            else if (bookmarkType == BookmarkType.StartOfTakeAway)
            {
                bookmarkString = "Start of takeaway";
            }
            if (StateModel.Instance.Workspace.CurrentViewMode == ViewMode.Single)
            {
                _singleSwingView.Video.ActiveBookmarkName = bookmarkString;
                _singleSwingView.Video.ShowBookmarkLabel = dragging;
            }
            else
            {
                if (viewPort == ViewPort.A)
                {
                    _twoSwingView.VideoA.ShowBookmarkLabel = dragging;
                    _twoSwingView.VideoA.ActiveBookmarkName = bookmarkString;
                    if (StateModel.Instance.Workspace.ActivePlaybackTakeA != null && StateModel.Instance.Workspace.ActivePlaybackTakeB != null)
                        _twoSwingView.VideoB.FadeoutBookmark = dragging;
                }
                else if (viewPort == ViewPort.B)
                {
                    _twoSwingView.VideoB.ShowBookmarkLabel = dragging;
                    if (StateModel.Instance.Workspace.ActivePlaybackTakeA != null && StateModel.Instance.Workspace.ActivePlaybackTakeB != null)
                        _twoSwingView.VideoA.FadeoutBookmark = dragging;
                    _twoSwingView.VideoB.ActiveBookmarkName = bookmarkString;
                }
            }
        }

        /// <summary>
        /// Routes ordinary value changes, such as a click made with IsMoveToPointEnabled, through
        /// the same path as thumb drags.
        /// </summary>
        private void TempoSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            HandleTempoSliderThumbDragValueChanged(e.NewValue);
        }

        /// <summary>
        /// Mirrors Rebind exactly, so every handler added there is removed here. It also locks the
        /// bookmark slider and unchecks its toggle, empties the view containers and hides and
        /// disables the eight elements.
        /// </summary>
        private void Unbind()
        {
            if (_bound)
            {
                _videoControl.ToStartButton.Click -= StartButtonClick;
                _videoControl.StepBackwardButton.Click -= StepBackwardButton_Click;
                _videoControl.StepForwardButton.Click -= StepForwardButtonClick;
                _videoControl.PlayButton.Click -= PlayButtonClick;

                _videoControl.VideoSliderControl.BookmarkClick -= VideoSliderControl_BookmarkClick;
                _videoControl.VideoSliderControl.BookmarkDragUpdate -= VideoSliderControl_BookmarkDragUpdate;
                _videoControl.VideoSliderControl.BookmarkIsDraggingChanged -=
                    VideoSliderControl_BookmarkIsDraggingChanged;
                _videoControl.VideoSliderControl.BookMarkStartDrag -= VideoSliderControl_BookMarkStartDrag;
                _videoControl.VideoSliderControl.BookmarkEndDrag -= VideoSliderControl_BookmarkEndDrag;

                _videoControl.LockToggleButton.IsChecked = false;
                _videoControl.VideoSliderControl.Locked = true;

                _tempoSlider.ThumbDragValueChange -= HandleTempoSliderThumbDragValueChanged;
                _tempoSlider.ValueChanged -= TempoSliderValueChanged;

                _videoSlider.ThumbDragStart -= VideoSliderDragStart;
                _videoSlider.ThumbDragStop -= VideoSliderDragStop;
                _videoSlider.ThumbDragValueChange -= VideoSliderDragChange;

                _singleSwingView.ClearVideoWindows();
                _twoSwingView.ClearVideoWindowsA();
                _twoSwingView.ClearVideoWindowsB();
                
                foreach (var frameworkElement in _videoFrameworkElements)
                {
                    frameworkElement.Value.IsEnabled = false;
                    frameworkElement.Value.Visibility = Visibility.Hidden;
                }
                foreach (var videoElement in _videoElements)
                {
                    videoElement.Value.DoUpdate = !DoUpdateGUI;
                }

                _bound = false;
            }
        }

        /// <summary>
        /// The slider value is a percentage: 50 sets PlaybackRate 0.5 and the label "Speed 50%";
        /// 150 gives 1.5 and "Speed 150%".
        /// </summary>
        private void HandleTempoSliderThumbDragValueChanged(double newValue)
        {
            _videoPlayback.PlaybackRate = newValue / 100;
            if (_ownerWindow != null)
            {
                _ownerWindow.AnalysisView.VideoControlControl.PlaybackTempo.Content = "Speed " + Math.Round(newValue, 0) + "%";
            }
        }

        /// <summary>
        /// Ignored while unbound or when there is no WPF application. An event raised off the UI
        /// thread is re-posted at Background priority, and the same method then runs again on the
        /// dispatcher thread, where the value is cast according to its type.
        /// </summary>
        private void HandleVideoEvent(object source, PlaybackUpdateType type, object value)
        {
            if (!_bound || Application.Current == null)
                return;

            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new PlaybackUpdateDelegate(HandleVideoEvent), source, type, value);
            }
            else
            {
                switch (type)
                {
                    case PlaybackUpdateType.Position:
                        {
                            // Position updates are dropped while a temporary pause is active, so
                            // the slider does not jump under the user's drag.
                            var position = (TimeSpan) value;
                            if (!_disableSliderUpdate && !_mouseIsDown && _videoPlayback != null)
                            {
                                VideoPlaybackUpdateGui(position);
                                _videoSlider.Value = position.TotalMilliseconds;
                                _currentVideoPosition = _videoPlayback.Position;
                            }
                        }
                        break;
                    case PlaybackUpdateType.Status:
                        var status = (PlaybackStatusType) value;
                        switch (status)
                        {
                            // On open, the slider range is the total duration in milliseconds and
                            // its tick frequency is one frame time, so snapping lands on whole
                            // frames. The sync sliders and the workspace durations come from the
                            // first clip of each viewport, slots 0 and 4.
                            case PlaybackStatusType.Opened:
                                VideoPlaybackUpdateGui(_videoPlayback.Position);
                                _videoSlider.Minimum = 0;
                                _videoSlider.Maximum = _videoPlayback.Duration.TotalMilliseconds;
                                _videoSlider.IsSnapToTickEnabled = true;
                                _videoSlider.TickPlacement = TickPlacement.None;
                                _videoSlider.TickFrequency = _videoPlayback.TimePerFrame.TotalMilliseconds;

                                _twoSwingView.VideoA.Sync.SyncSliderValue = _videoPlayback.GraphPlaybackControl.GetClipTempPosition(0 /*A, clip 0*/);
                                _twoSwingView.VideoA.Sync.SyncSliderMax = _videoPlayback.GraphPlaybackControl.GetDurationForClip(0 /*A, clip 0*/);
                                _twoSwingView.VideoA.Sync.SyncSliderTickFrequency = _videoPlayback.GraphPlaybackControl.GetFrameTimeForClip(0 /*A, clip 0*/);
                                StateModel.Instance.Workspace.TotalDurationTakeA = _videoPlayback.GraphPlaybackControl.GetDurationForClip(0 /*A, clip 0*/);

                                _twoSwingView.VideoB.Sync.SyncSliderValue = _videoPlayback.GraphPlaybackControl.GetClipTempPosition(4 /*B, clip 0*/);
                                _twoSwingView.VideoB.Sync.SyncSliderMax = _videoPlayback.GraphPlaybackControl.GetDurationForClip(4 /*B, clip 0*/);
                                _twoSwingView.VideoB.Sync.SyncSliderTickFrequency = _videoPlayback.GraphPlaybackControl.GetFrameTimeForClip(4 /*B, clip 0*/);
                                StateModel.Instance.Workspace.TotalDurationTakeB = _videoPlayback.GraphPlaybackControl.GetDurationForClip(4 /*B, clip 0*/);

                                _videoSliderControl.SyncTimeA = _videoPlayback.GraphPlaybackControl.GetClipSyncPosition(0);
                                _videoSliderControl.SyncTimeB = _videoPlayback.GraphPlaybackControl.GetClipSyncPosition(4);

                                //find the longest playbacks for the three closed up takeaway things
                                TimeSpan maxTime = TimeSpan.FromSeconds(0);
                                for (int i = 0; i < 3; i++)
                                {
                                    TimeSpan tempTime = _videoPlayback.GraphPlaybackControl.VirtualTimeLine.GetDurationOfTimeLine(i);
                                    if (tempTime > maxTime)
                                        maxTime = tempTime;

                                }
                                // The same search is made for viewport B over timelines 4 to 6.
                                TimeSpan maxTimeTwo = TimeSpan.FromSeconds(0);
                                for (int i = 4; i < 7; i++)
                                {
                                    TimeSpan tempTime = _videoPlayback.GraphPlaybackControl.VirtualTimeLine.GetDurationOfTimeLine(i);
                                    if (tempTime > maxTimeTwo)
                                        maxTimeTwo = tempTime;

                                }
                                // Bookmarks are placed for A only when slot 0 has a clip with a
                                // duration, and for B only in two-swing view when slot 4 has one;
                                // each uses its longest timeline and the start position of its
                                // first timeline.
                                if (_videoPlayback.GraphPlaybackControl.GetDurationForClip(0 /*A, clip 0*/) > TimeSpan.Zero)
                                {
                                    _videoSliderControl.PlaceBookmarks(ViewPort.A, maxTime, _videoPlayback.Duration, _videoPlayback.GraphPlaybackControl.VirtualTimeLine.GetFullStartPositionForTimeLine(0));
                                };
                                if (SystemModel.Instance.State.Workspace.CurrentViewMode == ViewMode.TwoSwing && (_videoPlayback.GraphPlaybackControl.GetDurationForClip(4 /*B, clip 0*/) > TimeSpan.Zero))
                                {
                                    _videoSliderControl.PlaceBookmarks(ViewPort.B, maxTimeTwo, _videoPlayback.Duration, _videoPlayback.GraphPlaybackControl.VirtualTimeLine.GetFullStartPositionForTimeLine(4));
                                };
                                break;
                            case PlaybackStatusType.Buffering:
                                // Buffering pauses the graph, and the tempo slider is
                                // resynchronised with the service rate.
                                _videoPlayback.GraphPlaybackControl.Pause();
                                _tempoSlider.Value = _videoPlayback.PlaybackRate * 100;
                                break;
                            case PlaybackStatusType.Paused:
                                // The play toggle mirrors the graph state, so pausing, playing or
                                // stopping from code keeps the button correct.
                                _videoControl.PlayButton.IsChecked = false;
                                break;
                            case PlaybackStatusType.Playing:
                                _videoControl.PlayButton.IsChecked = true;
                                break;
                            case PlaybackStatusType.Stopped:
                                _videoControl.PlayButton.IsChecked = false;
                                break;
                            case PlaybackStatusType.CurrentRateChanged:
                                _tempoSlider.Value = _videoPlayback.PlaybackRate * 100;
                                break;
                            case PlaybackStatusType.End:
                                break;
                            case PlaybackStatusType.Error:
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Frame and time labels are derived from the position truncated down to a whole frame.
        /// Example: with 40 ms frames, t = 1234 ms and a 10 s duration, the truncated position is
        /// 1200 ms, giving frame 30 of 250 and the time "00:01:200". A zero frame time or zero
        /// duration leaves the labels at "0/0" and "00:00:000".
        /// </summary>
        private void VideoPlaybackUpdateGui(TimeSpan t)
        {
            if (t == _lastTime)
                return;

            _lastTime = t;
            long ticks = t.Ticks;

            double frameTimePrecise = _videoPlayback.TimePerFrame.TotalMilliseconds;
            var maxtimeTotalTicks = _videoPlayback.Duration.Ticks;
            // This holds the duration in whole milliseconds, which is what the total frame count
            // is divided from.
            int maxtimeInSeconds = Convert.ToInt32(_videoPlayback.Duration.TotalMilliseconds);
            int currentFrame = 0;
            int maxTimeFrame = 0;
            //from the frame time average and the ticks of the full duration calculate the total number of frames..
            int minutes = 0;
            int seconds = 0;
            int milliseconds = 0;
            if (frameTimePrecise != 0 && maxtimeTotalTicks != 0)
            {
                // One millisecond is 10000 ticks, so frameTimePrecise * 10000 is a frame length in
                // ticks, and subtracting the remainder rounds the position down to a frame
                // boundary.
                int playbackDiff = (int)(ticks - (ticks % (frameTimePrecise * 10000)));
                int playbackMilliseconds = (int)(playbackDiff / 10000d);
                int playbackSeconds = playbackMilliseconds / 1000;

                //calculations required for time display in the GUI
                seconds = playbackSeconds % 60;
                milliseconds = playbackMilliseconds % 1000;
                // Minutes wrap at one hour, and no hours field is shown.
                minutes = (playbackSeconds % 3600) / 60;
                //the current frame and the number of frames in total
                currentFrame = Convert.ToInt32(playbackDiff / 10000d / frameTimePrecise);
                maxTimeFrame = Convert.ToInt32(Math.Floor(maxtimeInSeconds / frameTimePrecise));
            }
            _videoControl.VideoFrameLabel.Content = String.Format("{0}/{1}", currentFrame, maxTimeFrame);
            _videoControl.VideoTimeLabel.Content = String.Format("{0:00}:{1:00}:{2:000}", minutes, seconds, milliseconds);

            // The workspace also receives each viewport's own clip position, read from slot 0 for
            // A and slot 4 for B.
            StateModel.Instance.Workspace.PlaybackPositionA = _videoPlayback.GraphPlaybackControl.GetClipPosition(0/* A clip 0*/);
            StateModel.Instance.Workspace.PlaybackPositionB = _videoPlayback.GraphPlaybackControl.GetClipPosition(4/* B clip 0*/);
        }

        /// <summary>
        /// The slider range is in milliseconds, so the ratio is milliseconds per pixel. Example: a
        /// 0 to 10000 range on a 500 px slider gives 20; a bookmark at 125 px gives 2500 ms, which
        /// times 10000 is 25,000,000 ticks, or 2.5 s.
        /// </summary>
        private void VideoSliderControl_BookmarkClick(double playbackPosition)
        {
            var ticksPerPixel = (_videoSlider.Maximum - _videoSlider.Minimum) / _videoSlider.ActualWidth;
            var offsetTicks = (long)(ticksPerPixel * playbackPosition);
            Position = TimeSpan.FromTicks(offsetTicks * 10000);
            
        }

        /// <summary>
        /// Resumes only if playback was running when the bookmark drag started, then clears the
        /// flag for the next drag.
        /// </summary>
        private void VideoSliderControl_BookmarkEndDrag()
        {
            if (_wasPlaying)
            {
                _videoPlayback.GraphPlaybackControl.Play();
            }
            _wasPlaying = false;
        }

        private void VideoSliderControl_BookMarkStartDrag()
        {
            _wasPlaying = _videoPlayback.Running;
            _videoPlayback.GraphPlaybackControl.Pause();
        }

        /// <summary>
        /// Same pixel-to-millisecond conversion as a bookmark click; the setter moves the service,
        /// the slider and the labels together.
        /// </summary>
        private void VideoSliderControl_BookmarkDragUpdate(double value, ViewPort viewPort)
        {
            var ticksPerPixel = (_videoSlider.Maximum - _videoSlider.Minimum) /_videoSlider.ActualWidth;
            var offsetTicks = Convert.ToInt64(ticksPerPixel * value);
            Position = TimeSpan.FromMilliseconds(offsetTicks);
        }

        private void StepBackwardButton_Click(object sender, RoutedEventArgs e)
        {
            if (_videoPlayback != null)
            {
                _videoPlayback.StepFrames(-1);
            }
        }

        /// <summary>
        /// Stop is passed true, unlike Deactivate; the button uses it to return to the start.
        /// </summary>
        private void StartButtonClick(object sender, RoutedEventArgs e)
        {
            if (_videoPlayback != null)
            {
                _videoPlayback.GraphPlaybackControl.Stop(true);
            }
        }

        private void PlayButtonClick(object sender, RoutedEventArgs e)
        {
            if (_videoPlayback != null)
            {
                if (!_videoPlayback.Running)
                {
                    _videoPlayback.GraphPlaybackControl.Play();
                }
                else
                {
                    _videoPlayback.GraphPlaybackControl.Pause();
                }
            }
        }

        private void StepForwardButtonClick(object sender, RoutedEventArgs e)
        {
            if (_videoPlayback != null)
            {
                _videoPlayback.StepFrames(1);
            }
        }
        
        /// <summary>
        /// The drag value is in milliseconds and is multiplied by 10000 to get ticks; only the
        /// service position is moved, and the slider already shows the value.
        /// </summary>
        private void VideoSliderDragChange(double value)
        {
            var time = TimeSpan.FromTicks(((long) value)*10000);
            _videoPlayback.Position = time;
        }

        private void VideoSliderDragStop()
        {
            if (_wasPlaying)
            {
                _videoPlayback.GraphPlaybackControl.Play();
            }
            _wasPlaying = false;
        }

        /// <summary>
        /// _wasPlaying is captured only when it is still false, so a state saved earlier by a
        /// bookmark drag or a temporary pause is not overwritten by the paused state.
        /// </summary>
        private void VideoSliderDragStart()
        {
            if (!_wasPlaying)
            {
                _wasPlaying = _videoPlayback.Running;
            }

            if (_wasPlaying)
            {
                _videoPlayback.GraphPlaybackControl.Pause();
            }
        }

        /// <summary>
        /// For each clip in the take, all four slots of the viewport are closed, so a take with any
        /// clips empties the whole viewport. Entries matching the clip are removed from the
        /// viewport's element map, and the view and mode are refreshed. Closing A also clears the
        /// student screen sources.
        /// </summary>
        public void CloseTake(ViewPort viewPort, ITake take)
        {
            Dictionary<string, FrameworkElement> currentImageElements = viewPort == ViewPort.A
                ? _currentImageElementsA
                : viewPort == ViewPort.B ? _currentImageElementsB : null;
            if (take.Data.Video.Count > 0)
            {
                for (int i = 0; i < take.Data.Video.Count; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        _videoPlayback.GraphPlaybackControl.CloseVideoFile((((int) viewPort) * 4) + j);                        
                    }

                    if (currentImageElements != null && currentImageElements.ContainsKey(take.Data.Video[i].Name + i))
                    {
                        currentImageElements.Remove(take.Data.Video[i].Name + i);
                    }
                }
                SetCorrectMode(viewPort);
                SetCorrectView(viewPort);

                if (viewPort == ViewPort.A)
                {
                    _ownerWindow.StudentScreenController.SetDrawingVisualSource(null);
                    _ownerWindow.StudentScreenController.SetVideoVisualSource(null);
                }
            }
        }

        /// <summary>
        /// Replaces the viewport's element map and loads clip i into slot viewport * 4 + i, which
        /// assumes at most four clips per take. A missing file is not loaded, but its element is
        /// still registered by clip name; two clips with the same name make Dictionary.Add throw.
        /// </summary>
        public void OpenTake(ViewPort viewPort, ITake take)
        {
            Dictionary<string, FrameworkElement> currentImageElements = null;
            if (viewPort == ViewPort.A)
            {
                currentImageElements = _currentImageElementsA = new Dictionary<string, FrameworkElement>();
            }
            else if (viewPort == ViewPort.B)
            {
                currentImageElements = _currentImageElementsB = new Dictionary<string, FrameworkElement>();
            }

            if (take.Data.Video.Count > 0 && currentImageElements != null)
            {
                for (int i = 0; i < take.Data.Video.Count; i++)
                {
                    var path = take.Data.Video[i].Filepath;
                    if (System.IO.File.Exists(path))
                    {
                        //add all the video files as sources to the video graph
                        _videoPlayback.GraphPlaybackControl.SetVideoFile((((int) viewPort)*4) + i, path);
                    }
                    //add the video elements to a list to get selected for later when changing views and tabs
                    currentImageElements.Add(take.Data.Video[i].Name, _videoFrameworkElements[(((int) viewPort)*4) + i]);
                }
                SetCorrectMode(viewPort);
                SetCorrectView(viewPort);
                UpdateStudentScreenSources();
            }
        }

        //set the view to either the side by side or the single framework element container
        public void SetCorrectView(ViewPort viewPort)
        {
            // Viewport A resets both the single view and two-swing view A, because both show the
            // take in viewport A.
            if (viewPort == ViewPort.A)
            {
                _singleSwingView.CurrentView = View.Single;
                _twoSwingView.CurrentViewA = View.Single;
            }
            else
            {
                _twoSwingView.CurrentViewB = View.Single;
            }
        }

        /// <summary>
        /// Keeps the single view and two-swing view A on the same view, so switching modes keeps
        /// the user's choice.
        /// </summary>
        public void TransferView(View view)
        {
            _singleSwingView.CurrentView = view;
            _twoSwingView.CurrentViewA = view;
        }

        /// <summary>
        /// The same elements are handed to both views, and a WPF element can have only one parent,
        /// so the other mode's containers are cleared before the elements are placed. Single mode
        /// always shows take A; two-swing mode updates only the given viewport. Any other mode
        /// throws, and the playback tools are refreshed last.
        /// </summary>
        private void SetCorrectMode(ViewPort viewport)
        {
            if (SystemModel.Instance.State.Workspace.CurrentViewMode == ViewMode.Single)
            {
                _twoSwingView.ClearVideoWindowsA();
                _twoSwingView.ClearVideoWindowsB();

                if (StateModel.Instance.Workspace.ActivePlaybackTakeA != null)
                {
                    _singleSwingView.SetVideoWindows(_currentImageElementsA);
                }
                else
                {
                    _singleSwingView.ClearVideoWindows();
                }
                TransferView(_twoSwingView.CurrentViewA);
            }
            else if (SystemModel.Instance.State.Workspace.CurrentViewMode == ViewMode.TwoSwing)
            {
                _singleSwingView.ClearVideoWindows();
                if (StateModel.Instance.Workspace.ActivePlaybackTakeA != null && viewport == ViewPort.A)
                {
                    _twoSwingView.SetVideoWindowsA(_currentImageElementsA);
                }
                else if (StateModel.Instance.Workspace.ActivePlaybackTakeA == null && viewport == ViewPort.A)
                {
                    _twoSwingView.ClearVideoWindowsA();
                }
                if (StateModel.Instance.Workspace.ActivePlaybackTakeB != null && viewport == ViewPort.B)
                {
                    _twoSwingView.SetVideoWindowsB(_currentImageElementsB);
                }
                else if (StateModel.Instance.Workspace.ActivePlaybackTakeB == null && viewport == ViewPort.B)
                {
                    _twoSwingView.ClearVideoWindowsB();
                }
                TransferView(_singleSwingView.CurrentView);
            }
            else
            {
                throw new Exception("Can't activate unimplemented view mode: " + SystemModel.Instance.State.Workspace.CurrentViewMode);
            }
            UpdateModePlaybackTools();
        }


        /// <summary>
        /// Ignored until the controller is both loaded and bound, so angle changes during setup do
        /// not touch the student screen.
        /// </summary>
        private void VideoAngleChangedEvent(FrameworkElement element, int i)
        {
            if (!_loaded || !_bound)
                return;

            UpdateStudentScreenSources();
        }

        /// <summary>
        /// The student screen always mirrors viewport A: the single view in single mode and
        /// two-swing video A otherwise.
        /// </summary>
        private void UpdateStudentScreenSources()
        {
            if (SystemModel.Instance.State.Workspace.CurrentViewMode == ViewMode.Single)
            {
                _ownerWindow.StudentScreenController.SetDrawingVisualSource(_singleSwingView.Video.GetDrawingControl());
                _ownerWindow.StudentScreenController.SetVideoVisualSource(_singleSwingView.Video.GetVideoControl());
            }
            else
            {
                _ownerWindow.StudentScreenController.SetDrawingVisualSource(_twoSwingView.VideoA.GetDrawingControl());
                _ownerWindow.StudentScreenController.SetVideoVisualSource(_twoSwingView.VideoA.GetVideoControl());
            }
        }

        /// <summary>
        /// Loads the selected clip of the side's take into slot side * 4 + num. A missing take or
        /// an out-of-range selection does nothing; num itself is not checked here.
        /// </summary>
        public void SwitchOpenClip(ViewPort side, int num, int selected)
        {
            IList<IVideoClip> clips = null;
            if (side == ViewPort.A && StateModel.Instance.Workspace.ActivePlaybackTakeA != null)
            {
                clips = StateModel.Instance.Workspace.ActivePlaybackTakeA.Data.Video;
            }
            else if (side == ViewPort.B && StateModel.Instance.Workspace.ActivePlaybackTakeB != null)
            {
                clips = StateModel.Instance.Workspace.ActivePlaybackTakeB.Data.Video;
            }

            if (clips != null && selected < clips.Count && selected >= 0)
            {
                _videoPlayback.GraphPlaybackControl.SetVideoFile(((int)side * 4) + num, clips[selected].Filepath);
            }
        }

        /// <summary>
        /// Returns zero before Load or after Unload, instead of touching a disposed service.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                if (!_loaded)
                    return TimeSpan.Zero;

                return _videoPlayback.Duration;
            }
        }

        public TimeSpan Position
        {
            get
            {
                if (!_loaded)
                    return TimeSpan.Zero;

                return _videoPlayback.Position;
            }
            // Moves the service, the slider and the labels together; nothing happens while
            // unloaded.
            set
            {
                if (!_loaded)
                    return;

                _videoPlayback.Position = value;
                _videoSlider.Value = value.TotalMilliseconds;

                VideoPlaybackUpdateGui(value);
            }
        }

        public bool Running
        {
            get
            {
                if (!_loaded)
                    return false;

                return _videoPlayback.Running;
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
        }

        /// <summary>
        /// Paired with TemporaryPlay. It pauses and remembers the play state, and blocks
        /// position-driven slider updates until the pair is released. It does nothing while
        /// unloaded, unbound or syncing.
        /// </summary>
        public void TemporaryPause()
        {
            if (!_loaded || !_bound)
                return;

            if (_syncing)
                return;

            _wasPlaying = _videoPlayback.Running;
            if (_wasPlaying)
            {
                _videoPlayback.GraphPlaybackControl.Pause();
            }

            _disableSliderUpdate = true;
            _mouseIsDown = true;
        }

        /// <summary>
        /// Resumes only if TemporaryPause found playback running, then clears the flags so position
        /// events move the slider again.
        /// </summary>
        public void TemporaryPlay()
        {
            if (!_loaded || !_bound)
                return;

            if (_syncing)
                return;

            if (_wasPlaying)
            {
                _videoPlayback.GraphPlaybackControl.Play();
            }
            _wasPlaying = false;
            _disableSliderUpdate = false;
            _mouseIsDown = false;
        }

        public void Pause()
        {
            if (!_loaded || !_bound)
                return;

            if (_syncing)
                return;

            _videoPlayback.GraphPlaybackControl.Pause();
        }

        public void Play()
        {
            if (!_loaded || !_bound)
                return;

            if (_syncing)
                return;

            _videoPlayback.GraphPlaybackControl.Play();
        }

        /// <summary>
        /// The offset is written to all four slots of the viewport, so every camera angle of the
        /// take stays aligned; slot ranges are 0 to 3 for A and 4 to 7 for B.
        /// </summary>
        public void SetClipSyncPosition(ViewPort port, TimeSpan position)
        {
            if (!_loaded || !_bound)
                return;
            _videoPlayback.GraphPlaybackControl.SetClipSyncPosition(((int)port) * 4 + 0, position);
            _videoPlayback.GraphPlaybackControl.SetClipSyncPosition(((int)port) * 4 + 1, position);
            _videoPlayback.GraphPlaybackControl.SetClipSyncPosition(((int)port) * 4 + 2, position);
            _videoPlayback.GraphPlaybackControl.SetClipSyncPosition(((int)port) * 4 + 3, position);
        }

        /// <summary>
        /// Sets the temporary position of all four slots; the sync slider calls it while its value
        /// is changing, before SetClipSyncPosition commits the offset.
        /// </summary>
        public void SetClipPosition(ViewPort port, TimeSpan position)
        {
            if (!_loaded || !_bound)
                return;
            _videoPlayback.GraphPlaybackControl.SetClipTempPosition(((int)port) * 4 + 0, position);
            _videoPlayback.GraphPlaybackControl.SetClipTempPosition(((int)port) * 4 + 1, position);
            _videoPlayback.GraphPlaybackControl.SetClipTempPosition(((int)port) * 4 + 2, position);
            _videoPlayback.GraphPlaybackControl.SetClipTempPosition(((int)port) * 4 + 3, position);
        }
        
        /// <summary>
        /// After stepping all four slots, the sync slider is set from the viewport's first slot, 0
        /// or 4, so it shows where the step landed.
        /// </summary>
        private void StepFramesClip(ViewPort port, int frames)
        {
            if (!_loaded || !_bound)
                return;
            _videoPlayback.GraphPlaybackControl.TempStepFramesClip(((int)port) * 4 + 0, frames);
            _videoPlayback.GraphPlaybackControl.TempStepFramesClip(((int)port) * 4 + 1, frames);
            _videoPlayback.GraphPlaybackControl.TempStepFramesClip(((int)port) * 4 + 2, frames);
            _videoPlayback.GraphPlaybackControl.TempStepFramesClip(((int)port) * 4 + 3, frames);
            
            //update the sync slider position 
            if (port == ViewPort.A)
            {
                _twoSwingView.VideoA.Sync.SyncSliderValue = _videoPlayback.GraphPlaybackControl.GetClipTempPosition(0);
            }
            else if (port == ViewPort.B)
            {
                _twoSwingView.VideoB.Sync.SyncSliderValue = _videoPlayback.GraphPlaybackControl.GetClipTempPosition(4);
            }
        }

        public void StepFrames(int i)
        {
            if (!_loaded || !_bound)
                return;

            if (_syncing)
                return;

            _videoPlayback.StepFrames(i);
        }

        /// <summary>
        /// Sets the flag that blocks the transport calls before the graph enters sync mode;
        /// StopSync clears it. Both do nothing while unloaded or unbound, so they must be called
        /// after binding.
        /// </summary>
        public void StartSync()
        {
            if (!_loaded || !_bound)
                return;

            _syncing = true;
            _videoPlayback.GraphPlaybackControl.StartSync();
        }

        public void StopSync()
        {
            if (!_loaded || !_bound)
                return;

            _syncing = false;
            _videoPlayback.GraphPlaybackControl.StopSync();
        }
       
        /// <summary>
        /// The playback controls are enabled when either viewport has an open take, and disabled
        /// otherwise.
        /// </summary>
        public void UpdateModePlaybackTools()
        {
            if (!_loaded || !_bound)
                return;

            if (StateModel.Instance.Workspace.ActivePlaybackTakeA != null || StateModel.Instance.Workspace.ActivePlaybackTakeB != null)
            {
                _videoControl.EnablePlaybackGUI();
            }
            else if (StateModel.Instance.Workspace.ActivePlaybackTakeA == null || StateModel.Instance.Workspace.ActivePlaybackTakeB == null)
            {
                _videoControl.DisablePlaybackGUI();
            }
        }

        /// <summary>
        /// Unlike Deactivate, this leaves playback running and the controls bound; only the buttons
        /// are disabled.
        /// </summary>
        public void DisablePlaybackTools()
        {
            if (!_loaded || !_bound)
                return;

            _videoControl.DisablePlaybackGUI();
        }
    }
}
