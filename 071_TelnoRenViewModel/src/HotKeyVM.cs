/*
 * Turns keyboard presses and mouse-wheel turns into application actions: switching between
 * playback and capture, changing analysis view modes, stepping and changing playback speed,
 * bookmarks, drawing and motion-capture tools, and cycling saved layouts. The constructor builds a
 * fixed table of key bindings in global, playback and capture lists. It also caches the latest
 * capture state, active capture take and multi-station flag from observables, and subscribes to
 * the key-down stream. On each press the key is matched against the global list plus the list for
 * the current system state, and the first matching entry whose guard passes runs, optionally
 * followed by a toast. Many actions reach the rest of the program through messenger messages or
 * through the playback service chosen for the current state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core.Playback;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Model.Capture.Trigger;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.HotKeys;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;

namespace TelnoRen.ViewModel
{
    public class HotKeyVM : ReactiveObject, IHotKeyVM
    {
        /// <summary>
        /// Holds every subscription made in the constructor so that Dispose can end them together.
        /// </summary>
        private readonly DisposableGroup _cd = new();
        /// <summary>
        /// The binding table built once by GetHotkeys. HandleKeyDown, HandleSpace and HandleEnter
        /// read it after construction.
        /// </summary>
        private readonly HotkeyConfig _hotkeys;
        /// <summary>
        /// Base toast settings for hotkey feedback. HandleKeyDown copies them with a per-key Text,
        /// so this instance is never changed.
        /// </summary>
        private readonly ToastOptions _hotkeyToastOptions;
        private readonly IPlaybackModel _playbackModel;
        private readonly IToolsVM _tools;
        private readonly ManualTriggerModel _manualTriggerModel;
        private readonly ObservableCollection<IViewModeEntryVM> _viewModes;
        private readonly IWorkModel _workModel;
        private bool _isDisposed;
        /// <summary>
        /// Created on first access of MouseWheel and reused after that.
        /// </summary>
        private ICommand _mouseWheelCommand;
        /// <summary>
        /// Last value pushed by the capture model's state stream. HandleSpace uses it to choose
        /// between triggering a capture and play/pause.
        /// </summary>
        private CaptureModelState _captureModelState;
        /// <summary>
        /// Take-gather model of the most recent active capture, or null when there is none. It
        /// supplies the replay player used in capture mode.
        /// </summary>
        private ITakeGatherModel _activeGatherModel;
        private readonly ISystemStateModel _systemStateModel;
        private readonly IToastVM _toastVM;
        private readonly IMultiViewVM _multiView;
        private readonly IAnalysisCaptureVM _analysisCapture;
        private readonly IStackVM _stackVM;
        private readonly IMotionCaptureToolsMenuVM _motionCaptureToolsMenuVM;
        private readonly IActiveStudentService _activeStudentService;
        private readonly ILayoutFavoritesVM _layoutFavoritesVM;
        private readonly IStationModel _stationModel;
        /// <summary>
        /// Cached multi-station flag, read by the Shift+F7 guard instead of querying the station
        /// model on each press.
        /// </summary>
        private bool _isMultiStationMode;

        /// <summary>
        /// Only manualTriggerModel and systemStateModel are null-checked here. The view-mode
        /// collection is taken from multiView at once, so multiView must not be null either.
        /// </summary>
        public HotKeyVM(IWorkModel workModel, ICaptureModel captureModel, IActiveCaptureModel activeCaptureModel, IPlaybackModel playbackModel, IToolsVM tools, ManualTriggerModel manualTriggerModel, ISystemStateModel systemStateModel, IMultiViewVM multiView, IToastVM toastVM, IAnalysisCaptureVM analysisCapture, IStackVM stackVM, IMotionCaptureToolsMenuVM motionCaptureToolsMenuVM, IActiveStudentService activeStudentService, ILayoutFavoritesVM layoutFavoritesVM, IStationModel stationModel, HotKeyService hotKeyService)
        {
            _workModel = workModel;
            _playbackModel = playbackModel;
            _tools = tools;
            _manualTriggerModel = manualTriggerModel ?? throw new ArgumentNullException(nameof(manualTriggerModel));
            _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
            _multiView = multiView;
            _toastVM = toastVM;
            _analysisCapture = analysisCapture;
            _stackVM = stackVM;
            _motionCaptureToolsMenuVM = motionCaptureToolsMenuVM;
            _viewModes = multiView.AnalysisViewModes;
            _activeStudentService = activeStudentService;
            _layoutFavoritesVM = layoutFavoritesVM;
            _stationModel = stationModel;

            // The table must exist before the KeyDown subscription below, because HandleKeyDown
            // reads it on the first press. The binding lambdas read fields only when invoked, so
            // their order relative to the other assignments does not matter.
            _hotkeys = GetHotkeys();
            HotKeysEnabled = true;

            _hotkeyToastOptions = new ToastOptions
            {
                HideOnClick = true,
                IsCloseButtonVisible = false,
                Duration = 3.s()
            };

            // Every key press from the service is routed to HandleKeyDown for as long as _cd is
            // not disposed.
            _cd.Add(hotKeyService.KeyDown.Subscribe(HandleKeyDown));
            // The three cached fields keep their default values (default state, null gather model,
            // false) until their observables emit.
            _cd.Add(captureModel.CurrentState.Subscribe(v => { _captureModelState = v; }));
            _cd.Add(activeCaptureModel.LatestActiveCapture.Subscribe(v => { _activeGatherModel = v?.TakeGatherModel; }));
            _cd.Add(stationModel.IsMultiStationMode.Subscribe(v => { _isMultiStationMode = v; }));
        }

        public event Action ShowSwitchStudentOrGroupDropdownEvent;

        /// <summary>
        /// A getter-only property set to true in the constructor and not reassigned in this class,
        /// so the checks on it in the handlers pass.
        /// </summary>
        public bool HotKeysEnabled { get; }

        /// <summary>
        /// Mouse-wheel events bound to this command go to HandleMouseWheel.
        /// </summary>
        public ICommand MouseWheel => _mouseWheelCommand ??= ReactiveCommand.Create<MouseWheelEventArgs>(HandleMouseWheel);

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The finally block marks the instance disposed even on the early return, so repeated
        /// calls do nothing. A call with isDisposing false marks it disposed without releasing the
        /// subscriptions.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            try
            {
                if (_isDisposed)
                {
                    return;
                }

                if (isDisposing)
                {
                    _cd.Dispose();
                }
            }
            finally
            {
                _isDisposed = true;
            }
        }

        private static void OpenSwingExplorer()
        {
            // The window is opened by whichever recipient is registered for this message on the
            // default messenger.
            Messenger.Default.Send(new OpenSwingExplorerWindowMessage(true));
        }

        private static void ToggleBookmarkLock()
        {
            Messenger.Default.Send(new ToggleBookmarkLockMessage());
        }

        /// <summary>
        /// Ends the session only when one is active. Failures of the asynchronous end are logged
        /// rather than thrown to the caller.
        /// </summary>
        private void EndSession()
        {
            if (_workModel.WorkSessionActive.Value)
            {
                _workModel
                    .EndWorkSessionAsync(false)
                    .ForgetAsync(e => Log.VM.Error(e));
            }
        }

        /// <summary>
        /// ViewPort A takes priority: if both viewports hold a take, one press closes only A, and a
        /// second press then closes B.
        /// </summary>
        private void CloseTake()
        {
            if (_playbackModel.ActivePlaybackTakeA.Value?.Take != null)
            {
                _workModel
                    .CloseTakeAsync(ViewPort.A)
                    .ForgetAsync(e => Log.VM.Error(e));
            }
            else if (_playbackModel.ActivePlaybackTakeB.Value?.Take != null)
            {
                _workModel
                    .CloseTakeAsync(ViewPort.B)
                    .ForgetAsync(e => Log.VM.Error(e));
            }
        }

        /// <summary>
        /// A missing view entry counts as unavailable, so the view-mode hotkeys are skipped when
        /// the collection lacks that mode.
        /// </summary>
        private static bool CheckCanChangeViewport(IViewModeEntryVM view)
        {
            if (view == null)
            {
                return false;
            }

            return view.Visibility && view.IsEnabled;
        }

        /// <summary>
        /// Builds the binding table. Within each list, order decides which entry wins when several
        /// match the same key and modifiers, because ExecuteMatchingHotkeyActions runs the first
        /// one whose guard passes.
        /// </summary>
        private HotkeyConfig GetHotkeys()
        {
            // Global hotkeys
            List<HotkeyInfo> globalHotkeys =
            [
                // Toggle capture mode
                new HotkeyInfo(
                    Key.C,
                    ModifierKeys.Alt,
                    "Toggle capture mode",
                    ToggleBetweenPlaybackAndCaptureMode)
            ];

            globalHotkeys.Add(new HotkeyInfo(Key.O, ModifierKeys.Control, "Open Explorer", OpenSwingExplorer));

            // Each F-key guard looks up the same entry the action uses. GoToViewMode therefore
            // never receives null when the guard passed.
            globalHotkeys.Add(new HotkeyInfo(Key.F1, "Single View", () =>
                GoToViewMode(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.SingleSwing)),
                canExecute: () => CheckCanChangeViewport(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.SingleSwing))));

            // The action looks for a Detailed entry that is enabled, while the guard checks the
            // first Detailed entry found.
            globalHotkeys.Add(new HotkeyInfo(Key.F2, "Large Databox View", () =>
                GoToViewMode(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.Detailed && v.IsEnabled)),
                canExecute: () => CheckCanChangeViewport(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.Detailed))));

            globalHotkeys.Add(new HotkeyInfo(Key.F3, "Compare View", () =>
                GoToViewMode(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.Compare)),
                canExecute: () => CheckCanChangeViewport(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.Compare))));

            globalHotkeys.Add(new HotkeyInfo(Key.F4, "Video Overlay View", () =>
                GoToViewMode(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.Overlay)),
                canExecute: () => CheckCanChangeViewport(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.Overlay))));

            globalHotkeys.Add(new HotkeyInfo(Key.F5, "Detailed Data View", () =>
                GoToViewMode(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.DataCentric)),
                canExecute: () => CheckCanChangeViewport(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.DataCentric))));

            // Both layout-cycling keys share the HasSavedLayouts guard, so they are ignored while
            // no layouts are saved.
            globalHotkeys.Add(new HotkeyInfo(Key.PageDown, ModifierKeys.Control, "Next saved layout", CycleToNextLayout, canExecute: HasSavedLayouts));
            globalHotkeys.Add(new HotkeyInfo(Key.PageUp, ModifierKeys.Control, "Previous saved layout", CycleToPreviousLayout, canExecute: HasSavedLayouts));

            globalHotkeys.Add(new HotkeyInfo(Key.W, ModifierKeys.Control, "Close Take", CloseTake));

            // The guard needs multi-station mode and at least one station. The action still does
            // nothing if no active station is available.
            globalHotkeys.Add(new HotkeyInfo(Key.F7, ModifierKeys.Shift, "Next Player",
                NextPlayerOnActiveStation,
                canExecute: () => _isMultiStationMode && _stationModel.Stations.Count > 0));

            // Playback hotkeys
            List<HotkeyInfo> playbackHotkeys =
            [
                new HotkeyInfo(Key.A, ModifierKeys.Alt, "Open Recording in ViewPort A", () => OpenRecordingInViewPort(ViewPort.A)),
                new HotkeyInfo(Key.B, ModifierKeys.Alt, "Open Recording in ViewPort B", () => OpenRecordingInViewPort(ViewPort.B)),

                // Drawing Tools
                new HotkeyInfo(Key.C, "Circle", () => ToggleDrawingTool(DrawingTool.Circle), canExecute: () => _tools.DrawingTools.IsCircleVisible),
                new HotkeyInfo(Key.R, "Rectangle", () => ToggleDrawingTool(DrawingTool.Rectangle), canExecute: () => _tools.DrawingTools.IsRectangleVisible),
                new HotkeyInfo(Key.V, "Select", () => ToggleDrawingTool(DrawingTool.Select), canExecute: () => _tools.DrawingTools.IsSelectVisible),
                new HotkeyInfo(Key.L, "Line", () => _tools.DrawingTools.IsLineToolGroupEnabled = true, canExecute: () => _tools.DrawingTools.IsLineVisible),
                new HotkeyInfo(Key.A, "Angle",  () => ToggleDrawingTool(DrawingTool.Angle), canExecute: () => _tools.DrawingTools.IsAngleVisible),
                new HotkeyInfo(Key.F, "Freehand", () => ToggleDrawingTool(DrawingTool.Freehand), canExecute: () => _tools.DrawingTools.IsFreeHandVisible),
                new HotkeyInfo(Key.S, "Sway", () => ToggleDrawingTool(DrawingTool.Sway), canExecute: () => _tools.DrawingTools.IsSwayFigureVisible),
                new HotkeyInfo(Key.E, "Eraser", () => ToggleDrawingTool(DrawingTool.Eraser), canExecute: () => _tools.DrawingTools.IsEraserVisible),
                new HotkeyInfo(Key.H, "Hand", () => ToggleDrawingTool(DrawingTool.Panning), canExecute: () => _tools.IsZoomVisible),
                new HotkeyInfo(Key.T, "Text", () => ToggleDrawingTool(DrawingTool.Text), canExecute: () => _tools.DrawingTools.IsTextVisible),
                new HotkeyInfo(Key.B, "Delete all", () => ToggleDrawingTool(DrawingTool.Clear), canExecute: () => _tools.DrawingTools.IsTrashVisible),
                new HotkeyInfo(Key.Z, "Zoom",  () => ToggleDrawingTool(DrawingTool.Zoom), canExecute: () => _tools.IsZoomVisible),
                new HotkeyInfo(Key.Z, ModifierKeys.Control, "Undo", UndoDrawing, canExecute: () => _tools.DrawingTools.IsUndoVisible)
            ];

            // Capture hotkeys
            List<HotkeyInfo> captureHotkeys =
            [
                new HotkeyInfo(Key.Enter, "Continue capture", HandleEnter, false),
                new HotkeyInfo(Key.Space, "Toggle Play/Pause", HandleSpace),
                new HotkeyInfo(Key.Right, "Step frame forward", StepFrameForward, false, true),
                new HotkeyInfo(Key.Left, "Step frame backward", StepFrameBackward, false, true),
                new HotkeyInfo(Key.Up, "Increase playback speed", IncreasePlaybackSpeed, true, true),
                new HotkeyInfo(Key.Down, "Decrease playback speed", DecreasePlaybackSpeed, true, true),
                new HotkeyInfo(Key.Right, ModifierKeys.Shift, "Step frames forward percent", StepFrameForwardInPercent, true, true),
                new HotkeyInfo(Key.Left, ModifierKeys.Shift, "Step frames backward percent", StepFrameBackwardInPercent, true, true),
                new HotkeyInfo(Key.S, ModifierKeys.Shift, "Toggle MoCap skeleton", ToggleMocapSkeleton, true, true),
                new HotkeyInfo(Key.C, ModifierKeys.Shift, "Toggle MoCap CoM", ToggleMocapCoM, true, true),
                new HotkeyInfo(Key.A, ModifierKeys.Shift, "Mocap Angle",() => ToggleMocapTool (MotionCaptureToolsEnum.JointAngle), true, true),
                new HotkeyInfo(Key.T, ModifierKeys.Shift, "Mocap trace joint",() => ToggleMocapTool (MotionCaptureToolsEnum.JointTrace), true, true),
                new HotkeyInfo(Key.L, ModifierKeys.Shift, "Mocap connect joints",() => ToggleMocapTool (MotionCaptureToolsEnum.ConnectJoints), true, true),
                new HotkeyInfo(Key.M, ModifierKeys.Shift, "Mocap move joint",() => ToggleMocapTool (MotionCaptureToolsEnum.MoveJoint), true, true),
                new HotkeyInfo(Key.D, ModifierKeys.Shift, "Mocap clear visuals", ClearMocapVisuals, true, true)
            ];

            // Bookmark hotkeys
            List<HotkeyInfo> playbackOnlyHotkeys =
            [
                new HotkeyInfo(Key.D1, "Bookmark #1 for A", () => GoToBookmark(ViewPort.A, 0)),
                new HotkeyInfo(Key.D2, "Bookmark #2 for A", () => GoToBookmark(ViewPort.A, 1)),
                new HotkeyInfo(Key.D3, "Bookmark #3 for A", () => GoToBookmark(ViewPort.A, 2)),
                new HotkeyInfo(Key.D4, "Bookmark #4 for A", () => GoToBookmark(ViewPort.A, 3)),
                new HotkeyInfo(Key.D5, "Bookmark #5 for A", () => GoToBookmark(ViewPort.A, 4)),
                new HotkeyInfo(Key.D6, "Bookmark #6 for A", () => GoToBookmark(ViewPort.A, 5)),
                new HotkeyInfo(Key.D7, "Bookmark #7 for A", () => GoToBookmark(ViewPort.A, 6)),
                new HotkeyInfo(Key.D8, "Bookmark #8 for A", () => GoToBookmark(ViewPort.A, 7)),
                new HotkeyInfo(Key.D9, "Bookmark #9 for A", () => GoToBookmark(ViewPort.A, 8))
            ];

            // The Alt variants address ViewPort B with the same bookmark indices 0 to 8 that the
            // plain digit keys use for ViewPort A.
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D1, ModifierKeys.Alt, "Bookmark #1 for B", () => GoToBookmark(ViewPort.B, 0)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D2, ModifierKeys.Alt, "Bookmark #2 for B", () => GoToBookmark(ViewPort.B, 1)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D3, ModifierKeys.Alt, "Bookmark #3 for B", () => GoToBookmark(ViewPort.B, 2)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D4, ModifierKeys.Alt, "Bookmark #4 for B", () => GoToBookmark(ViewPort.B, 3)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D5, ModifierKeys.Alt, "Bookmark #5 for B", () => GoToBookmark(ViewPort.B, 4)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D6, ModifierKeys.Alt, "Bookmark #6 for B", () => GoToBookmark(ViewPort.B, 5)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D7, ModifierKeys.Alt, "Bookmark #7 for B", () => GoToBookmark(ViewPort.B, 6)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D8, ModifierKeys.Alt, "Bookmark #8 for B", () => GoToBookmark(ViewPort.B, 7)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D9, ModifierKeys.Alt, "Bookmark #9 for B", () => GoToBookmark(ViewPort.B, 8)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.B, ModifierKeys.Control, "Toggle bookmark lock", ToggleBookmarkLock));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D1, ModifierKeys.Control, "Set Bookmark #1 for A", () => SetBookmark(0, ViewPort.A)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D2, ModifierKeys.Control, "Set Bookmark #2 for A", () => SetBookmark(1, ViewPort.A)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D3, ModifierKeys.Control, "Set Bookmark #3 for A", () => SetBookmark(2, ViewPort.A)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D4, ModifierKeys.Control, "Set Bookmark #4 for A", () => SetBookmark(3, ViewPort.A)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D5, ModifierKeys.Control, "Set Bookmark #5 for A", () => SetBookmark(4, ViewPort.A)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D6, ModifierKeys.Control, "Set Bookmark #6 for A", () => SetBookmark(5, ViewPort.A)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D7, ModifierKeys.Control, "Set Bookmark #7 for A", () => SetBookmark(6, ViewPort.A)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D8, ModifierKeys.Control, "Set Bookmark #8 for A", () => SetBookmark(7, ViewPort.A)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D9, ModifierKeys.Control, "Set Bookmark #9 for A", () => SetBookmark(8, ViewPort.A)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D1, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #1 for B", () => SetBookmark(0, ViewPort.B)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D2, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #2 for B", () => SetBookmark(1, ViewPort.B)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D3, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #3 for B", () => SetBookmark(2, ViewPort.B)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D4, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #4 for B", () => SetBookmark(3, ViewPort.B)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D5, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #5 for B", () => SetBookmark(4, ViewPort.B)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D6, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #6 for B", () => SetBookmark(5, ViewPort.B)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D7, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #7 for B", () => SetBookmark(6, ViewPort.B)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D8, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #8 for B", () => SetBookmark(7, ViewPort.B)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D9, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #9 for B", () => SetBookmark(8, ViewPort.B)));

            // Sync hotkeys
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D1, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #1", () => SynchronizeOnBookmark(0)));
            // Control+Shift with a digit sends index digit minus one, the same numbering the
            // bookmark keys use.
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D2, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #2", () => SynchronizeOnBookmark(1)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D3, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #3", () => SynchronizeOnBookmark(2)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D4, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #4", () => SynchronizeOnBookmark(3)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D5, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #5", () => SynchronizeOnBookmark(4)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D6, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #6", () => SynchronizeOnBookmark(5)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D7, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #7", () => SynchronizeOnBookmark(6)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D8, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #8", () => SynchronizeOnBookmark(7)));
            playbackOnlyHotkeys.Add(new HotkeyInfo(Key.D9, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #9", () => SynchronizeOnBookmark(8)));

            // This list is empty, so the third list gets no bookmark, set-bookmark or sync
            // bindings. It holds only the playback and capture entries, in that order.
            var hotKeysWhenNotMocap = new List<HotkeyInfo>();
            // The playback list places bookmarks and sync first, then drawing tools, then the
            // capture entries. The HotkeyInfo objects are shared references, so an entry changed
            // through one list is changed in both.
            var playback = playbackOnlyHotkeys.Concat(playbackHotkeys).Concat(captureHotkeys).ToList();
            var playbackCap = hotKeysWhenNotMocap.Concat(playbackHotkeys).Concat(captureHotkeys).ToList();

            return new HotkeyConfig(globalHotkeys, playback, playbackCap);
        }

        /// <summary>
        /// The viewport enum is sent as its integer value, together with the zero-based bookmark
        /// index.
        /// </summary>
        private static void GoToBookmark(ViewPort viewPort, int bookmarkIndex)
        {
            Messenger.Default.Send(new GoToBookmarkMessage(bookmarkIndex, (int)viewPort));
        }

        /// <summary>
        /// The view mode changes only in Playback or Capture state. In Exit the key still counts as
        /// executed but does nothing.
        /// </summary>
        private void GoToViewMode(IViewModeEntryVM viewMode)
        {
            if (_systemStateModel.SystemState is SystemStateEnum.Playback or SystemStateEnum.Capture)
            {
                _multiView.AnalysisViewMode = viewMode;
            }
        }

        /// <summary>
        /// Turns one wheel notch into a single frame step, or into a 5% step while either Shift key
        /// is held. The event is marked handled even when no playback service is available.
        /// </summary>
        private void HandleMouseWheel(MouseWheelEventArgs mouseWheelEventArgs)
        {
            if (!HotKeysEnabled)
            {
                return;
            }

            var playbackService = GetCurrentPlaybackService();
            if (playbackService is not null)
            {
                // Only the sign of this value is used below. A Delta of 120 gives 120 and a step
                // of 1, and a Delta of -240 gives -240 and a step of -1.
                int rotationFrameSkip = mouseWheelEventArgs.Delta * 120 / 120;
                if (Math.Abs(rotationFrameSkip) > 0)
                {
                    // Reduces any nonzero rotation to +1 or -1, so a fast scroll still steps a
                    // single frame per event.
                    var frameCount = rotationFrameSkip / Math.Abs(rotationFrameSkip);
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        // One notch with Shift gives 0.05 (forward) or -0.05 (backward) of the
                        // take.
                        double percent = 0.05 * frameCount;
                        playbackService.StepPercent(percent);
                    }
                    else
                    {
                        playbackService.StepFrames(frameCount);
                    }
                }
            }

            mouseWheelEventArgs.Handled = true;
        }

        /// <summary>
        /// Captures the current playback position of the chosen viewport and sends it with the
        /// bookmark index. The position is read from the take state's current value, so that state
        /// must be present.
        /// </summary>
        private void SetBookmark(int bookmarkIndex, ViewPort viewPort)
        {
            var state = viewPort switch
            {
                ViewPort.A => _playbackModel.StateTakeA.Value.Pos,
                ViewPort.B => _playbackModel.StateTakeB.Value.Pos,
                _ => throw new ArgumentOutOfRangeException(nameof(bookmarkIndex), bookmarkIndex, null)
            };

            Messenger.Default.Send(new SetBookmarkMessage(bookmarkIndex, (int)viewPort, state));
        }

        private static void SynchronizeOnBookmark(int bookmarkIndex)
        {
            Messenger.Default.Send(new SynchronizeOnBookmarkMessage(bookmarkIndex));
        }

        /// <summary>
        /// Processing order: ignore null input, work out the effective key, run the first eligible
        /// binding, then show a toast and mark the event handled. Presses that run nothing stay
        /// unhandled, so other handlers can still see them.
        /// </summary>
        public void HandleKeyDown(KeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
            {
                return;
            }

            if (!HotKeysEnabled)
            {
                return;
            }

            // Modifiers come from the keyboard device at the time of the event, and the match
            // compares them together with the key.
            var modifiers = keyEventArgs.KeyboardDevice.Modifiers;

            // Alt+P case! P is returned for SystemKey in this case. (Try using Key.P and ModifierKeys.Alt)
            var key = modifiers == ModifierKeys.Alt ? keyEventArgs.SystemKey : keyEventArgs.Key;

            // A lookup probe with no description or action, used only for matching against the
            // table entries.
            var pressedHotkey = new HotkeyInfo(key, modifiers, null, null);

            // In Playback or Capture the global entries are checked before the mode-specific ones.
            // For example, Alt+C reaches the capture toggle rather than a mode entry.
            var executedHotkey = ExecuteMatchingHotkeyActions(GetHotkeysForSystemState(_systemStateModel.SystemState), pressedHotkey, keyEventArgs.IsRepeat);
            if (executedHotkey is null)
            {
                // No hotkey was found for the pressed key
                return;
            }

            // Show toast notification for executed action if requested
            if (executedHotkey.ShowToast && executedHotkey.CanExecute())
            {
                // The toast text is built after the action has run, so a description changed by
                // the action (as HandleSpace does) is what is shown. Control with W gives
                // "Control-W: Close Take", and a key with no modifiers shows only the key and
                // description.
                string toastText = (executedHotkey.Modifiers == ModifierKeys.None ? string.Empty : executedHotkey.Modifiers + "-")
                                           + GetFriendlyKeyName(executedHotkey.Key) + ": " + executedHotkey.ActionDescription;
                // The with-expression copies the shared options with only Text replaced.
                _toastVM.ShowToast(_hotkeyToastOptions with { Text = toastText });
            }

            // Marked handled even when the action threw, because the executed entry is still
            // returned in that case.
            keyEventArgs.Handled = true;
        }

        /// <summary>
        /// Exit gets only the global list. Any state besides Exit, Playback and Capture throws, and
        /// the exception leaves HandleKeyDown.
        /// </summary>
        private IEnumerable<HotkeyInfo> GetHotkeysForSystemState(SystemStateEnum systemState)
        {
            return systemState switch
            {
                SystemStateEnum.Exit => _hotkeys.Global,
                SystemStateEnum.Playback => _hotkeys.Global.Concat(_hotkeys.Playback),
                SystemStateEnum.Capture => _hotkeys.Global.Concat(_hotkeys.Capture),
                _ => throw new NotImplementedException("SystemStateEnum: " + systemState.ToString())
            };
        }

        // Returns the hotkey that was executed
        private static HotkeyInfo ExecuteMatchingHotkeyActions(IEnumerable<HotkeyInfo> hotkeys, HotkeyInfo pressedHotkey, bool isRepeat)
        {
            // Every match is collected, including entries whose guard would fail, and the count is
            // used for the warning below.
            var matchingHotkeys = hotkeys.Where(h => h.Matches(pressedHotkey)).ToList();
            // Picks the first match whose guard passes. Ties are settled by list order, not by
            // specificity.
            var hotkeyToExecute = matchingHotkeys.FirstOrDefault(h => h.CanExecute());
            if (hotkeyToExecute == null)
            {
                return null;
            }

            // For a held key, only entries that allow repeat run again. The others return null, so
            // the repeated press is left unhandled.
            if (isRepeat && !hotkeyToExecute.CanRepeat)
            {
                // Ignore if repeating key not allowed
                return null;
            }

            // The warning counts all matches, so it also fires when only one of them could
            // actually run.
            if (matchingHotkeys.Count > 1)
            {
                Log.VM.Warn("Multiple hotkeys matched, only executing one of them.");
            }

            Log.VM.Info($"Hotkey pressed for [{hotkeyToExecute.ActionDescription}].");
            try
            {
                // An exception from the action is logged and not rethrown, so one failing action
                // does not stop key handling.
                hotkeyToExecute.Action();
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Exception in hotkey action.");
            }

            return hotkeyToExecute;
        }


        private void DecreasePlaybackSpeed()
        {
            // Moves one step down the fixed rate ladder. Nothing is logged when no playback
            // service is available.
            double? newRate = SetPlaybackSpeedByRateIndex(currentIndex => currentIndex - 1);
            if (newRate != null)
            {
                // The rate is logged as a whole percentage, for example 0.25 prints as 25%.
                Log.VM.Debug($"Decreased playback speed to [{newRate:P0}].");
            }
        }

        private void IncreasePlaybackSpeed()
        {
            double? newRate = SetPlaybackSpeedByRateIndex(currentIndex => currentIndex + 1);
            if (newRate != null)
            {
                Log.VM.Debug($"Increased playback speed to [{newRate:P0}].");
            }
        }

        /// <summary>
        /// Maps the index of the nearest ladder rate to the index to apply; the caller clamps the
        /// result.
        /// </summary>
        private delegate int GetTargetPlaybackSpeedIndex(int currentPlaybackSpeedIndex);

        /// <summary>
        /// Snaps the current rate to its nearest ladder value, moves by the delegate's offset and
        /// clamps to the ladder ends. It returns the applied rate, or null without a service.
        /// </summary>
        private double? SetPlaybackSpeedByRateIndex(GetTargetPlaybackSpeedIndex getTargetPlaybackSpeedIndex)
        {
            var playbackService = GetCurrentPlaybackService();
            if (playbackService == null)
            {
                return null;
            }

            double[] speedIntervals = [0.05, 0.25, 0.5, 0.75, 1];
            double currentValue = playbackService.Player.Rate.Value;
            // With a current rate of 0.6 the distances are 0.55, 0.35, 0.1, 0.15 and 0.4, so index
            // 2 (0.5) is nearest. An increase then sets 0.75.
            int closestIndex = speedIntervals.MinIndexBy(r => Math.Abs(r - currentValue));
            // Clamping keeps the ends fixed. A rate of 2.0 snaps to index 4 (1.0), and an increase
            // to index 5 is clamped back to 4, giving 1.0.
            int newRateIndex = getTargetPlaybackSpeedIndex(closestIndex).Clamp(0, speedIntervals.Length - 1);

            double newRate = speedIntervals[newRateIndex];

            playbackService.Player.Rate.Value = newRate;

            return newRate;
        }

        private void StepFrameBackward()
        {
            var playbackService = GetCurrentPlaybackService();
            if (playbackService == null)
            {
                return;
            }

            // The modifiers are read when the action runs. Only a Shift held alone gives a
            // ten-frame step, and any other combination gives a single frame.
            var direction = Keyboard.Modifiers == ModifierKeys.Shift ? -10 : -1;
            playbackService.StepFrames(direction);
        }

        private void StepFrameBackwardInPercent()
        {
            var playbackService = GetCurrentPlaybackService();
            if (playbackService == null)
            {
                return;
            }

            // Steps back by five percent of the take, expressed as a fraction.
            var percent = -0.05; // 5% 
            playbackService.StepPercent(percent);
        }

        private void StepFrameForward()
        {
            var playbackService = GetCurrentPlaybackService();
            if (playbackService == null)
            {
                return;
            }

            var direction = Keyboard.Modifiers == ModifierKeys.Shift ? 10 : 1;
            playbackService.StepFrames(direction);
        }

        private void StepFrameForwardInPercent()
        {
            var playbackService = GetCurrentPlaybackService();
            if (playbackService == null)
            {
                return;
            }

            var percent = 0.05; // 5% 
            playbackService.StepPercent(percent);
        }

        /// <summary>
        /// Leaving Playback or Exit for capture requires an active student. Without one the user
        /// sees a toast, the student or group dropdown event is raised, and the state stays
        /// unchanged.
        /// </summary>
        private void ToggleBetweenPlaybackAndCaptureMode()
        {
            Log.VM.Debug("Toggling capture swing mode");

            switch (_systemStateModel.SystemState)
            {
                case SystemStateEnum.Exit:
                case SystemStateEnum.Playback:
                    if (_activeStudentService.ActiveStudent == null)
                    {
                        _toastVM.ShowToast("Please select a student");
                        // Subscribers use this event to open the selector, so the user can pick a
                        // student and press the key again.
                        ShowSwitchStudentOrGroupDropdownEvent?.Invoke();
                        return;
                    }

                    _systemStateModel.StartCapture();
                    break;
                case SystemStateEnum.Capture:
                    _systemStateModel.StopCapture();
                    break;
                default:
                    // Other states are only logged here, unlike GetHotkeysForSystemState, which
                    // throws for them.
                    Log.VM.Error("SystemState not implemented: " + _systemStateModel.SystemState);
                    break;
            }
        }

        private void ToggleDrawingTool(DrawingTool tool)
        {
            // Selecting and deselecting the tool is left to the drawing-tools view model.
            _tools.DrawingTools.ToggleDrawingTool(tool);
        }

        /// <summary>
        /// Honors the command's own CanExecute, so pressing undo with nothing to undo does nothing.
        /// </summary>
        private void UndoDrawing()
        {
            var undoDrawingCommand = _tools.DrawingTools.UndoDrawingCommand;
            if (undoDrawingCommand != null && undoDrawingCommand.CanExecute(null))
            {
                undoDrawingCommand.Execute(null);
            }
        }

        /// <summary>
        /// Space plays or pauses in Playback. In Capture it fires the manual trigger while the
        /// capture model is in its capturing state, and plays or pauses the replay otherwise. It
        /// also rewrites the Space entry's description so the toast shown afterwards names what
        /// actually happened.
        /// </summary>
        private void HandleSpace()
        {
            // Finds the shared Space entry so its description can be edited. The lookup is by key
            // alone, and the first entry found is the one bound in the capture list.
            var hotkeyInfo = _hotkeys.Capture.Concat(_hotkeys.Playback)
                .FirstOrDefault(info => info.Key == Key.Space);
            if (hotkeyInfo is null)
            {
                return;
            }

            var playbackService = GetCurrentPlaybackService();
            switch (_systemStateModel.SystemState)
            {
                case SystemStateEnum.Playback:
                    hotkeyInfo.ActionDescription = "Play/Pause";
                    // The null-conditional call skips the toggle when no playback service is
                    // available, but the description has already been set.
                    playbackService?.StartOrPause();
                    break;
                case SystemStateEnum.Capture:
                    if (_captureModelState == CaptureModelState.Capture)
                    {
                        hotkeyInfo.ActionDescription = "Capture";
                        _manualTriggerModel.Execute();
                    }
                    else
                    {
                        hotkeyInfo.ActionDescription = "Play/Pause";
                        playbackService?.StartOrPause();
                    }

                    break;
                case SystemStateEnum.Exit:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// In Capture state this runs the active capture's finish-instant-replay command, if a
        /// capture view model exists. In other states it does nothing.
        /// </summary>
        private void HandleEnter()
        {
            var hotkeyInfo = _hotkeys.Capture.Concat(_hotkeys.Playback)
                .FirstOrDefault(info => info.Key == Key.Enter);
            if (hotkeyInfo is null)
            {
                return;
            }

            if (_systemStateModel.SystemState == SystemStateEnum.Capture)
            {
                _analysisCapture.ActiveCaptureVM?.FinishInstantReplay.Execute(null);
            }
        }

        /// <summary>
        /// Chooses which player the playback keys control. Capture uses the active gather model's
        /// replay player when one exists, Playback uses the shared playback model, and Exit or a
        /// capture without a replay gets null. Any other state throws.
        /// </summary>
        private IPlaybackService GetCurrentPlaybackService()
        {
            IPlaybackService playbackService = null;
            switch (_systemStateModel.SystemState)
            {
                case SystemStateEnum.Capture when _activeGatherModel?.ReplayPlayer != null:
                    playbackService = _activeGatherModel.ReplayPlayer.PlaybackService;
                    break;
                case SystemStateEnum.Capture:
                    break;
                case SystemStateEnum.Playback:
                    playbackService = _playbackModel;
                    break;
                case SystemStateEnum.Exit:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return playbackService;
        }

        private void OpenRecordingInViewPort(ViewPort viewPort)
        {
            // Takes the ID of the first take in the stack. An empty stack gives 0, which is
            // treated as "no take".
            int takeId = _stackVM.Takes.Select(t => t.TakeID).ToList().FirstOrDefault();
            if (takeId != 0)
            {
                _workModel?.OpenTakeAsync(viewPort, takeId);
            }
        }

        /// <summary>
        /// Flips the menu's checked state, the same state its checkbox shows.
        /// </summary>
        private void ToggleMocapSkeleton()
        {
            _motionCaptureToolsMenuVM.IsSkeletonChecked = !_motionCaptureToolsMenuVM.IsSkeletonChecked;
        }

        private void ToggleMocapCoM()
        {
            _motionCaptureToolsMenuVM.IsCenterOfMassChecked = !_motionCaptureToolsMenuVM.IsCenterOfMassChecked;
        }

        private void ToggleMocapTool(MotionCaptureToolsEnum tool)
        {
            _motionCaptureToolsMenuVM.ToggleTool(tool);
        }

        private void ClearMocapVisuals()
        {
            // ClearDataVisuals runs with a null parameter, and its own CanExecute is not consulted
            // here.
            _motionCaptureToolsMenuVM.ClearDataVisuals.Execute(null!);
        }

        private bool HasSavedLayouts()
        {
            return _layoutFavoritesVM.SavedLayouts.Count > 0;
        }

        /// <summary>
        /// Reads the active station's current value once. Rotation happens only if that observable
        /// delivers a station during Subscribe. The using block ends the subscription straight
        /// away, so nothing later can reach the lambda.
        /// </summary>
        private void NextPlayerOnActiveStation()
        {
            IStation active = null;
            using (_stationModel.ActiveStation.Take(1).Subscribe(s => active = s))
            {
            }

            if (active is not null)
            {
                _stationModel.RotatePlayerOnStation(active.Id);
            }
        }

        /// <summary>
        /// Wraps around the end of the list. With three layouts and the third selected, the index
        /// becomes (2 + 1) % 3 = 0. With none selected, or a selected layout missing from the list,
        /// IndexOf or the fallback gives -1, so the first layout is chosen.
        /// </summary>
        private void CycleToNextLayout()
        {
            var layouts = _layoutFavoritesVM.SavedLayouts.ToList();
            if (layouts.Count == 0)
            {
                return;
            }

            var currentLayout = _layoutFavoritesVM.SelectedLayout;
            // A snapshot taken with ToList keeps the index math consistent even if the collection
            // changes during the call.
            var currentIndex = currentLayout != null ? layouts.IndexOf(currentLayout) : -1;
            var nextIndex = (currentIndex + 1) % layouts.Count;
            var nextLayout = layouts[nextIndex];

            if (nextLayout.ApplyLayoutCommand.CanExecute(null))
            {
                nextLayout.ApplyLayoutCommand.Execute(null);
            }
        }

        /// <summary>
        /// Wraps around the start: with three layouts and the first selected, (0 - 1 + 3) % 3 = 2
        /// picks the last. With none selected the fallback 0 also picks the last layout.
        /// </summary>
        private void CycleToPreviousLayout()
        {
            var layouts = _layoutFavoritesVM.SavedLayouts.ToList();
            if (layouts.Count == 0)
            {
                return;
            }

            var currentLayout = _layoutFavoritesVM.SelectedLayout;
            var currentIndex = currentLayout != null ? layouts.IndexOf(currentLayout) : 0;
            // Adding Count keeps the left operand non-negative for a valid index, because C# %
            // keeps the sign of the dividend.
            var previousIndex = (currentIndex - 1 + layouts.Count) % layouts.Count;
            var previousLayout = layouts[previousIndex];

            if (previousLayout.ApplyLayoutCommand.CanExecute(null))
            {
                previousLayout.ApplyLayoutCommand.Execute(null);
            }
        }

        /// <summary>
        /// Names the paging keys explicitly because Key.PageUp and Key.PageDown share values with
        /// Key.Prior and Key.Next, so ToString could return either name. Other keys use their enum
        /// names.
        /// </summary>
        private static string GetFriendlyKeyName(Key key)
        {
            return key switch
            {
                Key.PageUp => "PageUp",
                Key.PageDown => "PageDown",
                _ => key.ToString()
            };
        }
    }
}
