/*
 * Drives the swing-capture step of a DV tape import. It finds a MiniDV camera and builds a tape
 * control graph that renders into the supplied video element. The user can then play, pause, stop
 * and wind the tape and mark impact times, and each mark appends the current tape position to the
 * list handed in by the caller. Becoming the current page builds the graph, pauses it and starts a
 * 100 ms timer. Leaving the page stops the timer and the tape and disposes the graph. Each tick
 * updates the position display and sets ImpactButtonChecked once the tape is far enough past the
 * last mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Timers;
using Timer = System.Timers.Timer;
using TelnoRen.Collect.Common.Plugins.Video;
using TelnoRen.Common.Commands;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Math;
using TelnoRen.Video;
using TelnoRen.Video.Common.Constants;
using TelnoRen.Video.DirectShow;
using TelnoRen.Video.DirectShow.Graph.DVTape;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.ViewModel.Wizards.ImportDV
{
    public class ImportDVStep3VM : WizardStepBaseVM
    {
        private readonly VideoSourceConnectivityService _videoSourceConnectivityService;
        /// <summary>
        /// Shared with the caller: Impact appends to it, and the timer treats its last entry as the
        /// latest mark.
        /// </summary>
        private readonly List<TimeSpan> _spans;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the property changes made
        /// by TimeUpdateTimerElapsed arrive off the UI thread.
        /// </summary>
        private readonly Timer _timeUpdateTimer;

        /// <summary>
        /// Recreated by SetupVideoStream once both the video element and the source are set, and
        /// disposed by ResetVideoStream; every command checks it and its Worker for null first.
        /// </summary>
        private DVTapeControl _dvTapeControl;
        private DelegateCommand _fastForwardCommand;
        private DelegateCommand _fastRewindCommand;
        private bool _isFastForwarding;
        private bool _isFastRewinding;
        private bool _isPaused;
        private bool _isPlaying;
        private bool _isStopped;
        private DelegateCommand _pauseCommand;
        private int _playbackPosition;
        private string _playbackPositionText;
        /// <summary>
        /// Guards _requests. RequestState holds this lock while calling HandleRequests, which takes
        /// it again; this works because C# locks are re-entrant on the same thread.
        /// </summary>
        private readonly object _pendingSync = new object();
        private readonly Queue<PlaybackState> _requests = new Queue<PlaybackState>();
        /// <summary>
        /// The last activated state; IsPlayingPictures and HandleRequests compare against it, while
        /// the Is* flags mirror it for binding.
        /// </summary>
        private PlaybackState _playbackState;
        private DelegateCommand _playCommand;
        private DelegateCommand _playPauseCommand;
        private DelegateCommand _stopCommand;
        private TimeSpan _tapeDuration;
        private IVideoEndpoint _videoElement;
        private VideoSourceDirectShow _videoSource;
        private bool _impactButtonChecked;
        /// <summary>
        /// The Impact button is only set checked once the tape is more than this far past the
        /// previous mark.
        /// </summary>
        private static readonly TimeSpan MaxTimeBetweenSwings = new TimeSpan(0, 0, 0, 3);
        private DelegateCommand _impactCommand;

        public ImportDVStep3VM(VideoSourceConnectivityService videoSourceConnectivityService, List<TimeSpan> spans)
        {
            _videoSourceConnectivityService = videoSourceConnectivityService;
            _spans = spans;
            Header = "Capture Swings";
            DisplayName = Header;
            InstructionTitle = "Play the video and click the 'Impact' button each time a ball impact occurs";
            PlaybackPositionText = "00:00:00";
            // Default tape length and the denominator in SetPlaybackPosition, so a position of 15
            // minutes shows as 25.
            TapeDuration = TimeSpan.FromMinutes(60);
            _playbackState = PlaybackState.Stopped;

            IsCurrentPageChanged += MyIsCurrentPageChanged;

            // The 100 ms interval is set here, but the timer does not start until the page becomes
            // current.
            _timeUpdateTimer = new Timer(100);
            _timeUpdateTimer.Elapsed += TimeUpdateTimerElapsed;
        }

        public IVideoEndpoint VideoElement
        {
            get
            {
                return _videoElement;
            }
            set
            {
                // Assigning the same element does nothing. A new element rebuilds the graph, which
                // only happens once a source is also set.
                if (_videoElement == value) return;
                SetValue(ref _videoElement, value);
                SetupVideoStream();
            }
        }

        public VideoSourceDirectShow VideoSource
        {
            get
            {
                return _videoSource;
            }
            set
            {
                SetValue(ref _videoSource, value);
                // Unlike VideoElement, reassigning the same source still rebuilds the graph.
                SetupVideoStream();
            }
        }

        public bool ImpactButtonChecked
        {
            get
            {
                return _impactButtonChecked;
            }
            set
            {
                if (_impactButtonChecked == value) return;
                SetValue(ref _impactButtonChecked, value);
            }
        }

        public int PlaybackPosition
        {
            get
            {
                return _playbackPosition;
            }
            set
            {
                SetValue(ref _playbackPosition, value);
            }
        }

        public string PlaybackPositionText
        {
            get
            {
                return _playbackPositionText;
            }
            set
            {
                if (_playbackPositionText == value) return;
                SetValue(ref _playbackPositionText, value);
            }
        }

        public TimeSpan TapeDuration
        {
            get
            {
                return _tapeDuration;
            }
            set
            {
                if (_tapeDuration == value) return;
                SetValue(ref _tapeDuration, value);
            }
        }

        public bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                if (_isPlaying == value) return;
                SetValue(ref _isPlaying, value);
            }
        }

        public bool IsPaused
        {
            get
            {
                return _isPaused;
            }
            set
            {
                if (_isPaused == value) return;
                SetValue(ref _isPaused, value);
            }
        }

        public bool IsStopped
        {
            get
            {
                return _isStopped;
            }
            set
            {
                if (_isStopped == value) return;
                SetValue(ref _isStopped, value);
            }
        }

        public bool IsFastForwarding
        {
            get
            {
                return _isFastForwarding;
            }
            set
            {
                if (_isFastForwarding == value) return;
                SetValue(ref _isFastForwarding, value);
            }
        }

        public bool IsFastRewinding
        {
            get
            {
                return _isFastRewinding;
            }
            set
            {
                if (_isFastRewinding == value) return;
                SetValue(ref _isFastRewinding, value);
            }
        }

        public ICommand ImpactCommand
        {
            get
            {
                return _impactCommand ?? (_impactCommand = new DelegateCommand(Impact));
            }
        }

        public ICommand PlayCommand
        {
            get
            {
                return _playCommand ?? (_playCommand = new DelegateCommand(Play));
            }
        }

        public ICommand PauseCommand
        {
            get
            {
                return _pauseCommand ?? (_pauseCommand = new DelegateCommand(Pause));
            }
        }

        public ICommand PlayPauseCommand
        {
            get
            {
                return _playPauseCommand ?? (_playPauseCommand = new DelegateCommand(PlayPause));
            }
        }

        public ICommand StopCommand
        {
            get
            {
                return _stopCommand ?? (_stopCommand = new DelegateCommand(Stop));
            }
        }

        public ICommand FastRewindCommand
        {
            get
            {
                return _fastRewindCommand ?? (_fastRewindCommand = new DelegateCommand(FastRewind));
            }
        }

        public ICommand FastForwardCommand
        {
            get
            {
                return _fastForwardCommand ?? (_fastForwardCommand = new DelegateCommand(FastForward));
            }
        }

        /// <summary>
        /// True for states in which pictures are shown. In those states the wind commands use
        /// picture-speed playback instead of winding the tape.
        /// </summary>
        private bool IsPlayingPictures
        {
            get
            {
                switch (_playbackState)
                {
                    case PlaybackState.Play:
                    case PlaybackState.Pause:
                    case PlaybackState.FastForwardPictures:
                    case PlaybackState.FastRewindPictures:
                        return true;
                    default:
                        return false;
                }
            }
        }

        private bool IsReadyForRequest
        {
            get
            {
                return true;
            }
        }

        private void PlayPause()
        {
            // Toggles on the stored state only: Play leads to a pause, and every other state,
            // including Pause, Stopped and winding, starts playback.
            bool isPlaying = (_playbackState == PlaybackState.Play);
            if (isPlaying)
                Pause();
            else
                Play();
        }

        private void Play()
        {
            if (_dvTapeControl == null || _dvTapeControl.Worker == null) return;
            // RequestState runs before ActivateState, so HandleRequests compares the request
            // against the previous state and skips its worker call when the tape was already
            // playing.
            RequestState(PlaybackState.Play);
            ActivateState(PlaybackState.Play);
            _dvTapeControl.Worker.DVPlay();
        }

        private void Pause()
        {
            if (_dvTapeControl == null || _dvTapeControl.Worker == null) return;
            ActivateState(PlaybackState.Pause);
            _dvTapeControl.Worker.DVPause();
        }

        private void Stop()
        {
            if (_dvTapeControl == null || _dvTapeControl.Worker == null) return;
            ActivateState(PlaybackState.Stopped);
            _dvTapeControl.Worker.DVStop();
        }

        private void FastForward()
        {
            if (_dvTapeControl == null || _dvTapeControl.Worker == null) return;
            // Repeated presses while the tape is winding are ignored. While pictures are shown the
            // command switches to picture fast forward; otherwise it winds the tape.
            if (_playbackState == PlaybackState.FastForwardTape)
                return;
            if (IsPlayingPictures)
            {
                ActivateState(PlaybackState.FastForwardPictures);
                _dvTapeControl.Worker.DVPlayFastForward();
            }
            else
            {
                ActivateState(PlaybackState.FastForwardTape);
                _dvTapeControl.Worker.DVFastForward();
            }
        }

        private void FastRewind()
        {
            if (_dvTapeControl == null || _dvTapeControl.Worker == null)
                return;
            if (IsPlayingPictures)
            {
                ActivateState(PlaybackState.FastRewindPictures);
                _dvTapeControl.Worker.DVPlayFastRewind();
            }
            else
            {
                ActivateState(PlaybackState.FastRewindTape);
                _dvTapeControl.Worker.DVFastRewind();
            }
        }

        /// <summary>
        /// Only the newest request survives: any pending ones are dropped before it is queued, and
        /// it is handled at once.
        /// </summary>
        private void RequestState(PlaybackState state)
        {
            lock (_pendingSync)
            {
                if (_requests.Count == 0)
                {
                    _requests.Enqueue(state);
                    HandleRequests();

                }
                else
                {
                    _requests.Clear();
                    _requests.Enqueue(state);
                    HandleRequests();
                }
            }
        }

        private void HandleRequests()
        {
            lock (_pendingSync)
            {
                if (_requests.Count == 0) return;
                if (!IsReadyForRequest) return;
                PlaybackState request = _requests.Dequeue();
                // A request for the state that is already active is dropped without touching the
                // tape.
                if (request == _playbackState) return;
                PerformRequest(request);
            }
        }

        /// <summary>
        /// Maps each state to its worker call; a state with no branch is ignored without error.
        /// </summary>
        private void PerformRequest(PlaybackState request)
        {
            if (request == PlaybackState.FastForwardTape)
                _dvTapeControl.Worker.DVFastForward();
            else if (request == PlaybackState.FastRewindTape)
                _dvTapeControl.Worker.DVFastRewind();
            else if (request == PlaybackState.Pause)
                _dvTapeControl.Worker.DVPause();
            else if (request == PlaybackState.Play)
                _dvTapeControl.Worker.DVPlay();
            else if (request == PlaybackState.FastForwardPictures)
                _dvTapeControl.Worker.DVPlayFastForward();
            else if (request == PlaybackState.FastRewindPictures)
                _dvTapeControl.Worker.DVPlayFastRewind();
            else if (request == PlaybackState.Stopped)
                _dvTapeControl.Worker.DVStop();
        }

        private void ActivateState(PlaybackState state)
        {
            // The stored state changes first, then all five flags are cleared so that exactly one
            // ends up true. An unlisted state throws after the flags are cleared, which leaves
            // none of them set.
            _playbackState = state;
            ClearStates();
            if (state == PlaybackState.Play)
                IsPlaying = true;
            else if (state == PlaybackState.Pause)
                IsPaused = true;
            else if (state == PlaybackState.Stopped)
                IsStopped = true;
            else if (state == PlaybackState.FastForwardPictures || state == PlaybackState.FastForwardTape)
                IsFastForwarding = true;
            else if (state == PlaybackState.FastRewindPictures || state == PlaybackState.FastRewindTape)
                IsFastRewinding = true;
            else
                throw new NotSupportedException("PlaybackState");
        }

        private void ClearStates()
        {
            IsPlaying = false;
            IsStopped = false;
            IsFastForwarding = false;
            IsFastRewinding = false;
            IsPaused = false;
        }

        private void MyIsCurrentPageChanged()
        {
            if (IsCurrentPage)
                Activate();
            else
                Deactivate();
        }

        private void Activate()
        {
            Log.VM.Debug("Activating video stream");
            // A source is looked up only once and kept across activations, while the graph is
            // rebuilt on each activation and left paused before the timer starts.
            if (VideoSource == null)
                VideoSource = GetVideoSource();
            ResetVideoStream();
            SetupVideoStream();
            Pause();

            _timeUpdateTimer.Start();
        }

        private void Deactivate()
        {
            Log.VM.Debug("Deactivating video stream");
            // The timer stops first, so no new tick queries the graph while it is being stopped
            // and disposed.
            _timeUpdateTimer.Stop();
            Stop();
            ResetVideoStream();
        }

        private void TimeUpdateTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Names the pool thread once for debugging. Pool threads are reused, so later ticks
            // may find the thread already named.
            if (System.Threading.Thread.CurrentThread.Name == null)
                System.Threading.Thread.CurrentThread.Name = "ImportDVStep3VM timer";
            // Position and button updates happen only while playing; when the tape is paused or
            // winding, the display keeps its last values.
            if (_dvTapeControl != null && _dvTapeControl.Worker != null && _isPlaying)
            {
                SetPlaybackPosition(_dvTapeControl.Worker.DVGetTime());
                if (_spans != null && _spans.Count > 0)
                {
                    // With the last mark at 1:10, a tape position of 1:12 is only 2 s past it and
                    // leaves the button unchecked, while 1:14 is 4 s past and checks it.
                    ImpactButtonChecked = _dvTapeControl.Worker.TapePosition - MaxTimeBetweenSwings > _spans[_spans.Count - 1];
                }
                else
                {
                    // With no marks yet, or no list at all, the first impact can be marked at any
                    // time.
                    ImpactButtonChecked = true;
                }
            }
        }

        private void SetPlaybackPosition(TimeSpan time)
        {
            // Percentage of TapeDuration, clamped to 0..100 and truncated by the int cast: 15
            // minutes of 60 gives 25, and 75 minutes gives 100. The text uses the hour, minute and
            // second components, for example 01:05:09.
            PlaybackPosition = (int)MathUtils.Clamp(0, time.TotalMinutes / TapeDuration.TotalMinutes * 100, 100);
            PlaybackPositionText = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
        }

        /// <summary>
        /// Takes the first camera reported as MiniDV and casts it to the DirectShow source type. It
        /// returns null when there is none, and SetupVideoStream then does nothing.
        /// </summary>
        private VideoSourceDirectShow GetVideoSource()
        {
            DirectX.Capture.Filters filters = new DirectX.Capture.Filters();
            IEnumerable<VideoSourceDirectShow> videoSources = from a in _videoSourceConnectivityService.Cameras()
                                                              where a.Type == VideoSourceType.MiniDV
                                                              select (VideoSourceDirectShow)a;
            if (videoSources.Count() == 0)
                return null;
            return videoSources.First();
        }

        private void SetupVideoStream()
        {
            if (VideoElement == null || VideoSource == null)
                return;
            // Any previous graph is disposed before the new one is built, so only one tape control
            // exists at a time.
            ResetVideoStream();
            _dvTapeControl = new DVTapeControl();
            IGraphDVTape graphDVTape = _dvTapeControl.Worker;
            graphDVTape.SetVideoSource(VideoSource);
            graphDVTape.SetVideoWindow(VideoSource, VideoElement);
        }

        private void ResetVideoStream()
        {
            DisposeUtils.Dispose(ref _dvTapeControl);
        }

        private void Impact()
        {
            // Does nothing without a tape graph. Impacts are appended in the order the button is
            // pressed.
            if (_dvTapeControl == null || _dvTapeControl.Worker == null) return;
            // The mark is the worker's TapePosition, not the DVGetTime value shown in
            // PlaybackPositionText.
            TimeSpan time = _dvTapeControl.Worker.TapePosition;
            _spans.Add(time);
            Log.VM.Debug("Import impact at: " + time);
        }

        public override void Dispose()
        {
            Log.VM.Debug("Disposing DV import step 3.");
            // Deactivate already disposes the graph. Clearing VideoSource and VideoElement
            // afterwards calls SetupVideoStream, which returns early because one of them is now
            // null.
            Deactivate();
            DisposeUtils.Dispose(ref _dvTapeControl);
            VideoSource = null;
            VideoElement = null;
        }
    }
}
