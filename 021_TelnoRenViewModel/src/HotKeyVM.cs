/*
 * Routes keyboard and mouse-wheel input to playback, capture, drawing, bookmark, layout and
 * motion-capture actions, depending on which system state is current. GetHotkeys builds one table
 * of HotkeyInfo entries up front, grouped into the lists that apply in each state. HandleKeyDown
 * turns each key press into a HotkeyInfo and picks the list for the current state with
 * GetHotkeysForSystemState. ExecuteMatchingHotkeyActions then runs the first matching entry, and a
 * toast may confirm the action. Subscriptions made in the constructor keep the latest capture
 * state and replay source in fields, which the handlers read on each press; Dispose releases those
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core.Playback;
using MelraLin.WPF.Controls.Drawing;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Model.Capture.Trigger;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using Disposable = System.Reactive.Disposables.Disposable;
using TelnoRen.ViewModel.HotKeys;
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.ViewModel;

/// <summary>
/// Implements IHotKeyVM as a ReactiveObject; its only public surface is the dropdown event, the
/// enabled flag, the MouseWheel command, HandleKeyDown and Dispose.
/// </summary>
public class HotKeyVM : ReactiveObject, IHotKeyVM
{
    /// <summary>
    /// Raised when capture mode is requested while no student is active, so a listener can open the
    /// student or group picker after the toast asks for one.
    /// </summary>
    public event Action ShowSwitchStudentOrGroupDropdownEvent;

    /// <summary>
    /// Set to true in the constructor and never changed afterwards, because the property has no
    /// setter; both input handlers still check it before doing anything.
    /// </summary>
    public bool HotKeysEnabled { get; }
    private readonly DebugSettings _debugSettings;

    /// <summary>
    /// Holds the three subscriptions made in the constructor so that a single Dispose call ends all
    /// of them.
    /// </summary>
    private readonly DisposableGroup _cd = new DisposableGroup();
    private readonly HotkeyConfig _hotkeys;
    /// <summary>
    /// Template for every hotkey toast: it hides on click and has no close button, and
    /// HandleKeyDown copies it with a with expression to fill in the text for each press.
    /// </summary>
    private readonly ToastOptions _hotkeyToastOptions;
    private readonly IPlaybackModel _playbackModel;
    private readonly IToolsVM _tools;
    private readonly ManualTriggerModel _manualTriggerModel;
    /// <summary>
    /// Taken from the multi-view VM in the constructor; the F1 to F5 entries search it on every
    /// press, so any later change to that collection is seen.
    /// </summary>
    private readonly System.Collections.ObjectModel.ObservableCollection<IViewModeEntryVM> _viewModes;
    private readonly IWorkModel _workModel;
    private bool _isDisposed;
    private ICommand _mouseWheelCommand;
    /// <summary>
    /// Latest value pushed by captureModel.CurrentState; HandleSpace reads it to decide between
    /// triggering a capture and toggling play or pause.
    /// </summary>
    private CaptureModelState _captureModelState;
    /// <summary>
    /// The TakeGatherModel of the latest active capture, or null when that capture is null; in
    /// Capture state its replay player is what the stepping and speed hotkeys drive.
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

    /// <summary>
    /// Stores the dependencies and builds the hotkey table once, then subscribes to key presses,
    /// capture state and the active capture; only manualTriggerModel and systemStateModel are
    /// checked for null, and multiView is read at once for its view modes.
    /// </summary>
    public HotKeyVM(IWorkModel workModel, ICaptureModel captureModel, IActiveCaptureModel activeCaptureModel, IPlaybackModel playbackModel, DebugSettings debugSettings, IToolsVM tools, ManualTriggerModel manualTriggerModel, ISystemStateModel systemStateModel, IMultiViewVM multiView,IToastVM toastVM, IAnalysisCaptureVM analysisCapture, IStackVM stackVM, IMotionCaptureToolsMenuVM motionCaptureToolsMenuVM, IActiveStudentService activeStudentService, ILayoutFavoritesVM layoutFavoritesVM, HotKeyService hotKeyService)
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
        _debugSettings = debugSettings;

        // The table is built only here, and the lists it holds are never replaced later;
        // HandleSpace does change the description text on one of its entries.
        _hotkeys = GetHotkeys();

        HotKeysEnabled = true;
        _hotkeyToastOptions = new ToastOptions() { HideOnClick = true, IsCloseButtonVisible = false, Duration = 3.s() };

        // Every key press from the hotkey service goes through HandleKeyDown for as long as this
        // subscription lives.
        _cd.Add(hotKeyService.KeyDown.Subscribe(HandleKeyDown));

        // Cached so that HandleSpace can check the capture state synchronously, with no query made
        // at the moment of the key press.
        _cd.Add(captureModel.CurrentState.Subscribe(v => _captureModelState = v));

        // The null-conditional stores null when the latest active capture is null, which makes
        // GetCurrentPlaybackService return no player in Capture state.
        _cd.Add(activeCaptureModel.LatestActiveCapture.Subscribe(v => _activeGatherModel = v?.TakeGatherModel));
    }

    /// <summary>
    /// Created on first access and reused after that, so every binding shares one command instance,
    /// and that command forwards to HandleMouseWheel.
    /// </summary>
    public ICommand MouseWheel => _mouseWheelCommand ?? (_mouseWheelCommand = new DelegateCommand<MouseWheelEventArgs>(HandleMouseWheel));

    public void Dispose() => Dispose(isDisposing: true);

    /// <summary>
    /// Standard dispose pattern: managed subscriptions are released only when isDisposing is true,
    /// and the flag makes any later call do nothing.
    /// </summary>
    protected virtual void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed) return;

            if (isDisposing)
            {
                _cd.Dispose();
            }
        }
        finally
        {
            // Set inside finally so that a throw from _cd.Dispose still marks the object as
            // disposed, and a second call will not try again.
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Sends a request to show the explorer window through the default MvvmLight messenger;
    /// whichever recipient is registered for the message handles it.
    /// </summary>
    static void OpenSwingExplorer()
    {
        Messenger.Default.Send(new OpenSwingExplorerWindowMessage(show: true));
    }

    static void ToggleBookmarkLock()
    {
        Messenger.Default.Send(new ToggleBookmarkLockMessage());
    }

    /// <summary>
    /// Ends the work session only while one is active; the task is not awaited, and the ForgetAsync
    /// callback logs its exception.
    /// </summary>
    void EndSession()
    {
        if (_workModel.WorkSessionActive.Value)
        {
            _workModel.EndWorkSessionAsync().ForgetAsync(e => Log.VM.Error(e));
        }
    }

    /// <summary>
    /// Viewport A takes priority: B is closed only when A has no take loaded, so when both are
    /// loaded, two presses close A first and then B.
    /// </summary>
    void CloseTake()
    {
        if (_playbackModel.ActivePlaybackTakeA.Value.Take != null)
        {
            _workModel.CloseTakeAsync(ViewPort.A).ForgetAsync(e => Log.VM.Error(e));
        }
        else if (_playbackModel.ActivePlaybackTakeB.Value.Take != null)
        {
            _workModel.CloseTakeAsync(ViewPort.B).ForgetAsync(e => Log.VM.Error(e));
        }
    }

    /// <summary>
    /// Returns false for a null view, which is the case when FirstOrDefault finds no entry for that
    /// view mode, so the F-key is treated as unavailable.
    /// </summary>
    static bool CheckCanChangeViewport(IViewModeEntryVM view)
    {
        if (view == null) return false;

        return view.Visibility && view.IsEnabled;
    }

    /// <summary>
    /// Figure out the hotkeys that are available. Largely done for performance reasons so we aren't switching through the config every time a hotkey button is pressed.
    /// </summary>
    HotkeyConfig GetHotkeys()
    {
        // Hotkeys that apply in every state; GetHotkeysForSystemState puts them ahead of the
        // state-specific list, so a global entry wins when a key and modifier combination would
        // match in both.
        var global = new List<HotkeyInfo>
        {
            new (Key.C, ModifierKeys.Alt, "Toggle capture mode", ToggleBetweenPlaybackAndCaptureMode, showToast: true, canRepeat: false),
            new (Key.O, ModifierKeys.Control, "Open Explorer", OpenSwingExplorer, showToast: true, canRepeat: false),
            new (Key.D, ModifierKeys.Control | ModifierKeys.Shift, "Toggle debug viewer", ToggleDebugViewer, showToast: true, canRepeat: false, () => _debugSettings.EnableDebugViewer),
            new (Key.F1, "Single View", () => GoToViewMode(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.Single)), showToast: true, canRepeat: false, () => CheckCanChangeViewport(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.Single))),
            new (Key.F2, "Large Databox View", () => GoToViewMode(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.LargeDataBox && v.IsEnabled)), showToast: true, canRepeat: false, () => CheckCanChangeViewport(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.LargeDataBox))),
            new (Key.F3, "Compare View", () => GoToViewMode(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.Compare)), showToast: true, canRepeat: false, () => CheckCanChangeViewport(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.Compare))),
            new (Key.F4, "Video Overlay View", () => GoToViewMode(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.VideoOverlay)), showToast: true, canRepeat: false, () => CheckCanChangeViewport(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.VideoOverlay))),
            new (Key.F5, "Detailed Data View", () => GoToViewMode(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.DetailedData)), showToast: true, canRepeat: false, () => CheckCanChangeViewport(_viewModes.FirstOrDefault(v => v.ViewMode == ViewMode.DetailedData))),
            new (Key.PageDown, ModifierKeys.Control, "Next saved layout", CycleToNextLayout, showToast: true, canRepeat: false, HasSavedLayouts),
            new (Key.PageUp, ModifierKeys.Control, "Previous saved layout", CycleToPreviousLayout, showToast: true, canRepeat: false, HasSavedLayouts),
            new (Key.W, ModifierKeys.Control, "Close Take", CloseTake, showToast: true, canRepeat: false),
        };

        // Drawing tool keys; most take no modifier and are gated on whether the matching tool is
        // visible. Plain Z selects Zoom while Control+Z runs Undo, so the modifier tells the two
        // apart.
        var drawing = new List<HotkeyInfo>
        {
            new (Key.A, ModifierKeys.Alt, "Open Recording in ViewPort A", () => OpenRecordingInViewPort(ViewPort.A), showToast: true, canRepeat: false),
            new (Key.B, ModifierKeys.Alt, "Open Recording in ViewPort B", () => OpenRecordingInViewPort(ViewPort.B), showToast: true, canRepeat: false),
            new (Key.C, "Circle", () => ToggleDrawingTool(DrawingTool.Circle), showToast: true, canRepeat: false, () => _tools.DrawingTools.IsCircleVisible),
            new (Key.R, "Rectangle", () => ToggleDrawingTool(DrawingTool.Rectangle), showToast: true, canRepeat: false, () => _tools.DrawingTools.IsRectangleVisible),
            new (Key.V, "Select", () => ToggleDrawingTool(DrawingTool.Select), showToast: true, canRepeat: false, () => _tools.DrawingTools.IsSelectVisible),
            new (Key.L, "Line", () => _tools.DrawingTools.IsLineToolGroupEnabled = true, showToast: true, canRepeat: false, () => _tools.DrawingTools.IsLineVisible),
            new (Key.A, "Angle", () => ToggleDrawingTool(DrawingTool.Angle), showToast: true, canRepeat: false, () => _tools.DrawingTools.IsAngleVisible),
            new (Key.F, "Freehand", () => ToggleDrawingTool(DrawingTool.FreeHandDraw), showToast: true, canRepeat: false, () => _tools.DrawingTools.IsFreeHandVisible),
            new (Key.S, "Sway", () => ToggleDrawingTool(DrawingTool.SwayFigure), showToast: true, canRepeat: false, () => _tools.DrawingTools.IsSwayFigureVisible),
            new (Key.E, "Eraser", () => ToggleDrawingTool(DrawingTool.Eraser), showToast: true, canRepeat: false, () => _tools.DrawingTools.IsEraserVisible),
            new (Key.H, "Hand", () => ToggleDrawingTool(DrawingTool.MoveVideoFrame), showToast: true, canRepeat: false, () => _tools.IsZoomVisible),
            new (Key.T, "Text", () => ToggleDrawingTool(DrawingTool.Text), showToast: true, canRepeat: false, () => _tools.DrawingTools.IsTextVisible),
            new (Key.B, "Delete all", () => ToggleDrawingTool(DrawingTool.Trash), showToast: true, canRepeat: false, () => _tools.DrawingTools.IsTrashVisible),
            new (Key.Z, "Zoom", () => ToggleDrawingTool(DrawingTool.Zoom), showToast: true, canRepeat: false, () => _tools.IsZoomVisible),
            new (Key.Z, ModifierKeys.Control, "Undo", UndoDrawing, showToast: true, canRepeat: false, () => _tools.DrawingTools.IsUndoVisible),
        };

        // Playback keys; only the frame-step, speed, percent-step and mocap entries allow
        // auto-repeat, so holding Right keeps stepping while holding Space toggles only once.
        var playback = new List<HotkeyInfo>
        {
            new (Key.Enter, "Continue capture", HandleEnter, showToast: false, canRepeat: false),
            new (Key.Space, "Toggle Play/Pause", HandleSpace, showToast: true, canRepeat: false),
            new (Key.Right, ModifierKeys.None, "Step frame forward", StepFrameForward, showToast: false, canRepeat: true),
            new (Key.Left, ModifierKeys.None, "Step frame backward", StepFrameBackward, showToast: false, canRepeat: true),
            new (Key.Up, "Increase playback speed", IncreasePlaybackSpeed, showToast: true, canRepeat: true),
            new (Key.Down, "Decrease playback speed", DecreasePlaybackSpeed, showToast: true, canRepeat: true),
            new (Key.Right, ModifierKeys.Shift, "Step frames forward percent", StepFrameForwardInPercent, showToast: true, canRepeat: true),
            new (Key.Left, ModifierKeys.Shift, "Step frames backward percent", StepFrameBackwardInPercent, showToast: true, canRepeat: true),
            new (Key.S, ModifierKeys.Shift, "Toggle MoCap skeleton", ToggleMocapSkeleton, showToast: true, canRepeat: true),
            new (Key.C, ModifierKeys.Shift, "Toggle MoCap CoM", ToggleMocapCoM, showToast: true, canRepeat: true),
            new (Key.A, ModifierKeys.Shift, "Mocap Angle", () => ToggleMocapTool(MotionCaptureToolsEnum.AngleTool), showToast: true, canRepeat: true),
            new (Key.T, ModifierKeys.Shift, "Mocap trace joint", () => ToggleMocapTool(MotionCaptureToolsEnum.TraceTool), showToast: true, canRepeat: true),
            new (Key.L, ModifierKeys.Shift, "Mocap connect joints", () => ToggleMocapTool(MotionCaptureToolsEnum.ConnectTool), showToast: true, canRepeat: true),
            new (Key.M, ModifierKeys.Shift, "Mocap move joint", () => ToggleMocapTool(MotionCaptureToolsEnum.MoveTool), showToast: true, canRepeat: true),
            new (Key.D, ModifierKeys.Shift, "Mocap clear visuals", ClearMocapVisuals, showToast: true, canRepeat: true),
        };

        // Digits 1 to 9 map to bookmark indexes 0 to 8. The modifier picks the operation: none
        // means go to in A, Alt means go to in B, Control means set in A, Control+Alt means set in
        // B, and Control+Shift means synchronize.
        var bookmarks = new List<HotkeyInfo>
        {
            new (Key.D1, "Bookmark #1 for A", () => GoToBookmark(ViewPort.A, 0), showToast: true, canRepeat: false),
            new (Key.D2, "Bookmark #2 for A", () => GoToBookmark(ViewPort.A, 1), showToast: true, canRepeat: false),
            new (Key.D3, "Bookmark #3 for A", () => GoToBookmark(ViewPort.A, 2), showToast: true, canRepeat: false),
            new (Key.D4, "Bookmark #4 for A", () => GoToBookmark(ViewPort.A, 3), showToast: true, canRepeat: false),
            new (Key.D5, "Bookmark #5 for A", () => GoToBookmark(ViewPort.A, 4), showToast: true, canRepeat: false),
            new (Key.D6, "Bookmark #6 for A", () => GoToBookmark(ViewPort.A, 5), showToast: true, canRepeat: false),
            new (Key.D7, "Bookmark #7 for A", () => GoToBookmark(ViewPort.A, 6), showToast: true, canRepeat: false),
            new (Key.D8, "Bookmark #8 for A", () => GoToBookmark(ViewPort.A, 7), showToast: true, canRepeat: false),
            new (Key.D9, "Bookmark #9 for A", () => GoToBookmark(ViewPort.A, 8), showToast: true, canRepeat: false),

            new (Key.D1, ModifierKeys.Alt, "Bookmark #1 for B", () => GoToBookmark(ViewPort.B, 0), showToast: true, canRepeat: false),
            new (Key.D2, ModifierKeys.Alt, "Bookmark #2 for B", () => GoToBookmark(ViewPort.B, 1), showToast: true, canRepeat: false),
            new (Key.D3, ModifierKeys.Alt, "Bookmark #3 for B", () => GoToBookmark(ViewPort.B, 2), showToast: true, canRepeat: false),
            new (Key.D4, ModifierKeys.Alt, "Bookmark #4 for B", () => GoToBookmark(ViewPort.B, 3), showToast: true, canRepeat: false),
            new (Key.D5, ModifierKeys.Alt, "Bookmark #5 for B", () => GoToBookmark(ViewPort.B, 4), showToast: true, canRepeat: false),
            new (Key.D6, ModifierKeys.Alt, "Bookmark #6 for B", () => GoToBookmark(ViewPort.B, 5), showToast: true, canRepeat: false),
            new (Key.D7, ModifierKeys.Alt, "Bookmark #7 for B", () => GoToBookmark(ViewPort.B, 6), showToast: true, canRepeat: false),
            new (Key.D8, ModifierKeys.Alt, "Bookmark #8 for B", () => GoToBookmark(ViewPort.B, 7), showToast: true, canRepeat: false),
            new (Key.D9, ModifierKeys.Alt, "Bookmark #9 for B", () => GoToBookmark(ViewPort.B, 8), showToast: true, canRepeat: false),

            new (Key.B, ModifierKeys.Control, "Toggle bookmark lock", ToggleBookmarkLock, showToast: true, canRepeat: false),

            new (Key.D1, ModifierKeys.Control, "Set Bookmark #1 for A", () => SetBookmark(0, ViewPort.A), showToast: true, canRepeat: false),
            new (Key.D2, ModifierKeys.Control, "Set Bookmark #2 for A", () => SetBookmark(1, ViewPort.A), showToast: true, canRepeat: false),
            new (Key.D3, ModifierKeys.Control, "Set Bookmark #3 for A", () => SetBookmark(2, ViewPort.A), showToast: true, canRepeat: false),
            new (Key.D4, ModifierKeys.Control, "Set Bookmark #4 for A", () => SetBookmark(3, ViewPort.A), showToast: true, canRepeat: false),
            new (Key.D5, ModifierKeys.Control, "Set Bookmark #5 for A", () => SetBookmark(4, ViewPort.A), showToast: true, canRepeat: false),
            new (Key.D6, ModifierKeys.Control, "Set Bookmark #6 for A", () => SetBookmark(5, ViewPort.A), showToast: true, canRepeat: false),
            new (Key.D7, ModifierKeys.Control, "Set Bookmark #7 for A", () => SetBookmark(6, ViewPort.A), showToast: true, canRepeat: false),
            new (Key.D8, ModifierKeys.Control, "Set Bookmark #8 for A", () => SetBookmark(7, ViewPort.A), showToast: true, canRepeat: false),
            new (Key.D9, ModifierKeys.Control, "Set Bookmark #9 for A", () => SetBookmark(8, ViewPort.A), showToast: true, canRepeat: false),

            new (Key.D1, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #1 for B", () => SetBookmark(0, ViewPort.B), showToast: true, canRepeat: false),
            new (Key.D2, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #2 for B", () => SetBookmark(1, ViewPort.B), showToast: true, canRepeat: false),
            new (Key.D3, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #3 for B", () => SetBookmark(2, ViewPort.B), showToast: true, canRepeat: false),
            new (Key.D4, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #4 for B", () => SetBookmark(3, ViewPort.B), showToast: true, canRepeat: false),
            new (Key.D5, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #5 for B", () => SetBookmark(4, ViewPort.B), showToast: true, canRepeat: false),
            new (Key.D6, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #6 for B", () => SetBookmark(5, ViewPort.B), showToast: true, canRepeat: false),
            new (Key.D7, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #7 for B", () => SetBookmark(6, ViewPort.B), showToast: true, canRepeat: false),
            new (Key.D8, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #8 for B", () => SetBookmark(7, ViewPort.B), showToast: true, canRepeat: false),
            new (Key.D9, ModifierKeys.Control | ModifierKeys.Alt, "Set Bookmark #9 for B", () => SetBookmark(8, ViewPort.B), showToast: true, canRepeat: false),

            new (Key.D1, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #1", () => SynchronizeOnBookmark(0), showToast: true, canRepeat: false),
            new (Key.D2, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #2", () => SynchronizeOnBookmark(1), showToast: true, canRepeat: false),
            new (Key.D3, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #3", () => SynchronizeOnBookmark(2), showToast: true, canRepeat: false),
            new (Key.D4, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #4", () => SynchronizeOnBookmark(3), showToast: true, canRepeat: false),
            new (Key.D5, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #5", () => SynchronizeOnBookmark(4), showToast: true, canRepeat: false),
            new (Key.D6, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #6", () => SynchronizeOnBookmark(5), showToast: true, canRepeat: false),
            new (Key.D7, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #7", () => SynchronizeOnBookmark(6), showToast: true, canRepeat: false),
            new (Key.D8, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #8", () => SynchronizeOnBookmark(7), showToast: true, canRepeat: false),
            new (Key.D9, ModifierKeys.Control | ModifierKeys.Shift, "Synchronize on bookmark #9", () => SynchronizeOnBookmark(8), showToast: true, canRepeat: false),
        };

        // No entries are capture-only at present, so Capture state gets the drawing and playback
        // keys but no bookmark keys.
        var capture = new List<HotkeyInfo>();

        // Bookmarks come first in this list, which matters only when two entries match the same
        // press, because the lookup takes the first match.
        var playbackAndGlobal = bookmarks.Concat(drawing).Concat(playback).ToList();
        var captureAndGlobal = capture.Concat(drawing).Concat(playback).ToList();

        // The global keys are stored apart and are not merged into either list; they are added in
        // front at lookup time by GetHotkeysForSystemState.
        return new HotkeyConfig(global: global, playback: playbackAndGlobal, capture: captureAndGlobal);
    }

    /// <summary>
    /// The viewport travels in the message as its enum value cast to int, next to the zero-based
    /// bookmark index.
    /// </summary>
    static void GoToBookmark(ViewPort viewPort, int bookmarkIndex)
    {
        Messenger.Default.Send(new GoToBookmarkMessage(bookmarkIndex, (int)viewPort));
    }

    /// <summary>
    /// Ignored in None state or in any other state that is neither Capture nor Playback, so the F1
    /// to F5 keys change nothing until capture or playback is active.
    /// </summary>
    void GoToViewMode(IViewModeEntryVM viewMode)
    {
        if (_systemStateModel.SystemState != SystemStateEnum.Capture &&
            _systemStateModel.SystemState != SystemStateEnum.Playback)
        {
            return;
        }

        _multiView.AnalysisViewMode = viewMode;
    }

    /// <summary>
    /// Steps the current player one frame per wheel notch, or by 5 percent while a Shift key is
    /// held; the event is consumed even when no player is available.
    /// </summary>
    void HandleMouseWheel(MouseWheelEventArgs mouseWheelEventArgs)
    {
        if (!HotKeysEnabled)
        {
            return;
        }

        var player = GetCurrentPlaybackService();
        if (player != null)
        {
            var mouseWheelDelta = (mouseWheelEventArgs.Delta * 120) / 120;
            if (Math.Abs(mouseWheelDelta) > 0)
            {
                // Reduces the delta to its sign, so a delta of -240 gives -1, a step back; the
                // magnitude of a scroll never changes how far one event moves.
                var mouseWheelDeltaDirection = mouseWheelDelta / Math.Abs(mouseWheelDelta);

                // Reads the live keyboard state, not the event's modifiers, and either Shift key
                // counts.
                if (Keyboard.IsKeyDown(Key.LeftShift) ||
                    Keyboard.IsKeyDown(Key.RightShift))
                {
                    // With Shift held, a delta of 120 gives StepPercent(0.05) and a delta of -120
                    // gives StepPercent(-0.05).
                    var stepAmount = 0.05 * mouseWheelDeltaDirection;
                    player.StepPercent(stepAmount);
                }
                else
                {
                    player.StepFrames(mouseWheelDeltaDirection);
                }
            }
        }

        // Placed after the player check, so the wheel event is consumed even when no player
        // exists, but not when hotkeys are disabled.
        mouseWheelEventArgs.Handled = true;
    }

    /// <summary>
    /// Stores the current position of the chosen viewport's take as the bookmark time, then asks
    /// the bookmark owner to record it through the messenger.
    /// </summary>
    void SetBookmark(int bookmarkIndex, ViewPort viewPort)
    {
        TimeSpan timeSpan;
        switch (viewPort)
        {
            case ViewPort.A:
                timeSpan = _playbackModel.StateTakeA.Value.Pos;
                break;
            case ViewPort.B:
                timeSpan = _playbackModel.StateTakeB.Value.Pos;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(bookmarkIndex), bookmarkIndex, null);
        }
        var timeToSet = timeSpan;
        Messenger.Default.Send(new SetBookmarkMessage(bookmarkIndex, (int)viewPort, timeToSet));
    }

    static void SynchronizeOnBookmark(int bookmarkIndex)
    {
        Messenger.Default.Send(new SynchronizeOnBookmarkMessage(bookmarkIndex));
    }

    /// <summary>
    /// Public, so it can be called directly as well as through the service subscription. It does
    /// nothing for a null argument, and it marks the event handled only when a hotkey actually ran.
    /// </summary>
    public void HandleKeyDown(KeyEventArgs keyEventArgs)
    {
        if (keyEventArgs is null)
        {
            return;
        }
        
        if (!HotKeysEnabled)
        {
            return;
        }

        // The modifier set must match as a whole: Control+Shift is one value, different from
        // Control alone.
        var modifiers = keyEventArgs.KeyboardDevice.Modifiers;
        // When Alt is the only modifier held, WPF reports Key.System and puts the real key in
        // SystemKey, so SystemKey is read in that case only.
        var pressedHotkey = new HotkeyInfo(modifiers == ModifierKeys.Alt ? keyEventArgs.SystemKey : keyEventArgs.Key, modifiers);
        // The hotkey list comes from the system state at the moment of the press, so the same key
        // can do different things in Playback and Capture.
        var actionExecuted = ExecuteMatchingHotkeyActions(GetHotkeysForSystemState(_systemStateModel.SystemState), pressedHotkey, keyEventArgs.IsRepeat);

        // A null result means no key matched, the match could not execute, or an auto-repeat was
        // blocked; the event then stays unhandled and continues to other handlers.
        if (actionExecuted is null)
        {
            return;
        }

        // CanExecute is checked again after the action has run, so an action that disables its own
        // condition shows no toast.
        if (actionExecuted.ShowToast && actionExecuted.CanExecute())
        {
            // Builds text such as "Control-PageDown: Next saved layout"; for several modifiers the
            // enum's ToString gives a form like "Control, Shift", and no prefix is added when
            // there is no modifier.
            var toastText = $"{(actionExecuted.Modifiers == ModifierKeys.None ? string.Empty : actionExecuted.Modifiers + "-")}{GetFriendlyKeyName(actionExecuted.Key)}: {actionExecuted.ActionDescription}";
            _toastVM.ShowToast(_hotkeyToastOptions with { Text = toastText });
        }

        keyEventArgs.Handled = true;
    }

    /// <summary>
    /// Global keys come first in every case; a state this switch does not list throws
    /// NotImplementedException rather than ignoring the key.
    /// </summary>
    IEnumerable<HotkeyInfo> GetHotkeysForSystemState(SystemStateEnum systemState) => systemState switch
    {
        SystemStateEnum.None => _hotkeys.Global,
        SystemStateEnum.Playback => _hotkeys.Global.Concat(_hotkeys.Playback),
        SystemStateEnum.Capture => _hotkeys.Global.Concat(_hotkeys.Capture),
        _ => throw new NotImplementedException("SystemStateEnum: " + systemState)
    };

    /// <summary>
    /// Runs at most one hotkey per press and returns it, so the caller can decide on a toast; null
    /// means that nothing ran.
    /// </summary>
    static HotkeyInfo ExecuteMatchingHotkeyActions(IEnumerable<HotkeyInfo> hotkeys, HotkeyInfo pressedHotkey, bool isRepeat)
    {
        // Materialized so that the number of matches can be checked later for the warning.
        var actionsToExecute = hotkeys.Where(h => h.Matches(pressedHotkey)).ToList();

        var hotkey = actionsToExecute.FirstOrDefault();
        // Only the first match counts; if its condition is false, nothing runs, even when a later
        // match could execute.
        if (hotkey?.CanExecute() is not true)
        {
            return null;
        }

        // Held keys send repeat events, which are dropped here for entries created with canRepeat
        // false.
        if (isRepeat && !hotkey.CanRepeat)
        {
            return null;
        }

        // Only logs the ambiguity; the first match in list order has already been chosen.
        if (actionsToExecute.Count > 1)
        {
            Log.VM.Warn("Multiple hotkeys matched, only executing one of them.");
        }

        Log.VM.Info($"Hotkey pressed for [{hotkey.ActionDescription}].");
        try
        {
            // Exceptions from the action are logged and swallowed, so the entry is still returned
            // and the key press still counts as handled.
            hotkey.Action();
        }
        catch (Exception ex)
        {
            Log.VM.Error(ex, "Exception in hotkey action.");
        }

        return hotkey;
    }

    /// <summary>
    /// Moves one step down the fixed rate table; at the lowest rate the clamp leaves the speed
    /// unchanged, and nothing is logged when there is no player.
    /// </summary>
    void DecreasePlaybackSpeed()
    {
        var targetRateInPercent = SetPlaybackSpeedByRateIndex(currentIndex => currentIndex - 1);
        if (targetRateInPercent is not null)
        {
            Log.VM.Debug($"Decreased playback speed to [{targetRateInPercent:P0}].");
        }
    }

    void IncreasePlaybackSpeed()
    {
        var targetRateInPercent = SetPlaybackSpeedByRateIndex(currentIndex => currentIndex + 1);
        if (targetRateInPercent is not null)
        {
            Log.VM.Debug($"Increased playback speed to [{targetRateInPercent:P0}].");
        }
    }

    //due to double based issues, we do calculations around closest index rather than referencing values directly
    delegate int GetTargetPlaybackSpeedIndex(int currentPlaybackSpeedIndex);
    /// <summary>
    /// Maps the current rate to the nearest entry in the table, applies the step delegate to that
    /// index, clamps the result to the table and writes the new rate back; it returns null only
    /// when no player is available.
    /// </summary>
    double? SetPlaybackSpeedByRateIndex(GetTargetPlaybackSpeedIndex getTargetPlaybackSpeedIndex)
    {
        var playback = GetCurrentPlaybackService();
        if (playback == null)
        {
            return null;
        }

        // The fixed speed table; nothing above 1.0 can be chosen, and a current rate of 2.0 snaps
        // to 1.0 and stays there on increase.
        var playbackRates = new[] { .05, .25, .50, .75, 1.0 };

        var currentValue = playback.Player.Rate.Value;
        // Nearest match absorbs floating-point drift: a rate of 0.6 is 0.1 from 0.50 and 0.15 from
        // 0.75, so it gives index 2, and increasing then sets 0.75.
        var currentIndex = playbackRates.MinIndexBy(r => Math.Abs(r - currentValue));
        // The clamp keeps the index within 0 to 4, so increasing from index 4 (1.0) stays at 1.0
        // and decreasing from index 0 (0.05) stays at 0.05.
        var clampedTargetIndex = getTargetPlaybackSpeedIndex(currentIndex).Clamp(0, playbackRates.Length - 1);
        var targetRateInPercent = playbackRates[clampedTargetIndex];

        playback.Player.Rate.Value = targetRateInPercent;
        return targetRateInPercent;
    }

    /// <summary>
    /// Uses the live keyboard modifiers: it steps 10 frames back when Shift is the only modifier
    /// held and 1 frame otherwise, and does nothing without a player.
    /// </summary>
    void StepFrameBackward()
    {
        var playback = GetCurrentPlaybackService();
        if (playback == null)
        {
            return;
        }

        playback.StepFrames(Keyboard.Modifiers == ModifierKeys.Shift ? -10 : -1);
    }

    /// <summary>
    /// Moves back 5 percent of the take through the current player; the forward version further
    /// down is the same with the opposite sign.
    /// </summary>
    void StepFrameBackwardInPercent()
    {
        var playback = GetCurrentPlaybackService();
        if (playback == null)
        {
            return;
        }

        playback.StepPercent(-.05);
    }

    void StepFrameForward()
    {
        var playback = GetCurrentPlaybackService();
        if (playback == null)
        {
            return;
        }

        playback.StepFrames(Keyboard.Modifiers == ModifierKeys.Shift ? 10 : 1);
    }

    void StepFrameForwardInPercent()
    {
        var playback = GetCurrentPlaybackService();
        if (playback == null)
        {
            return;
        }

        playback.StepPercent(.05);
    }

    /// <summary>
    /// From None or Playback it starts capture, but only when a student is active; from Capture it
    /// stops capture. Any other state is logged as an error and left unchanged.
    /// </summary>
    void ToggleBetweenPlaybackAndCaptureMode()
    {
        Log.VM.Debug("Toggling capture swing mode");
        switch (_systemStateModel.SystemState)
        {
            case SystemStateEnum.None:
            case SystemStateEnum.Playback:
                // Without an active student, capture is not started: the user gets a toast, and
                // the picker event is raised instead.
                if (_activeStudentService.ActiveStudent is null)
                {
                    _toastVM.ShowToast("Please select a student");
                    ShowSwitchStudentOrGroupDropdownEvent?.Invoke();
                    return;
                }
                _systemStateModel.StartCapture();
                break;
            case SystemStateEnum.Capture:
                _systemStateModel.StopCapture();
                break;
            default:
                Log.VM.Error("SystemState not implemented: " + _systemStateModel.SystemState);
                break;
        }
    }

    /// <summary>
    /// The delegate in the message flips whatever shown state the receiver has, so one key both
    /// opens and closes the debug window; a failed send is only logged at debug level.
    /// </summary>
    static void ToggleDebugViewer()
    {
        try
        {
            Messenger.Default.Send(new MessageShowHideDebugWindow(
                new MessageShowHideDebugWindow.DoShow(isShown => !isShown)));
        }
        catch (Exception ex)
        {
            Log.VM.Debug(ex, "Could not open debug viewer window");
        }
    }

    /// <summary>
    /// Hands the tool to the drawing tools VM, which decides how selecting an already active tool
    /// is handled.
    /// </summary>
    void ToggleDrawingTool(DrawingTool tool)
    {
        _tools.DrawingTools.ToggleDrawingTool(tool);
    }

    /// <summary>
    /// Runs undo only when the command exists and reports that it can execute, so a press with
    /// nothing to undo does nothing.
    /// </summary>
    void UndoDrawing()
    {
        var undoCommand = _tools.DrawingTools.UndoDrawingCommand;
        if (undoCommand is not null && undoCommand.CanExecute(null))
        {
            undoCommand.Execute(null);
        }
    }

    /// <summary>
    /// Chooses what Space does in the current state and rewrites the description on the Space
    /// entry, so the toast that HandleKeyDown builds afterwards names the action that really ran.
    /// </summary>
    void HandleSpace()
    {
        // Finds the same HotkeyInfo instance that the key lookup uses, which is why changing
        // ActionDescription here changes the toast text.
        var space = _hotkeys.Capture.Concat(_hotkeys.Playback).FirstOrDefault(info => info.Key == Key.Space);
        if (space == null)
        {
            return;
        }

        var player = GetCurrentPlaybackService();

        // The None case is not reached through the key table, because Space is not among the
        // global keys, but it keeps direct calls from throwing.
        switch (_systemStateModel.SystemState)
        {
            case SystemStateEnum.Playback:
                space.ActionDescription = "Play/Pause";
                player?.StartOrPause();
                break;
            case SystemStateEnum.Capture:
                // While capturing, Space fires the manual trigger instead of controlling replay;
                // in any other capture state it plays or pauses the replay player, if one exists.
                if (_captureModelState == CaptureModelState.Capturing)
                {
                    space.ActionDescription = "Capture";
                    _manualTriggerModel.Execute();
                }
                else
                {
                    space.ActionDescription = "Play/Pause";
                    player?.StartOrPause();
                }
                break;
            case SystemStateEnum.None:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Acts only in Capture state, where it runs the active capture's FinishInstantReplay command
    /// if there is one; the entry shows no toast.
    /// </summary>
    void HandleEnter()
    {
        var e = _hotkeys.Capture.Concat(_hotkeys.Playback).FirstOrDefault(info => info.Key == Key.Enter);
        if (e == null)
        {
            return;
        }

        if (_systemStateModel.SystemState == SystemStateEnum.Capture)
        {
            var finishInstantReplay = _analysisCapture.ActiveCaptureVM?.FinishInstantReplay;
            finishInstantReplay?.Execute(null);
        }
    }

    /// <summary>
    /// Returns the replay player's service in Capture, the playback model itself in Playback, and
    /// null in None or when no replay player exists; any other state throws.
    /// </summary>
    IPlaybackService GetCurrentPlaybackService()
    {
        IPlaybackService player = null;

        switch (_systemStateModel.SystemState)
        {
            // Both the gather model and its replay player can be missing, for example before any
            // capture has started, and either one leaves the result null.
            case SystemStateEnum.Capture:
                if (_activeGatherModel?.ReplayPlayer != null)
                {
                    player = _activeGatherModel.ReplayPlayer.PlaybackService;
                }
                break;
            case SystemStateEnum.Playback:
                player = _playbackModel;
                break;
            case SystemStateEnum.None:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return player;
    }

    /// <summary>
    /// Opens the first take in the stack in the given viewport; the call is not awaited, so a
    /// failure does not come back to the hotkey.
    /// </summary>
    void OpenRecordingInViewPort(ViewPort viewPort)
    {
        var trialIDs = _stackVM.Takes.Select(t => t.TakeID).ToList();
        var trialIDToOpen = trialIDs.FirstOrDefault();
        // An empty stack makes FirstOrDefault return 0, so a TakeID of 0 is treated as "nothing to
        // open".
        if (trialIDToOpen != 0)
        {
            _workModel?.OpenTakeAsync(viewPort, trialIDToOpen);
        }
    }

    /// <summary>
    /// Inverts the checkbox state on the motion-capture menu VM; the menu reacts to the property
    /// change.
    /// </summary>
    void ToggleMocapSkeleton()
    {
        _motionCaptureToolsMenuVM.IsSkeletonChecked = !_motionCaptureToolsMenuVM.IsSkeletonChecked;
    }

    void ToggleMocapCoM()
    {
        _motionCaptureToolsMenuVM.IsCenterOfMassChecked = !_motionCaptureToolsMenuVM.IsCenterOfMassChecked;
    }

    void ToggleMocapTool(MotionCaptureToolsEnum tool)
    {
        _motionCaptureToolsMenuVM.ToggleTool(tool);
    }

    /// <summary>
    /// Runs the menu's clear command without a CanExecute check, unlike UndoDrawing and the layout
    /// commands.
    /// </summary>
    void ClearMocapVisuals()
    {
        _motionCaptureToolsMenuVM.ClearDataVisuals.Execute(null);
    }

    /// <summary>
    /// Gates both layout-cycling keys, so they do nothing and show no toast when no layouts are
    /// saved.
    /// </summary>
    bool HasSavedLayouts() => _layoutFavoritesVM.SavedLayouts.Count > 0;

    /// <summary>
    /// Applies the layout after the selected one, wrapping from the last back to the first; with
    /// nothing selected the index starts at -1, so the first layout is applied.
    /// </summary>
    void CycleToNextLayout()
    {
        var layouts = _layoutFavoritesVM.SavedLayouts.ToList();
        if (layouts.Count == 0) return;
        // A snapshot list is taken so that the index arithmetic cannot be upset by the collection
        // changing during the call.
        var currentIndex = _layoutFavoritesVM.SelectedLayout is { } current
            ? layouts.IndexOf(current)
            : -1;
        // With 3 layouts and index 2 selected, the next index is (2 + 1) % 3 = 0, which wraps back
        // to the first layout.
        var nextIndex = (currentIndex + 1) % layouts.Count;
        var nextLayout = layouts[nextIndex];
        if (nextLayout.ApplyLayoutCommand.CanExecute(null))
        {
            nextLayout.ApplyLayoutCommand.Execute(null);
        }
    }

    /// <summary>
    /// Applies the layout before the selected one, wrapping from the first to the last; with
    /// nothing selected the index starts at 0, so the last layout is applied.
    /// </summary>
    void CycleToPreviousLayout()
    {
        var layouts = _layoutFavoritesVM.SavedLayouts.ToList();
        if (layouts.Count == 0) return;
        var currentIndex = _layoutFavoritesVM.SelectedLayout is { } current
            ? layouts.IndexOf(current)
            : 0;
        // Adding Count keeps the value from going negative before the modulo: with 3 layouts and
        // index 0 selected, (0 - 1 + 3) % 3 = 2.
        var prevIndex = (currentIndex - 1 + layouts.Count) % layouts.Count;
        var prevLayout = layouts[prevIndex];
        if (prevLayout.ApplyLayoutCommand.CanExecute(null))
        {
            prevLayout.ApplyLayoutCommand.Execute(null);
        }
    }

    /// <summary>
    /// Key.PageUp and Key.PageDown share their numeric values with other members of the Key enum,
    /// so ToString alone may not give these names; every other key uses ToString.
    /// </summary>
    static string GetFriendlyKeyName(Key key)
    {
        return key switch
        {
            Key.PageUp => "PageUp",
            Key.PageDown => "PageDown",
            _ => key.ToString()
        };
    }
}
