/*
 * Toolbar view model for analysis video panels: it keeps a registry of video view models keyed by
 * ViewPort and pushes zoom enablement, cursor and fit or fill zoom modes to every view registered
 * at that moment. Drawing is delegated to a DrawingToolsVM built in the constructor, which
 * receives each view accepted by AddViewPort and is reset when the work session ends. Four
 * visibility flags mirror the licensed product's drawing-tool feature observables through
 * ObservableAsPropertyHelper values, whose subscriptions are also collected in _cds and released
 * on Dispose.
 */
using MelraLin.WPF.VM;
using ReactiveUI;
using MelraLin.Utils.Rx; // for ISchedulers
using MotionCatalyst.Settings;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using System.Reactive;
using MelraLin.MotionCatalyst.DomainModel.Analysis;

namespace TelnoRen.ViewModel.Analysis.Tools;

public class ToolsVM : ReactiveObject, IToolsVM
{
    /// <summary>
    /// AddViewPort keeps the first view registered for a ViewPort and ignores later ones, so the
    /// setters and commands that loop over Values reach one view per viewport.
    /// </summary>
    private readonly Dictionary<ViewPort, IVideoViewVM> _viewPorts = new();
    private readonly DisposableGroup _cds = [];

    private Cursor _cursor;

    private Boolean _isEnabled;
    private Boolean _isZoomingEnabled;

    // Video Feature Flags Converted to Observable Boolean Flags
    private readonly ObservableAsPropertyHelper<Boolean> _isLineThicknessVisibleProp;
    private readonly ObservableAsPropertyHelper<Boolean> _isZoomAllVisibleProp;
    private readonly ObservableAsPropertyHelper<Boolean> _isColorVisibleProp;
    private readonly ObservableAsPropertyHelper<Boolean> _isZoomVisibleProp;
    private Boolean _isDisposed;

    public ToolsVM(IMotionCaptureViewPortModel motionCaptureViewPortModel, IWorkSessionModel workSessionModel, 
                    ISportActivityModel sportActivityModel, ISystemStateModel systemStateModel, ILicensedProductModel productModel,
                    ISettingsModel settingsModel, ISchedulers scheduler)
    {
        ArgumentNullException.ThrowIfNull(motionCaptureViewPortModel, nameof(motionCaptureViewPortModel));
        ArgumentNullException.ThrowIfNull(workSessionModel, nameof(workSessionModel));
        ArgumentNullException.ThrowIfNull(systemStateModel, nameof(systemStateModel));

        workSessionModel.WorkSessionEndedEvent += WorkspaceWorkSessionEndedEvent;

        // Create DrawingToolsVM
        DrawingTools = new DrawingToolsVM(motionCaptureViewPortModel, sportActivityModel, systemStateModel, productModel, settingsModel, scheduler);

        // The panel starts disabled and stays so until a caller sets IsEnabled.
        IsEnabled = false;

        // Convert enm to reaction flags
        _isLineThicknessVisibleProp = productModel.Features.DrawingTools.IsLineThicknessVisible
            .ToProperty(this, vm => vm.IsLineThicknessVisible)
            .AddTo(_cds);

        // Each helper holds the latest value pushed by its feature observable; until the first
        // push the exposed property reads false, the default for Boolean.
        _isZoomAllVisibleProp = productModel.Features.DrawingTools.IsZoomAllVisible
            .ToProperty(this, vm => vm.IsZoomAllVisible)
            .AddTo(_cds);

        _isColorVisibleProp = productModel.Features.DrawingTools.IsColorVisible
            .ToProperty(this, vm => vm.IsColorVisible)
            .AddTo(_cds);

        _isZoomVisibleProp = productModel.Features.DrawingTools.IsZoomVisible
            .ToProperty(this, vm => vm.IsZoomVisible)
            .AddTo(_cds);
    }
    public Boolean IsZoomingEnabled
    {
        get => _isZoomingEnabled;
        set
        {
            DrawingTools.IsZoomEnabled = value;
            // The stored value is read back from DrawingTools rather than taken from the incoming
            // value, so this property and every view follow whatever DrawingTools ends up holding.
            this.RaiseAndSetIfChanged(ref _isZoomingEnabled, DrawingTools.IsZoomEnabled);
            foreach (var vvm in _viewPorts.Values)
            {
                vvm.ZoomingEnabled = DrawingTools.IsZoomEnabled;
            }
        }
    }

    /// <summary>
    /// The getter builds a new DelegateCommand on every read; each instance calls FitAllVideos,
    /// which sets Fit on every registered view.
    /// </summary>
    public ICommand FitVideosCommand => new DelegateCommand(FitAllVideos);

    private void FitAllVideos()
    {
        foreach (var vvm in _viewPorts.Values)
        {
            vvm.ViewPortZoomMode = VideoZoomModeEnum.Fit;
        }
    }

    public ICommand FillVideosCommand => new DelegateCommand(FillAllVideos);

    // ---------------------------------------------------- IToolsVM interface implementation

    public Boolean IsColorVisible => _isColorVisibleProp.Value;

    public Boolean IsLineThicknessVisible => _isLineThicknessVisibleProp.Value;

    public Boolean IsZoomVisible => _isZoomVisibleProp.Value;

    public Boolean IsZoomAllVisible => _isZoomAllVisibleProp.Value;

    /// <summary>
    /// Same sweep as FitAllVideos but with Fill; a view registered afterwards keeps its own mode.
    /// </summary>
    private void FillAllVideos()
    {
        foreach (var vvm in _viewPorts.Values)
        {
            vvm.ViewPortZoomMode = VideoZoomModeEnum.Fill;
        }
    }

    public Cursor Cursor
    {
        get => _cursor;
        set
        {
            // The cursor is stored and copied only to the views present now; AddViewPort does not
            // read _cursor, so a view added later does not receive it.
            _cursor = value;
            foreach (var vvm in _viewPorts.Values)
            {
                vvm.Cursor = value;
            }
        }
    }

    public void AddViewPort(IVideoViewVM videoView, ViewPort viewPort)
    {
        // The lock makes the duplicate check and both registrations one step, and DrawingTools
        // learns about a viewport only when it was newly added here.
        lock (_viewPorts)
        {
            if (_viewPorts.ContainsKey(viewPort))
                return;

            _viewPorts.Add(viewPort, videoView);

            DrawingTools.AddViewPort(viewPort, videoView);

        }
    }


    public Boolean IsEnabled
    {
        get => _isEnabled;
        set { this.RaiseAndSetIfChanged(ref _isEnabled, value); }
    }

    public IDrawingToolsVM DrawingTools { get; }

    private void WorkspaceWorkSessionEndedEvent()
    {
        DrawingTools.Reset();
    }
    public void Dispose()
    {
        // The flag is set in finally, so after a first call, even one that throws partway, later
        // calls return at once.
        if (_isDisposed) return;

        try
        {
            _isLineThicknessVisibleProp.Dispose();
            _isZoomAllVisibleProp.Dispose();
            _isColorVisibleProp.Dispose();
            _isZoomVisibleProp.Dispose();

            // The cursor last given to the panel is shared with the views, so the panel only lets
            // go of it.
            _cursor = null;
            // _cds holds every helper attached with AddTo in the constructor.
            _cds?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

}
