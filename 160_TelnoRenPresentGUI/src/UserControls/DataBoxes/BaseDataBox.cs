/*
 * Base user control for data panes that follow recorded video playback. Bind attaches the pane to
 * a view mode and viewport, takes the workspace and analysis singletons, syncs to the current
 * system state, and subscribes to state, analysis and playback events. Unbind removes most of
 * those subscriptions again. When the state, size or analysis changes, Refresh resets the pane; in
 * Playback state it also prepares playback and pushes the current position. Playback positions and
 * phase timings are shifted by DataSyncOffset so that analysis time lines up with the video.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Common;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Analysis.Managers;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.State;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes {
    /// <summary>
    ///   Base class for all non-live data boxes
    /// </summary>
    public partial class BaseDataBox : UserControl, IDataBox {
        #region Public Properties, Methods, Constructor

            /// <summary>
            /// Slides the original analysis to match the start of the video playback (for B-takes)
            /// </summary>
            protected TimeSpan DataSyncOffset {
                get {
                    if (CurrentTakeAnalysis == null) return TimeSpan.Zero;
                    // Example: a capture keeping 2 s before impact, with an analysis whose impact
                    // key point is at 1.5 s, gives an offset of 0.5 s. That offset is added to
                    // every playback position. Without an analysis the offset is zero.
                    return SettingsModel.Instance.Capture.TakeDurationBeforeImpact - CurrentTakeAnalysis.KeyPoints.Impact;
                }
            }

            public UserControl Control { get { return this; } }
            public DataBoxType DataBoxType { get; set; }
            /// <summary>
            ///   Indicates if box offers a live option. False means the box doesn't support live data playback.
            /// </summary>
            public bool SupportsLive { get { return false; } }
            public ViewPort ViewPort { get; protected set; }
            public ViewMode ViewMode { get; protected set; }
            /// <summary>
            ///  If subclasses don't have a graph, use null
            /// </summary>
            public virtual Grid GraphPage { get { return null; } }

            public void Bind(ViewMode ownerParent, ViewPort owner) {
                ViewPort = owner;
                ViewMode = ownerParent;
                WorkState = StateModel.Instance.Workspace;
                AnalysisModel = AnalysisModel.Instance;

                if (StateModel.Instance != null && WorkState == null) {
                    throw new Exception("StateModel.Instance.Workspace = null");
                }
                if (AnalysisModel == null) {
                    throw new Exception("AnalysisModel.Instance = null");
                }

                // At first the analysis is taken unshifted from the model; only
                // BaseTakeAnalysisChanged produces a phase-shifted clone.
                CurrentTakeAnalysis = AnalysisModel.WorkAnalysis[ViewPort];

                // Runs the state handler once so the pane matches the current state before any
                // change event arrives.
                BaseSystemStateChanged(WorkState.SystemState, WorkState.PreviousState);

                WorkState.SystemStateChanged += BaseSystemStateChanged;
                AnalysisModel.WorkAnalysis.TakeAnalysisChanged += BaseTakeAnalysisChanged;
                // Called whatever the state. The state handler above may already have bound, and
                // the _boundToPlayback flag turns a repeat call into a no-op.
                BindToPlayback();
                // A full refresh is put off until the control is loaded and laid out.
                Control.Loaded += ControlLoaded;
                SizeChanged += DataBox_SizeChanged;
            }
            
            public virtual void Unbind() {
                // A pane that was never bound, or is already unbound, has no workspace, so the
                // call does nothing.
                if (WorkState == null) return;

                WorkState.SystemStateChanged -= BaseSystemStateChanged;
                AnalysisModel.WorkAnalysis.TakeAnalysisChanged -= BaseTakeAnalysisChanged;
                UnbindToPlayback();
                Control.Loaded -= ControlLoaded;
                // Clearing WorkState makes later state and refresh callbacks skip all playback
                // logic.
                WorkState = null;
            }
        #endregion
        
        #region Events
            private void DataBox_SizeChanged(object sender, SizeChangedEventArgs e) {
                Refresh();
            }

            protected virtual void BaseTakeAnalysisChanged(ViewPort _viewPort, SwingAnalysis analysis) {
                if (_viewPort == ViewPort) {
                    if (AnalysisModel == null || AnalysisModel.WorkAnalysis == null || AnalysisModel.WorkAnalysis[ViewPort] == null)
                        return;

                    // Works on a clone so that sliding phase timings leaves the analysis shared
                    // through the model unchanged.
                    var shifted = AnalysisModel.WorkAnalysis[ViewPort].Clone();
                    foreach (SwingPhases sp in Enum.GetValues(typeof(SwingPhases))) {
                        if (shifted.PhaseInfo.ContainsKey(sp)) {
                            var ti = shifted.PhaseInfo[sp];
                            ti.Slide(DataSyncOffset);
                            // Writes the slid value back into the clone's dictionary, keeping the
                            // result whether the indexer returned a copy or a reference.
                            shifted.PhaseInfo[sp] = ti;
                        }
                    }
                    CurrentTakeAnalysis = shifted;
                    // Re-runs the state handler so the pane refreshes with the shifted analysis.
                    BaseSystemStateChanged(WorkState.SystemState, WorkState.PreviousState);
                }
            }


            protected virtual void BaseSystemStateChanged(SystemStateEnum currentState, SystemStateEnum previousState) {
                // Refresh runs before rebinding, so the pane is redrawn even when the state has
                // left Playback.
                Refresh();
               
                if (WorkState != null) {
                    if (WorkState.SystemState == SystemStateEnum.Playback) {
                        if (CurrentTakeAnalysis != null) {
                            // Playback events are attached only when there is an analysis to show.
                            BindToPlayback();
                        }
                    } else {
                        UnbindToPlayback();
                    }
                }
            }
            protected virtual void Refresh() {
                Reset();

                if (WorkState != null && WorkState.SystemState == SystemStateEnum.Playback) {
                    // The forced update skips the unchanged-position check, so the pane redraws at
                    // the current position straight after a reset.
                    BasePreparePlayback();
                    BasePlaybackPositionChanged(CurrentPlaybackPosition(), true, ViewPort);
                }
            }

            private void BasePreparePlayback() {
                if (!IsDataOK())
                    return;

                PreparePlayback();
            }

            private void ControlLoaded(object sender, RoutedEventArgs e) {
                // guarantee we're only run once
                Control.Loaded -= ControlLoaded;

                Refresh();
            }
        #endregion

        #region Playback

            private void BindToPlayback() {
                if (!_boundToPlayback) {
                    if (WorkState != null) {
                        WorkState.PlaybackPositionChanged += BasePlaybackPositionChanged;
                        // UnbindToPlayback does not remove this anonymous handler, so
                        // TotalDuration keeps tracking the viewport's take duration after
                        // unbinding.
                        WorkState.TakeDurationChanged += (timeSpan, viewPort) => {
                            if (viewPort == ViewPort) {
                                TotalDuration = timeSpan;
                            }
                        };
                    }
                    // Set even without a workspace, so a later call will not subscribe until
                    // UnbindToPlayback clears it.
                    _boundToPlayback = true;
                }
            }

            protected TimeSpan TotalDuration { get; set; }

            private void UnbindToPlayback() {
                if (_boundToPlayback) {
                    if (WorkState != null) {
                        WorkState.PlaybackPositionChanged -= BasePlaybackPositionChanged;
                    }
                    _boundToPlayback = false;
                }
            }

            private void BasePlaybackPositionChanged(TimeSpan timeMilliseconds, ViewPort viewPort) {
                BasePlaybackPositionChanged(timeMilliseconds, false, viewPort);
            }

            private void BasePlaybackPositionChanged(TimeSpan time, bool forceUpdate, ViewPort port) {
                // The event's time argument is ignored; the position is recomputed from the
                // workspace with the sync offset applied.
                var position = CurrentPlaybackPosition();

                // Don't bother updating if we don't get good data, or it's the same shit we just saw.
                if (!IsDataOK())
                    return;

                // skip if we're in one view mode and we get an event for another.  yucky, hard to predict timing...
                if (!forceUpdate && position == _lastPlaybackPosition) {
                    // Example: two events that both resolve to 1.2 s redraw once, while a forced
                    // update at 1.2 s redraws again.
                    return;
                }
                // A pane belonging to a view mode other than the current one ignores the event.
                if (ViewMode != StateModel.Instance.Workspace.CurrentViewMode) return;

                if (port == ViewPort) {
                    // The subclass is notified, and the position recorded, only when the pane's
                    // own viewport has an active playback take.
                    if (ViewPort == ViewPort.A && StateModel.Instance.Workspace.ActivePlaybackTakeA != null) {
                        PlaybackPositionChanged(position);
                        _lastPlaybackPosition = position;
                    }
                    if (ViewPort == ViewPort.B && StateModel.Instance.Workspace.ActivePlaybackTakeB != null) {
                        PlaybackPositionChanged(position);
                        _lastPlaybackPosition = position;
                    }
                }
            }

            protected TimeSpan CurrentPlaybackPosition() {
                // Example: PlaybackPositionA of 0.8 s with a 0.5 s offset gives 1.3 s. Any
                // viewport other than B reads position A.
                return ViewPort == ViewPort.B ? WorkState.PlaybackPositionB + DataSyncOffset : WorkState.PlaybackPositionA + DataSyncOffset;
            }
        #endregion
        #region Private Data
            protected WorkState WorkState { get; private set; }
            protected AnalysisModel AnalysisModel { get; private set; }
            protected SwingAnalysis CurrentTakeAnalysis { get; private set; }

            protected UpdatesPerSecond PlaybackUpdates;
            private TimeSpan _lastPlaybackPosition;
            private bool _boundToPlayback;
        #endregion
        #region Constructor
            public BaseDataBox() {
                PlaybackUpdates = new UpdatesPerSecond(1);
                PlaybackUpdates.Elapsed += PlaybackUpdates_Elapsed;
            }

            private void PlaybackUpdates_Elapsed() {
                // Logs the measured playback update rate, rounded to one decimal, each time the
                // counter elapses.
                Log.Debug("Data box [" + Name + "] updates per second: " + Math.Round(PlaybackUpdates.PerSecond, 1));
            }
        #endregion
    }
}
