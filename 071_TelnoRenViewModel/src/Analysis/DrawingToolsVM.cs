/*
 * Holds the current drawing tool, colour and line thickness for a set of registered video views,
 * and pushes each change to every one of them. Tool choices arrive from boolean toggles, three
 * tool-group view models, the views' own tool events and the port model's hit-test stream. All of
 * them end in the DrawingTool setter, which fans the value out, adjusts port hit testing and
 * transparency, and raises notifications for every per-tool flag. Undo callbacks reported by the
 * views go into a capture or a playback history, chosen by the current system state, and are
 * consumed newest first. Feature visibility comes from licensed-product observables wrapped in
 * property helpers, and Dispose releases them.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Media;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using Color = System.Windows.Media.Color;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;
using System.Reactive.Linq;

#endregion

namespace TelnoRen.ViewModel.Analysis;

public sealed class DrawingToolsVM : ReactiveObject, IDrawingToolsVM, IDisposable
{
    /// <summary>
    /// Collects the sport, hit-test and visibility subscriptions so Dispose can release them
    /// together.
    /// </summary>
    readonly DisposableGroup _subjects = new();
    readonly IMotionCaptureViewPortModel _motionCaptureViewPortModel;
    readonly ISystemStateModel _systemStateModel;
    private readonly ISettingsModel _settingsModel;
    /// <summary>
    /// Tool used by Reset, by ToggleDrawingTool when deselecting, and as the starting tool of every
    /// newly added view port.
    /// </summary>
    private const DrawingTool DefaultTool = DrawingTool.Select;
    /// <summary>
    /// Starts as Select, so the constructor's assignment of Select passes the setter's change check
    /// without fanning out or adjusting hit tests.
    /// </summary>
    DrawingTool _drawingTool = DrawingTool.Select;
    /// <summary>
    /// Registered views keyed by port; both AddViewPort and ForAllViewPorts lock on this
    /// dictionary.
    /// </summary>
    readonly Dictionary<ViewPort, IVideoViewVM> _viewPorts = new();
    Color _drawingColor;
    DrawingToolsLineThicknessEnum _drawingThickness;
    /// <summary>
    /// Capture and playback keep separate lists; GetUndoHistory picks one from the system state.
    /// </summary>
    readonly List<UndoEntry> _undoHistoryPlayback = new();
    readonly List<UndoEntry> _undoHistoryCapture = new();
    readonly ObservableAsPropertyHelper<bool> _isSelectVisibleProp;
    readonly ObservableAsPropertyHelper<bool> _isUndoVisibleProp;
    readonly ObservableAsPropertyHelper<bool> _isEraserVisibleProp;
    readonly ObservableAsPropertyHelper<bool> _isTrashVisibleProp;
    readonly ObservableAsPropertyHelper<bool> _isLineVisibleProp;
    readonly ObservableAsPropertyHelper<bool> _isArrowsVisibleProp;
    readonly ObservableAsPropertyHelper<bool> _isFreeHandVisibleProp;
    readonly ObservableAsPropertyHelper<bool> _isCircleVisibleProp;
    readonly ObservableAsPropertyHelper<bool> _isRectangleVisibleProp;
    readonly ObservableAsPropertyHelper<bool> _isSwayFigureVisibleProp;
    readonly ObservableAsPropertyHelper<bool> _isAngleVisibleProp;
    readonly ObservableAsPropertyHelper<bool> _isTextVisibleProp;
    readonly ObservableAsPropertyHelper<bool> _isMeasureVisibleProp;
    /// <summary>
    /// Backing fields for the group toggles; only their own setters write them, so choosing a plain
    /// tool does not clear them.
    /// </summary>
    bool _isLineToolGroupEnabled;
    bool _isArrowToolGroupEnabled;
    bool _isMeasureToolGroupEnabled;
    [Reactive] public bool ShowSwayTool { get; private set; }
    bool _isDisposed;
    /// <summary>
    /// True while the hit-test subscription switches to Select, so the setter skips
    /// AdjustViewPortHitTests and tool echoes from the views are ignored.
    /// </summary>
    bool _isUpdatingFromViewPort;
    ICommand? _clearDrawingsCommand;

    public DrawingToolsVM(IMotionCaptureViewPortModel motionCaptureViewPortModel,
        ISportActivityModel sportActivityModel,
        ISystemStateModel systemStateModel,
        ILicensedProductModel productModel,
        ISettingsModel settingsModel,
        ISchedulers schedulers)
    {
        _motionCaptureViewPortModel = motionCaptureViewPortModel ?? throw new ArgumentNullException(nameof(motionCaptureViewPortModel));
        _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        ArgumentNullException.ThrowIfNull(sportActivityModel);
        ArgumentNullException.ThrowIfNull(productModel);;
        // CanUndo depends on which history is active, so a state change re-raises it; Dispose
        // unhooks this handler.
        _systemStateModel.SystemStateChanged += WorkModelOnSystemStateChanged;

        // Goes through the DrawingColor setter, which also writes the colour back to settings; no
        // views exist yet, so only the field and setting change.
        DrawingColor = _settingsModel.General.DrawingToolColor.ToWindowsColor();
        DrawingTool = DrawingTool.Select;
        // Medium maps to a width of 2.5 in the setter; with no views registered, only the field is
        // set.
        DrawingThickness = DrawingToolsLineThicknessEnum.Medium;
        
        // Initialize tool group view models
        LineToolsGroupVM = new LineToolsGroupVM();
        // A selection inside any group goes straight to the DrawingTool setter, so it becomes
        // active even if that group's toggle was never set.
        LineToolsGroupVM.SelectedToolChanged += tool => DrawingTool = tool;
        
        ArrowToolsGroupVM = new ArrowToolsGroupVM();
        ArrowToolsGroupVM.SelectedToolChanged += tool => DrawingTool = tool;
        
        MeasureToolsGroupVM = new MeasureToolsGroupVM();
        MeasureToolsGroupVM.SelectedToolChanged += tool => DrawingTool = tool;

        // Sport changes drive ShowSwayTool through OnSportChanged; the subscription is kept in
        // _subjects.
        _subjects.Add(sportActivityModel.Sport.SubCatchLog(OnSportChanged));
        
        // Each visibility flag mirrors a product feature observable, and ToProperty raises a
        // change for the named property whenever that observable emits.
        _isSelectVisibleProp = productModel.Features.DrawingTools.IsSelectVisible.ToProperty(this, vm => vm.IsSelectVisible).AddTo(_subjects);
        _isUndoVisibleProp = productModel.Features.DrawingTools.IsUndoVisible.ToProperty(this, vm => vm.IsUndoVisible).AddTo(_subjects);
        _isEraserVisibleProp = productModel.Features.DrawingTools.IsEraserVisible.ToProperty(this, vm => vm.IsEraserVisible).AddTo(_subjects);
        _isTrashVisibleProp = productModel.Features.DrawingTools.IsTrashVisible.ToProperty(this, vm => vm.IsTrashVisible).AddTo(_subjects);
        _isLineVisibleProp = productModel.Features.DrawingTools.IsLineVisible.ToProperty(this, vm => vm.IsLineVisible).AddTo(_subjects);
        _isArrowsVisibleProp = productModel.Features.DrawingTools.IsArrowsVisible.ToProperty(this, vm => vm.IsArrowsVisible).AddTo(_subjects);
        _isFreeHandVisibleProp = productModel.Features.DrawingTools.IsFreeHandVisible.ToProperty(this, vm => vm.IsFreeHandVisible).AddTo(_subjects);
        _isCircleVisibleProp = productModel.Features.DrawingTools.IsCircleVisible.ToProperty(this, vm => vm.IsCircleVisible).AddTo(_subjects);
        _isRectangleVisibleProp = productModel.Features.DrawingTools.IsRectangleVisible.ToProperty(this, vm => vm.IsRectangleVisible).AddTo(_subjects);
        _isSwayFigureVisibleProp = productModel.Features.DrawingTools.IsSwayFigureVisible.ToProperty(this, vm => vm.IsSwayFigureVisible).AddTo(_subjects);
        _isAngleVisibleProp = productModel.Features.DrawingTools.IsAngleVisible.ToProperty(this, vm => vm.IsAngleVisible).AddTo(_subjects);
        _isTextVisibleProp = productModel.Features.DrawingTools.IsTextVisible.ToProperty(this, vm => vm.IsTextVisible).AddTo(_subjects);
        _isMeasureVisibleProp = productModel.Features.DrawingTools.IsMeasureVisible.ToProperty(this, vm => vm.IsMeasureVisible).AddTo(_subjects);


        // No can-execute condition is attached; UndoDrawing checks the state and an empty history
        // itself.
        UndoDrawingCommand = ReactiveCommand.Create(UndoDrawing);

        // When the port model reports hit testing on again, the tool snaps back to Select; values
        // are handled on the UI dispatcher.
        _motionCaptureViewPortModel.IsHitTestVisible
            .ObserveOn(schedulers.UiDispatcher)
            .Subscribe(isHitTestVisible =>
            {
                // False values are ignored here; AdjustViewPortHitTests is what turns hit testing
                // off when a non-Select tool is chosen.
                if(isHitTestVisible)
                {
                    try
                    {
                        // With the flag set, the setter does not call AdjustViewPortHitTests, so
                        // transparency is left untouched on this path, and tool events echoed by
                        // the views are dropped.
                        _isUpdatingFromViewPort = true;
                        // Coming back from VideoView -> select tool preferred (legacy behavior)
                        DrawingTool = DrawingTool.Select;
                    }
                    finally
                    {
                        // Cleared in finally so that an exception from a change handler cannot
                        // leave later tool changes suppressed.
                        _isUpdatingFromViewPort = false;
                    }
                }
            })
            .AddTo(_subjects);
    }

    public void Dispose()
    {
        // Repeated calls return here without doing anything.
        if(_isDisposed)
        {
            return;
        }

        try
        {
            //unsubscribe
            foreach(var vp in _viewPorts)
            {
                // Unhooks the views' events so they no longer call into this instance.
                vp.Value.UndoActionAdded -= OnUndoActionAdded;
                vp.Value.OnToolChanged -= VideoViewOnOnToolChanged;
            }

            _systemStateModel.SystemStateChanged -= WorkModelOnSystemStateChanged;
            _isSelectVisibleProp.Dispose();
            _isUndoVisibleProp.Dispose();
            _isEraserVisibleProp.Dispose();
            _isTrashVisibleProp.Dispose();
            _isLineVisibleProp.Dispose();
            _isArrowsVisibleProp.Dispose();
            _isFreeHandVisibleProp.Dispose();
            _isCircleVisibleProp.Dispose();
            _isRectangleVisibleProp.Dispose();
            _isSwayFigureVisibleProp.Dispose();
            _isAngleVisibleProp.Dispose();
            _isTextVisibleProp.Dispose();
            _isMeasureVisibleProp.Dispose();
            _subjects.Dispose();
        }
        finally
        {
            // Set in finally, so a disposal that throws part way is still not retried by a later
            // call.
            _isDisposed = true;
        }
    }
    // Tool Group View Models
    public IDrawingToolsGroupVM LineToolsGroupVM { get; set; }
    public IDrawingToolsGroupVM ArrowToolsGroupVM { get; set; }
    public IDrawingToolsGroupVM MeasureToolsGroupVM { get; set; }
    
    // Simple tools - direct properties
    public bool IsSelectEnabled
    {
        // True only while Select is current; assigning false is ignored, and deselecting happens
        // only by choosing another tool.
        get => DrawingTool == DrawingTool.Select;
        set
        {
            if (value)
                DrawingTool = DrawingTool.Select;
        }
    }
    
    public bool IsSelectVisible => _isSelectVisibleProp.Value;
    public bool IsUndoVisible => _isUndoVisibleProp.Value;
    public bool IsEraserVisible => _isEraserVisibleProp.Value;
    public bool IsTrashVisible => _isTrashVisibleProp.Value;
    public bool IsLineVisible => _isLineVisibleProp.Value;
    public bool IsArrowsVisible => _isArrowsVisibleProp.Value;
    public bool IsFreeHandVisible => _isFreeHandVisibleProp.Value;
    public bool IsCircleVisible => _isCircleVisibleProp.Value;
    public bool IsRectangleVisible => _isRectangleVisibleProp.Value;
    /// <summary>
    /// Needs both the product feature flag and a sport for which ShowSwayTool is true.
    /// </summary>
    public bool IsSwayFigureVisible => _isSwayFigureVisibleProp.Value && ShowSwayTool;
    public bool IsAngleVisible => _isAngleVisibleProp.Value;
    public bool IsTextVisible => _isTextVisibleProp.Value;
    public bool IsMeasureVisible => _isMeasureVisibleProp.Value;

    public bool IsEraserEnabled
    {
        get => DrawingTool == DrawingTool.Eraser;
        set
        {
            if (value)
                DrawingTool = DrawingTool.Eraser;
        }
    }
    

    public bool IsAngleEnabled
    {
        get => DrawingTool == DrawingTool.Angle;
        set
        {
            if (value)
                DrawingTool = DrawingTool.Angle;
        }
    }
    
    public bool IsCircleEnabled
    {
        get => DrawingTool == DrawingTool.Circle;
        set
        {
            if (value)
                DrawingTool = DrawingTool.Circle;
        }
    }
    
    public bool IsRectangleEnabled
    {
        get => DrawingTool == DrawingTool.Rectangle;
        set
        {
            if (value)
                DrawingTool = DrawingTool.Rectangle;
        }
    }
    
    public bool IsSwayEnabled
    {
        get => DrawingTool == DrawingTool.Sway;
        set
        {
            if (value)
                DrawingTool = DrawingTool.Sway;
        }
    }

    public bool IsTextEnabled
    {
        get => DrawingTool == DrawingTool.Text;
        set
        {
            if (value)
                DrawingTool = DrawingTool.Text;
        }
    }
    
    public bool IsFreehandEnabled
    {
        get => DrawingTool == DrawingTool.Freehand;
        set
        {
            if (value)
                DrawingTool = DrawingTool.Freehand;
        }
    }
    
    public bool IsZoomEnabled
    {
        get => DrawingTool == DrawingTool.Zoom;
        set
        {
            if (value)
                DrawingTool = DrawingTool.Zoom;
        }
    }
    
    // Group toggles
    public bool IsLineToolGroupEnabled 
    { 
        get => _isLineToolGroupEnabled;
        set
        {
            // The flag stores whatever is assigned, but only true changes the tool, taking the
            // group's currently selected tool.
            this.RaiseAndSetIfChanged(ref _isLineToolGroupEnabled, value);
            if (value)
                DrawingTool = LineToolsGroupVM.SelectedTool.Tool;
        }
    }
    
    public bool IsArrowToolGroupEnabled 
    { 
        get => _isArrowToolGroupEnabled;
        set
        {
            // While arrows are hidden, every assignment, true or false, is ignored and the flag
            // keeps its previous value.
            if (!IsArrowsVisible)
                return;
            
            this.RaiseAndSetIfChanged(ref _isArrowToolGroupEnabled, value);
            if (value)
                DrawingTool = ArrowToolsGroupVM.SelectedTool.Tool;
        }
    }
    
    public bool IsMeasureToolGroupEnabled 
    { 
        get => _isMeasureToolGroupEnabled;
        set
        {
            this.RaiseAndSetIfChanged(ref _isMeasureToolGroupEnabled, value);
            if (value)
                DrawingTool = MeasureToolsGroupVM.SelectedTool.Tool;
        }
    }
    
    /// <summary>
    /// In Initialized the history is null and the lifted comparison yields false; a state outside
    /// the three handled ones throws from GetUndoHistory.
    /// </summary>
    public bool CanUndo => GetUndoHistory(_systemStateModel.SystemState)?.Count > 0;

    void WorkModelOnSystemStateChanged(SystemStateEnum currentState)
    {
        this.RaisePropertyChanged(nameof(CanUndo));
    }

    private void OnSportChanged(SportEnum sportEnum)
    {
        // ShowSwayTool feeds IsSwayFigureVisible, so its change is raised here too.
        ShowSwayTool = sportEnum == SportEnum.Golf || sportEnum == SportEnum.Pickleball;
        // IsSwayFigureVisible is computed from ShowSwayTool and raises nothing itself, so it is
        // raised here.
        this.RaisePropertyChanged(nameof(IsSwayFigureVisible));
    }

    void ForAllViewPorts(Action<IVideoViewVM> act)
    {
        // Actions run while holding the same lock as AddViewPort, so a view cannot be added part
        // way through a fan-out.
        lock(_viewPorts)
        {
            foreach(var vp in _viewPorts)
            {
                act(vp.Value);
            }
        }
    }

    /// <summary>
    /// Command for clearing all drawings
    /// </summary>
    public ICommand ClearDrawingsCommand => _clearDrawingsCommand ??= ReactiveCommand.Create(ClearDrawings);

    public ICommand UndoDrawingCommand { get; }

    public Color DrawingColor
    {
        get => _drawingColor;
        set
        {
            // The save and the fan-out run even when the colour is unchanged; only the field
            // assignment and its notification are skipped.
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.DrawingToolColor, value.FromWindowsColor());
            this.RaiseAndSetIfChanged(ref _drawingColor, value);
            ForAllViewPorts(a => a.DrawingColor = value);
        }
    }
    
    public DrawingToolsLineThicknessEnum DrawingThickness
    {
        get => _drawingThickness;
        set
        {
            this.RaiseAndSetIfChanged(ref _drawingThickness, value);
            // Maps the enum to a stroke width: Thin 1, Medium 2.5, Fat 5. The field is set before
            // this switch, so an undefined value is stored and then throws.
            switch(value)
            {
                case DrawingToolsLineThicknessEnum.Thin:
                    ForAllViewPorts(a => a.DrawingThickness = 1);
                    break;
                case DrawingToolsLineThicknessEnum.Medium:
                    ForAllViewPorts(a => a.DrawingThickness = 2.5);
                    break;
                case DrawingToolsLineThicknessEnum.Fat:
                    ForAllViewPorts(a => a.DrawingThickness = 5);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value));
            }
        }
    }

    public event Action<DrawingTool>? DrawingToolChanged;

    /// <summary>
    /// Gets or sets current drawing tool. 
    /// </summary>
    public DrawingTool DrawingTool
    {
        get => _drawingTool;
        set
        {
            // An unchanged tool skips the whole block: no fan-out, no hit-test change, no
            // notifications and no event.
            if(_drawingTool != value)
            {
                this.RaiseAndSetIfChanged(ref _drawingTool, value);

                ForAllViewPorts(a => a.DrawingTool = value);

                // Tool changes that originate from the hit-test subscription must not turn hit
                // testing or transparency back on or off.
                if(!_isUpdatingFromViewPort)
                {
                    AdjustViewPortHitTests(value);
                }

                // Raise INPC for all tool properties since one of them changed
                this.RaisePropertyChanged(nameof(IsSelectEnabled));
                this.RaisePropertyChanged(nameof(IsEraserEnabled));
                this.RaisePropertyChanged(nameof(IsAngleEnabled));
                this.RaisePropertyChanged(nameof(IsCircleEnabled));
                this.RaisePropertyChanged(nameof(IsRectangleEnabled));
                this.RaisePropertyChanged(nameof(IsSwayEnabled));
                this.RaisePropertyChanged(nameof(IsTextEnabled));
                this.RaisePropertyChanged(nameof(IsFreehandEnabled));
                this.RaisePropertyChanged(nameof(IsZoomEnabled));

                // Raised last, after the views and all the per-tool flags already reflect the new
                // tool.
                DrawingToolChanged?.Invoke(value);
            }
        }
    }

    public void AddViewPort(ViewPort viewPort, IVideoViewVM videoView)
    {
        lock(_viewPorts)
        {
            // A second view for the same port is not registered and gets no event handlers.
            if(_viewPorts.ContainsKey(viewPort))
            {
                return;
            }
            
            // A new view port gets the current DrawingColor, but fixed starting values for
            // DrawingTool and DrawingThickness.
            videoView.DrawingColor = _drawingColor;
            videoView.DrawingTool = DefaultTool;
            // This is the width Medium maps to, independent of the current DrawingThickness.
            videoView.DrawingThickness = 2.5;
            
            _viewPorts.Add(viewPort, videoView);
        }
        
        // Removing before adding keeps a single handler if the same view object is added again
        // under another port.
        videoView.UndoActionAdded -= OnUndoActionAdded;
        videoView.UndoActionAdded += OnUndoActionAdded;
        
        videoView.OnToolChanged -= VideoViewOnOnToolChanged;
        videoView.OnToolChanged += VideoViewOnOnToolChanged;
    }
    
    private void VideoViewOnOnToolChanged(DrawingTool drawingTool)
    {
        // Ignores tool changes a view raises while the hit-test subscription is switching tools.
        if (!_isUpdatingFromViewPort)
        {
            DrawingTool = drawingTool;
        }
    }

    void OnUndoActionAdded(object owner, string name, Action undoAction)
    {
        var systemState = _systemStateModel.SystemState;
        var entry = new UndoEntry(name, undoAction, owner);
        var undoHistory = GetUndoHistory(systemState);
        // Actions reported in Initialized are dropped with only a debug log.
        if(undoHistory == null)
        {
            Log.VM.Debug("No undo history in state: " + systemState);
            return;
        }
        undoHistory.Add(entry);
        this.RaisePropertyChanged(nameof(CanUndo));
        // The trim runs after the add, so the list holds at most 99 entries: 99 entries plus a new
        // one makes 100, index 0 is removed, and 99 remain.
        if(undoHistory.Count >= 100)
        {
            undoHistory.RemoveAt(0);
        }
        Log.VM.Debug($"Added undo action #{undoHistory.Count} for {systemState}: {name}");
    }

    /// <summary>
    /// Capture and playback keep separate histories, so an undo only reverts actions recorded in
    /// the current state. Initialized (no take) returns null, and any other state value throws.
    /// </summary>
    List<UndoEntry>? GetUndoHistory(SystemStateEnum state)
    {
        // Capture and Playback each have their own list, Initialized has none, and any other value
        // throws.
        switch(state)
        {
            case SystemStateEnum.Capture:
                return _undoHistoryCapture;
            case SystemStateEnum.Playback:
                return _undoHistoryPlayback;
            case SystemStateEnum.Initialized:
                return null;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void Reset()
    {
        DrawingTool = DefaultTool;
    }

    public void ToggleDrawingTool(DrawingTool tool)
    {
        // Picking the current tool again deselects it: with Circle active,
        // ToggleDrawingTool(Circle) gives Select, and with Select active, toggling Select leaves
        // it unchanged.
        DrawingTool = tool == DrawingTool ? DefaultTool : tool;
    }
    
    void ClearDrawings()
    {
        Log.VM.Debug("Clearing all drawings.");

        // Drawings are cleared in every view, but only the current state's history is emptied, so
        // the other state's entries remain.
        ForAllViewPorts(a => a.ClearDrawings());

        GetUndoHistory(_systemStateModel.SystemState)?.Clear();

        this.RaisePropertyChanged(nameof(CanUndo));
    }

    void UndoDrawing()
    {
        var systemState = _systemStateModel.SystemState;
        var undoHistory = GetUndoHistory(systemState);
        if(undoHistory == null)
        {
            this.RaisePropertyChanged(nameof(CanUndo));
            Log.VM.Debug("Can't undo in state: " + systemState);
            return;
        }
        if(undoHistory.Count == 0)
        {
            this.RaisePropertyChanged(nameof(CanUndo));
            Log.VM.Warn("Nothing to undo.");
            return;
        }
        // The most recently added entry is undone first.
        var action = undoHistory.Last();

        try
        {
            // Removed before invoking, so an action that throws is logged and discarded rather
            // than retried.
            undoHistory.Remove(action);
            this.RaisePropertyChanged(nameof(CanUndo));
            action.UndoAction();
            Log.VM.Debug($"Undo completed: action ({action.Name}), state({systemState}), history({undoHistory.Count} remaining)");
        }
        catch(Exception e)
        {
            Log.VM.Error(e, $"Failed to undo drawing: action ({action.Name}), state({systemState}), history({undoHistory.Count} remaining)");
        }
    }
    
    void AdjustViewPortHitTests(DrawingTool drawingTool)
    {
        // After disposal, tool changes no longer touch the port model.
        if(_isDisposed || _motionCaptureViewPortModel == null)
        {
            return;
        }
        
        // This logic controls pop-out control to not interfere with drawing tools.
        if (drawingTool != DrawingTool.Select)
        {
            // Any tool other than Select turns hit testing off; choosing Select does not turn it
            // back on here, only transparency is switched off below.
            _motionCaptureViewPortModel.SetIsHitTestVisible(false);
        }

        _motionCaptureViewPortModel.SetIsTransparencyEnabled(drawingTool != DrawingTool.Select);
    }

    /// <summary>
    /// Pairs a display name used in log messages with the undo callback and the object that
    /// reported it.
    /// </summary>
    private sealed class UndoEntry
    {
        public UndoEntry(string name, Action undoAction, object owner)
        {
            Name = name;
            UndoAction = undoAction;
            Owner = owner;
        }

        public string Name { get; }
        public Action UndoAction { get; }
        object Owner { get; }
    }
}
