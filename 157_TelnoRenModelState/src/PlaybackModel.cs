/*
 * Connects a VideoPlaybackService to the GUI. The service's playback and error events become model
 * state (frame time, durations, positions, play state), and each state change is raised as its own
 * event. GUI actions go the other way as calls on GraphPlaybackControl. Two viewports, A and B,
 * each own a block of four clip slots: A has 0–3 and B has 4–7. Slider and bookmark drags are
 * bracketed by TemporaryPause and TemporaryResume, which share the _wasPlaying flag. Dispose
 * detaches the service, so calls that need the service belong before it.
 */
#region

using System;
using System.Collections.Generic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Present.MyDialogs;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Video;
using TelnoRen.Video.Interfaces;
using TelnoRen.ViewModel.Interfaces;

#endregion

namespace TelnoRen.Model.State
{
    public class PlaybackModel : IDisposable
    {
        #region Fields

        /// <summary>
        /// Both keys are present from the start, so the indexer in OpenTake/CloseTake assigns
        /// rather than adds; each ActivePlaybackTake property is set from here.
        /// </summary>
        private readonly Dictionary<ViewPort, ITake> _openTakes = new Dictionary<ViewPort, ITake>
                                                                      {
                                                                          {ViewPort.A, null},
                                                                          {ViewPort.B, null}
                                                                      };

        /// <summary>
        /// Both viewports start visible. GetViewPortShouldBeEnabled reads this with the indexer, so
        /// A and B must stay present as keys.
        /// </summary>
        private readonly Dictionary<ViewPort, bool> _viewPortVisible = new Dictionary<ViewPort, bool>
                                                                           {
                                                                               {ViewPort.A, true}, {ViewPort.B, true}
                                                                           };

        /// <summary>
        /// First clip slot of each viewport's block of four, used to look up the full start
        /// position of that viewport's timeline.
        /// </summary>
        private const int viewportA = 0;
        private const int viewportB = 4;
        private ITake _activePlaybackTakeA;
        private ITake _activePlaybackTakeB;

        /// <summary>
        /// Last position passed to UpdatePosition; a null here equals only another null, so a first
        /// real position is never skipped as a repeat.
        /// </summary>
        private TimeSpan? _currentVideoPosition;
        /// <summary>
        /// Rate picked on the tempo slider; it is only applied to the player in
        /// GuiUpdateRateChangeStop, with 1.0 used while it is null.
        /// </summary>
        private double? _currentVideoRate;
        private TimeSpan _position;
        private TimeSpan _positionTakeA;
        private TimeSpan _positionTakeB;
        private PlaybackStateEnum _state;
        private bool _syncing;
        private TimeSpan _timeResolution;
        private TimeSpan _totalDuration;
        private TimeSpan _totalDurationTakeA;
        private TimeSpan _totalDurationTakeB;
        private VideoPlaybackService _videoPlaybackService;
        /// <summary>
        /// Whether playback was running when a temporary pause began, so TemporaryResume restarts
        /// only in that case; Pause and TemporaryResume clear it.
        /// </summary>
        private bool _wasPlaying;
        /// <summary>
        /// Starts linked, so both viewports follow their visibility flags until this is changed.
        /// </summary>
        private bool _isViewPortPlaybackLinked = true;
        private ViewPort _selectedViewPort;

        #endregion

        #region constructor

        /// <summary>
        /// Subscribes to the service's update and error events; Dispose(true) removes exactly these
        /// two handlers.
        /// </summary>
        public PlaybackModel(VideoPlaybackService videoPlaybackService)
        {
            _videoPlaybackService = videoPlaybackService;
            _videoPlaybackService.PlaybackUpdate += HandleVideoEvent;
            _videoPlaybackService.Error += HandleVideoError;
        }

        #endregion

        #region Events

        public event Action<TimeSpan> TimeResolutionChanged;

        public event Action<ViewPort, ITake> ActivePlaybackTakeChanged;

        public event Action<bool> PlaybackLinkedChanged;
        public event Action<double> TempoSliderValueChanged;
        /// <summary>
        /// A missing graph component gets an installation message; every other error type is logged
        /// with the error's text and shown as a generic message.
        /// </summary>
        private void HandleVideoError(IVideoError outerException)
        {
            VideoErrorEnum errorType = outerException.ErrorType;
            if (errorType == VideoErrorEnum.GraphUnavailable)
                MessageDialog.ShowErrorDialog("Installation error",
                                              "TelnoRen was unable to find a necessary component (a directshow filter).\nPlease reinstall TelnoRen or reboot if TelnoRen was just installed.");
            else
            {
                Log.Model.Error("VideoPlayBackController.HandleVideoError: " + outerException);
                MessageDialog.ShowErrorDialog("An unexpected error occured", "An unexpected error occured, please contact support");
            }
        }

        public event Action<TimeSpan, bool> VideoPlaybackUpdateGui;

        /// <summary>
        /// Dispatches service updates by kind; the meaning of value depends on type, and Undefined
        /// and RepeatRange are ignored.
        /// </summary>
        private void HandleVideoEvent(object source, PlaybackUpdateType type, object value)
        {
            switch (type)
            {
                case PlaybackUpdateType.Undefined:
                    break;
                case PlaybackUpdateType.RepeatRange:
                    break;
                // value must be a boxed TimeSpan here, since the cast unboxes it; the GUI is
                // forced to refresh.
                case PlaybackUpdateType.RepeatSlider:
                    UpdatePosition((TimeSpan) value, true);
                    break;
                // Recomputes frame time and durations, then re-reads the snapped position so the
                // GUI matches the new lengths.
                case PlaybackUpdateType.PropertiesUpdate:
                    TimeResolution = _videoPlaybackService.TimePerFrame;
                    TimeSpan timeLineADuration = TimeSpan.FromSeconds(0.0);
                    // Take A's duration is the longest of timelines 0 to 2; for example 10 s, 12 s
                    // and 8 s give 12 s. Take B scans 4 to 6 the same way.
                    for (int index = 0; index < 3; ++index)
                    {
                        TimeSpan lineDurationTimeLine = _videoPlaybackService.GraphPlaybackControl.VirtualTimeLine.GetDurationOfTimeLine(index);
                        if (lineDurationTimeLine > timeLineADuration)
                            timeLineADuration = lineDurationTimeLine;
                    }
                    TimeSpan timeLineBDuration = TimeSpan.FromSeconds(0.0);
                    for (int index = 4; index < 7; ++index)
                    {
                        TimeSpan lineDurationTimeLine = _videoPlaybackService.GraphPlaybackControl.VirtualTimeLine.GetDurationOfTimeLine(index);
                        if (lineDurationTimeLine > timeLineBDuration)
                            timeLineBDuration = lineDurationTimeLine;
                    }
                    // These two setters raise their events only on a change, while TotalDuration
                    // raises DurationChanged on every set.
                    TotalDurationTakeA = timeLineADuration;
                    TotalDurationTakeB = timeLineBDuration;
                    TotalDuration = _videoPlaybackService.Duration;
                    UpdatePosition(_videoPlaybackService.GraphPlaybackControl.PositionSnapped, true);
                    break;
                case PlaybackUpdateType.PlaybackStatus:
                    // value is unboxed as a PlaybackStatusType for this kind of update.
                    switch ((PlaybackStatusType) value)
                    {
                        // On RepeatOn, position and rate are pushed to the GUI and clip enablement
                        // is reapplied before the player is paused; State is not changed here.
                        case PlaybackStatusType.RepeatOn:
                            UpdatePosition(_videoPlaybackService.GraphPlaybackControl.PositionSnapped, true);
                            UpdateRate(_videoPlaybackService.GraphPlaybackControl.PlaybackRate, true);
                            UpdateVideoClipEnabled();
                            _videoPlaybackService.GraphPlaybackControl.Pause();
                            break;
                        case PlaybackStatusType.RepeatOff:
                        // RepeatOff and Buffering both show as Paused.
                        case PlaybackStatusType.Buffering:
                            State = PlaybackStateEnum.Paused;
                            break;
                        case PlaybackStatusType.Playback:
                            State = PlaybackStateEnum.Playing;
                            break;
                    }
                    break;
            }
        }

        public event Action<PlaybackStateEnum> StateChanged;

        /// <summary>
        /// Skips the work when the position is unchanged and no refresh is forced. PositionChanged
        /// fires on every call that gets past that check, with null mapped to zero. The GUI event
        /// and the per-take positions (read from slots 0 and 4) update only when forced. Example:
        /// two unforced calls with 5 s each raise PositionChanged once.
        /// </summary>
        private void UpdatePosition(TimeSpan? positionSnapped, bool forceUpdateGui, bool updateSlider = true)
        {
            if (positionSnapped == _currentVideoPosition && !forceUpdateGui)
                return;

            _currentVideoPosition = positionSnapped;
            _position = positionSnapped.HasValue
                        ? positionSnapped.Value
                        : TimeSpan.Zero;

            if (PositionChanged != null)
                PositionChanged(_position);

            if (forceUpdateGui)
            {
                if (VideoPlaybackUpdateGui != null)
                    VideoPlaybackUpdateGui(positionSnapped.HasValue
                                               ? positionSnapped.Value
                                               : TimeSpan.Zero, updateSlider);

                PositionTakeA = _videoPlaybackService.GraphPlaybackControl.GetClipPosition(0);
                PositionTakeB = _videoPlaybackService.GraphPlaybackControl.GetClipPosition(4);
            }
        }
        #endregion
        #region public members

        /// <summary>
        /// Raises ActivePlaybackTakeChanged for ViewPort.A on every set, even when the take is the
        /// same or null.
        /// </summary>
        public ITake ActivePlaybackTakeA
        {
            get { return _activePlaybackTakeA; }
            private set
            {
                _activePlaybackTakeA = value;
                if (ActivePlaybackTakeChanged != null)
                    ActivePlaybackTakeChanged(ViewPort.A, value);
            }
        }

        public ITake ActivePlaybackTakeB
        {
            get { return _activePlaybackTakeB; }
            private set
            {
                _activePlaybackTakeB = value;
                if (ActivePlaybackTakeChanged != null)
                    ActivePlaybackTakeChanged(ViewPort.B, value);
            }
        }

        public TimeSpan TimeResolution
        {
            get { return _timeResolution; }
            private set
            {
                _timeResolution = value;
                if (TimeResolutionChanged != null)
                    TimeResolutionChanged(value);
            }
        }

        /// <summary>
        /// Raises StateChanged on every set, including a repeat of the current state.
        /// </summary>
        public PlaybackStateEnum State
        {
            get { return _state; }
            private set
            {
                _state = value;
                if (StateChanged != null)
                    StateChanged(value);
            }
        }

        /// <summary>
        /// No event is raised when the new duration equals the stored one.
        /// </summary>
        public TimeSpan TotalDurationTakeA
        {
            get { return _totalDurationTakeA; }
            set
            {
                if (_totalDurationTakeA == value) return;
                _totalDurationTakeA = value;
                if (DurationTakeAChanged != null)
                    DurationTakeAChanged(value);
            }
        }

        public TimeSpan TotalDurationTakeB
        {
            get { return _totalDurationTakeB; }
            set
            {
                if (_totalDurationTakeB == value) return;
                _totalDurationTakeB = value;
                if (DurationTakeBChanged != null) DurationTakeBChanged(value);
            }
        }

        /// <summary>
        /// Normally set by a forced UpdatePosition from clip slot 0; an unchanged value raises no
        /// event.
        /// </summary>
        public TimeSpan PositionTakeA
        {
            get { return _positionTakeA; }
            set
            {
                if (_positionTakeA == value) return;
                _positionTakeA = value;
                if (PositionTakeAChanged != null) PositionTakeAChanged(value);
            }
        }

        public TimeSpan PositionTakeB
        {
            get { return _positionTakeB; }
            set
            {
                if (_positionTakeB == value) return;
                _positionTakeB = value;
                if (PositionTakeBChanged != null) PositionTakeBChanged(value);
            }
        }

        public TimeSpan TotalDuration
        {
            get { return _totalDuration; }
            private set
            {
                _totalDuration = value;
                if (DurationChanged != null)
                    DurationChanged(value);
            }
        }

        /// <summary>
        /// Last position taken by UpdatePosition; zero when that position was null.
        /// </summary>
        public TimeSpan Position
        {
            get { return _position; }
        }

        /// <summary>
        /// Standard dispose pattern: release subscriptions, then skip the finalizer, which would
        /// only clear the reference.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public event Action<TimeSpan> PositionChanged;

        public event Action<TimeSpan> PositionTakeAChanged;

        public event Action<TimeSpan> PositionTakeBChanged;

        public event Action<TimeSpan> DurationChanged;

        public event Action<TimeSpan> DurationTakeAChanged;

        public event Action<TimeSpan> DurationTakeBChanged;

        /// <summary>
        /// Records the rate; the slider event is raised only when forced and updateSlider is true,
        /// and a null rate is sent as 1.0.
        /// </summary>
        private void UpdateRate(double? playbackRate, bool forceUpdateGui, bool updateSlider = true)
        {
            if (playbackRate == _currentVideoRate && !forceUpdateGui)
                return;
            _currentVideoRate = playbackRate;
            if (forceUpdateGui && updateSlider && TempoSliderValueChanged != null)
                TempoSliderValueChanged(playbackRate.HasValue ? playbackRate.Value : 1.0);
        }

        /// <summary>
        /// The slider is told to move only while the service is running.
        /// </summary>
        public void ForceGuiUpdate()
        {
            if (_videoPlaybackService != null)
                UpdatePosition(_videoPlaybackService.Position, true, _videoPlaybackService.Running);
        }

        /// <summary>
        /// Clearing _wasPlaying stops a pending TemporaryResume from restarting playback after an
        /// explicit pause.
        /// </summary>
        public void Pause()
        {
            _videoPlaybackService.GraphPlaybackControl.Pause();
            _wasPlaying = false;
        }

        public void Play()
        {
            _videoPlaybackService.GraphPlaybackControl.Play();
        }

        /// <summary>
        /// Takes the same lock as TemporaryPause, TemporaryResume and GuiUpdatePositionChangeValue,
        /// then resets the GUI to zero, moving the slider too.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                if (_videoPlaybackService == null)
                    return;
                _videoPlaybackService.GraphPlaybackControl.Stop(true);
                if (VideoPlaybackUpdateGui != null)
                    VideoPlaybackUpdateGui(TimeSpan.Zero, true);
            }
        }

        /// <summary>
        /// Chooses by the service's Running flag, so a paused or stopped player both lead to Play.
        /// </summary>
        public void TogglePlay()
        {
            if (_videoPlaybackService.Running)
                Pause();
            else
                Play();
        }

        private void StartSync()
        {
            _syncing = true;
            _videoPlaybackService.GraphPlaybackControl.StartSync();
        }

        private void StopSync()
        {
            _syncing = false;
            _videoPlaybackService.GraphPlaybackControl.StopSync();
        }

        /// <summary>
        /// Writes the same sync position to all four slots of the port's block, starting at
        /// (int)port*4; a port whose value is 1 covers slots 4 to 7.
        /// </summary>
        public void SetClipSyncPosition(ViewPort port, TimeSpan position)
        {
            _videoPlaybackService.GraphPlaybackControl.SetClipSyncPosition((((int) port)*4), position);
            _videoPlaybackService.GraphPlaybackControl.SetClipSyncPosition((((int) port)*4) + 1, position);
            _videoPlaybackService.GraphPlaybackControl.SetClipSyncPosition((((int) port)*4) + 2, position);
            _videoPlaybackService.GraphPlaybackControl.SetClipSyncPosition((((int) port)*4) + 3, position);
        }

        /// <summary>
        /// Reads only the block's first slot, relying on SetClipSyncPosition keeping all four
        /// equal.
        /// </summary>
        private TimeSpan GetClipSyncPosition(ViewPort port)
        {
            return _videoPlaybackService.GraphPlaybackControl.GetClipSyncPosition((int) port*4);
        }

        /// <summary>
        /// Same four-slot pattern as SetClipSyncPosition, but for the temporary clip position.
        /// </summary>
        private void SetClipPosition(ViewPort port, TimeSpan position)
        {
            _videoPlaybackService.GraphPlaybackControl.SetClipTempPosition((((int) port)*4), position);
            _videoPlaybackService.GraphPlaybackControl.SetClipTempPosition((((int) port)*4) + 1, position);
            _videoPlaybackService.GraphPlaybackControl.SetClipTempPosition((((int) port)*4) + 2, position);
            _videoPlaybackService.GraphPlaybackControl.SetClipTempPosition((((int) port)*4) + 3, position);
        }

        public void StepFrames(int i)
        {
            _videoPlaybackService.GraphPlaybackControl.StepFrames(i);
        }

        /// <summary>
        /// Converts a percentage of the total duration into a frame count. Example: 10,000 ms with
        /// 40 ms frames gives ceil(250) = 250 frames, so i = 10 steps 25 frames and i = -10 steps
        /// -25, since the cast truncates toward zero. A zero frame time gives a step of 0.
        /// </summary>
        public void StepPercent(int i)
        {
            try
            {
                TimeSpan totalDuration = TotalDuration;
                int timeInmsec = Convert.ToInt32(totalDuration.TotalMilliseconds);
                double interv = TimeResolution.TotalMilliseconds;
                int numInterv = interv == 0.0 ? 0 : Convert.ToInt32(Math.Ceiling(timeInmsec/interv));
                int step = (int) (i/100.0*numInterv);
                _videoPlaybackService.GraphPlaybackControl.StepFrames(step);
            }
            catch (Exception)
            {
                _videoPlaybackService.GraphPlaybackControl.StepFrames(1);
            }
        }

        /// <summary>
        /// Only captures Running when no earlier pause captured it, so nested starts keep the first
        /// answer; if playback wasn't running nothing is paused.
        /// </summary>
        private void TemporaryPause()
        {
            lock (this)
            {
                if (!_wasPlaying)
                    _wasPlaying = _videoPlaybackService.Running;
                if (!_wasPlaying)
                    return;
                _videoPlaybackService.GraphPlaybackControl.Pause();
            }
        }

        /// <summary>
        /// Resumes only if the matching pause found playback running, and always clears the flag so
        /// the next pause starts fresh.
        /// </summary>
        private void TemporaryResume()
        {
            lock (this)
            {
                if (_wasPlaying)
                    _videoPlaybackService.GraphPlaybackControl.Play();
                _wasPlaying = false;
            }
        }

        /// <summary>
        /// Resumes first and then applies the rate picked during the drag, or 1.0 if none was
        /// recorded.
        /// </summary>
        public void GuiUpdateRateChangeStop()
        {
            TemporaryResume();
            _videoPlaybackService.GraphPlaybackControl.PlaybackRate = _currentVideoRate.HasValue ? _currentVideoRate.Value : 1.0;
        }

        public void GuiUpdateRateChangeStart()
        {
            TemporaryPause();
        }

        /// <summary>
        /// Only records the value: both flags are false, so no slider event fires and the player
        /// keeps its rate until the drag stops.
        /// </summary>
        public void GuiUpdateRateChangeValue(double newValue)
        {
            UpdateRate(newValue, false, false);
        }

        /// <summary>
        /// The assignment seeks the service and passes the assigned value on to UpdatePosition.
        /// This pauses the graph directly, so _wasPlaying is left as it was.
        /// </summary>
        public void BookMarkClick(TimeSpan value)
        {
            _videoPlaybackService.GraphPlaybackControl.Pause();
            UpdatePosition(_videoPlaybackService.Position = value, true, true);
        }

        /// <summary>
        /// Seeks on each drag step; meant to run between BookMarkDragStart and BookMarkDragEnd,
        /// which pause and resume around it.
        /// </summary>
        public void BookMarkDragValueChanged(TimeSpan value)
        {
            UpdatePosition(_videoPlaybackService.Position = value, true, true);
        }

        public void BookMarkDragEnd()
        {
            TemporaryResume();
        }

        public void BookMarkDragStart()
        {
            TemporaryPause();
        }

        public void GuiUpdatePositionChangeStop()
        {
            TemporaryResume();
        }

        public void GuiUpdatePositionChangeStart()
        {
            TemporaryPause();
        }

        /// <summary>
        /// value is in milliseconds (1500 gives 1.5 s); only the graph is moved here, and the
        /// model's Position is not updated by this call.
        /// </summary>
        public void GuiUpdatePositionChangeValue(double value)
        {
            lock (this)
            {
                TimeSpan fromMilliseconds = TimeSpan.FromMilliseconds(value);

                _videoPlaybackService.GraphPlaybackControl.Position = fromMilliseconds;
            }
        }

        /// <summary>
        /// Full start of the timeline at slot 0, A's first slot.
        /// </summary>
        public TimeSpan GetFullStartPositionForTakeA()
        {
            return _videoPlaybackService.GraphPlaybackControl.VirtualTimeLine.GetFullStartPositionForTimeLine(viewportA);
        }

        public TimeSpan GetFullStartPositionForTakeB()
        {
            return _videoPlaybackService.GraphPlaybackControl.VirtualTimeLine.GetFullStartPositionForTimeLine(viewportB);
        }

        /// <summary>
        /// Records the take and raises ActivePlaybackTakeChanged; video sources are attached
        /// separately through OpenVideo.
        /// </summary>
        public void OpenTakeA(ITake openedTake)
        {
            _openTakes[ViewPort.A] = openedTake;
            ActivePlaybackTakeA = _openTakes[ViewPort.A];
        }

        public void OpenTakeB(ITake openedTake)
        {
            _openTakes[ViewPort.B] = openedTake;
            ActivePlaybackTakeB = _openTakes[ViewPort.B];
        }

        /// <summary>
        /// Clears A and raises the change with null, then stops all playback, not only viewport A.
        /// </summary>
        public void CloseTakeA()
        {
            _openTakes[ViewPort.A] = null;
            ActivePlaybackTakeA = null;
            Stop();
        }

        public void CloseTakeB()
        {
            _openTakes[ViewPort.B] = null;
            ActivePlaybackTakeB = null;
            Stop();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Drops the service reference; when disposing it also removes the event subscriptions made
        /// in the constructor. Stop and ForceGuiUpdate return early afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _videoPlaybackService != null)
            {
                _videoPlaybackService.PlaybackUpdate -= HandleVideoEvent;
                _videoPlaybackService.Error -= HandleVideoError;
            }
            _videoPlaybackService = null;
        }

        ~PlaybackModel()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Every set reapplies clip enablement, even when the same viewport is chosen again.
        /// </summary>
        public ViewPort SelectedViewPort
        {
            get { return _selectedViewPort; }
            set
            {
                _selectedViewPort = value;
                UpdateVideoClipEnabled();
            }
        }

        /// <summary>
        /// Reapplies clip enablement before PlaybackLinkedChanged fires, so handlers see the player
        /// already updated.
        /// </summary>
        public bool IsViewPortPlaybackLinked {
            get { return _isViewPortPlaybackLinked; }
            set
            {
                _isViewPortPlaybackLinked = value;
                UpdateVideoClipEnabled();
                if (PlaybackLinkedChanged != null) 
                    PlaybackLinkedChanged(value);
            }
        }

        /// <summary>
        /// Unlinked, only the selected viewport is enabled and visibility flags are ignored;
        /// linked, each viewport follows its visibility flag. The map covers all eight slots, four
        /// per viewport, and is sent with the selected viewport's current position. Example:
        /// linked, A visible, B hidden gives slots 0–3 true and 4–7 false.
        /// </summary>
        public void UpdateVideoClipEnabled()
        {
            bool aportvisible;
            bool bportvisible;
            if (!IsViewPortPlaybackLinked)
            {
                aportvisible = SelectedViewPort == ViewPort.A;
                bportvisible = SelectedViewPort == ViewPort.B;
            }
            else
            {
                aportvisible = GetViewPortShouldBeEnabled(ViewPort.A);
                bportvisible = GetViewPortShouldBeEnabled(ViewPort.B);
            }

            TimeSpan o_position = TimeSpan.Zero;
            if (SelectedViewPort == ViewPort.A)
                o_position = PositionTakeA;
            else
                o_position = PositionTakeB;

            _videoPlaybackService.GraphPlaybackControl.SetVideoClipEnabled(new Dictionary<int, bool>
{
    { 0, aportvisible }, { 1, aportvisible }, { 2, aportvisible }, { 3, aportvisible },
    { 4, bportvisible }, { 5, bportvisible }, { 6, bportvisible }, { 7, bportvisible }
}, o_position);
        }

        /// <summary>
        /// Linked, the visibility flag decides; otherwise the viewport must also be the selected
        /// one.
        /// </summary>
        private bool GetViewPortShouldBeEnabled(ViewPort viewPort)
        {
            bool shouldbeEnabled;

            if (IsViewPortPlaybackLinked)
            {
                shouldbeEnabled = _viewPortVisible[viewPort];
            }
            else
                shouldbeEnabled = SelectedViewPort == viewPort && _viewPortVisible[viewPort];

            return shouldbeEnabled;
        }

        /// <summary>
        /// Stores the flag and reapplies enablement at once; a key other than A or B would be added
        /// as a new entry.
        /// </summary>
        public void SetViewPortVisible(ViewPort viewport, bool visible)
        {
            _viewPortVisible[viewport] = visible;
            UpdateVideoClipEnabled();
        }

        /// <summary>
        /// Passes one slot's enabled flag straight to the player, without touching
        /// _viewPortVisible.
        /// </summary>
        public void SetVideoClipEnabled(int positionTag, bool visible)
        {
            _videoPlaybackService.GraphPlaybackControl.SetVideoClipEnabled(positionTag, visible);
        }

        /// <summary>
        /// Attaches the display endpoint to slot pos and then the source.
        /// </summary>
        public void OpenVideo(int pos, VideoSource videoSource, IVideoEndpoint videoImageControl)
        {
            _videoPlaybackService.GraphPlaybackControl.SetVideoWindow(pos, videoImageControl);
            _videoPlaybackService.GraphPlaybackControl.SetVideoSource(pos, videoSource);
        }

        /// <summary>
        /// Detaches the endpoint from the slot before closing its source, the reverse of OpenVideo.
        /// </summary>
        public void CloseVideo(int positionTag, IVideoEndpoint videoImageControl)
        {
            _videoPlaybackService.GraphPlaybackControl.RemoveVideoWindow(positionTag, videoImageControl);
            _videoPlaybackService.GraphPlaybackControl.CloseVideoSource(positionTag);
        }
    }
}
