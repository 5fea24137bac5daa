/*
 * View model for an analysis tools panel. It owns a drawing tools view model and a table of video
 * views keyed by viewport, and pushes zoom mode, cursor and zoom-enabled state to each registered
 * view. Each call to AddViewPort subscribes to that view's playback window collection and to every
 * window's zoom view model. It then recomputes whether subject focus is unavailable because some
 * loaded window has no mocap data. Product feature streams drive the visibility flags, and the end
 * of a work session resets the drawing tools.
 */
#region Using Directives

using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Rx;

using MotionCatalyst.Settings;

using ReactiveUI;

using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

using System.Collections.Specialized;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Input;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;

#endregion

namespace TelnoRen.ViewModel.Analysis.Tools;

public class ToolsVM : ReactiveObject, IToolsVM, IDisposable
  {
  #region Constructors

  public ToolsVM(
    IMotionCaptureViewPortModel motionCaptureViewPortModel,
    IWorkSessionModel workSessionModel,
    ISportActivityModel sportActivityModel,
    ISystemStateModel systemStateModel,
    ILicensedProductModel productModel,
    ISettingsModel settingsModel,
    ISchedulers scheduler
    )
    {
    ArgumentNullException.ThrowIfNull(motionCaptureViewPortModel);
    ArgumentNullException.ThrowIfNull(workSessionModel);
    ArgumentNullException.ThrowIfNull(systemStateModel);

    // Whenever the work session ends, the drawing tools are reset through
    // WorkspaceWorkSessionEndedEvent.
    workSessionModel.WorkSessionEndedEvent += WorkspaceWorkSessionEndedEvent;

    DrawingTools = new DrawingToolsVM(motionCaptureViewPortModel, sportActivityModel, systemStateModel, productModel, settingsModel, scheduler);
    IsEnabled = false;

    // The field is written directly, so the constructor raises no change notifications for the
    // initial mode taken from settings.
    _currentZoomMode = settingsModel.Gui.VideoZoomMode;

    // Each feature stream is bound to a read-only property, and its helper is added to _cds so it
    // is disposed with the panel.
    _isLineThicknessVisibleProp = productModel.Features.DrawingTools.IsLineThicknessVisible
      .ToProperty(this, vm => vm.IsLineThicknessVisible, scheduler: null!)
      .AddTo(_cds);

    _isZoomAllVisibleProp = productModel.Features.DrawingTools.IsZoomAllVisible
      .ToProperty(this, vm => vm.IsZoomAllVisible, scheduler: null!)
      .AddTo(_cds);

    _isColorVisibleProp = productModel.Features.DrawingTools.IsColorVisible
      .ToProperty(this, vm => vm.IsColorVisible, scheduler: null!)
      .AddTo(_cds);

    _isZoomVisibleProp = productModel.Features.DrawingTools.IsZoomVisible
      .ToProperty(this, vm => vm.IsZoomVisible, scheduler: null!)
      .AddTo(_cds);
    }

  #endregion

  #region Fields and Locks

  private Cursor _cursor;
  private bool _isEnabled;
  private bool _isZoomingEnabled;
  private VideoZoomModeEnum _currentZoomMode;

  private readonly ObservableAsPropertyHelper<bool> _isLineThicknessVisibleProp;
  private readonly ObservableAsPropertyHelper<bool> _isZoomAllVisibleProp;
  private readonly ObservableAsPropertyHelper<bool> _isColorVisibleProp;
  private readonly ObservableAsPropertyHelper<bool> _isZoomVisibleProp;

  /// <summary>
  /// Holds one view per viewport, so a second AddViewPort call with the same viewport is ignored.
  /// </summary>
  private readonly Dictionary<ViewPort, IVideoViewVM> _viewPorts = new();
  private readonly DisposableGroup _cds = new();

  // Subscription management
  private readonly DisposableGroup _viewPortSubscriptions = new();
  /// <summary>
  /// Holds at most one subscription per window, so no window raises HasMocapData updates twice, and
  /// a removed window's subscription can be found and disposed.
  /// </summary>
  private readonly Dictionary<IViewPortWindowVM, IDisposable> _windowSubscriptions = new();

  /// <summary>
  /// Cached results of the last UpdateHasAnyMocapData run, so IsSubjectFocusUnavailable is raised
  /// only when one of them actually changes.
  /// </summary>
  private bool _hasTakeLoaded;
  private bool _anyTakeLacksMocap;
  private bool _isDisposed;

  #endregion

  #region Commands

  /// <summary>
  /// Sets every registered view first, then records the mode so the IsZoomMode flags and
  /// IsSubjectFocusUnavailable are re-raised.
  /// </summary>
  private void FitAllVideos()
    {
    foreach (var videoView in _viewPorts.Values)
      videoView.ViewPortZoomMode = VideoZoomModeEnum.ZoomFit;

    CurrentZoomMode = VideoZoomModeEnum.ZoomFit;
    }

  /// <summary>
  /// Each read of this property builds a new ReactiveCommand that wraps FitAllVideos.
  /// </summary>
  public ICommand FitVideosCommand => ReactiveCommand.Create(FitAllVideos);

  private void FillAllVideos()
    {
    foreach (var videoView in _viewPorts.Values)
      videoView.ViewPortZoomMode = VideoZoomModeEnum.ZoomFill;

    CurrentZoomMode = VideoZoomModeEnum.ZoomFill;
    }

  public ICommand FillVideosCommand => ReactiveCommand.Create(FillAllVideos);

  private void SubjectFocusAllVideos()
    {
    foreach (var videoView in _viewPorts.Values)
      videoView.ViewPortZoomMode = VideoZoomModeEnum.SubjectFocus;

    CurrentZoomMode = VideoZoomModeEnum.SubjectFocus;
    }

  public ICommand SubjectFocusVideosCommand => ReactiveCommand.Create(SubjectFocusAllVideos);

  #endregion

  #region Properties

  public VideoZoomModeEnum CurrentZoomMode
    {
    get => _currentZoomMode;
    set
      {
      // The four properties below are computed from this mode, so they are re-raised after every
      // set, even when RaiseAndSetIfChanged found no change.
      this.RaiseAndSetIfChanged(ref _currentZoomMode, value);
      this.RaisePropertyChanged(nameof(IsZoomModeFill));
      this.RaisePropertyChanged(nameof(IsZoomModeFit));
      this.RaisePropertyChanged(nameof(IsZoomModeSubjectFocus));
      this.RaisePropertyChanged(nameof(IsSubjectFocusUnavailable));
      }
    }

  public bool IsZoomModeFill => CurrentZoomMode == VideoZoomModeEnum.ZoomFill;
  public bool IsZoomModeFit => CurrentZoomMode == VideoZoomModeEnum.ZoomFit;
  public bool IsZoomModeSubjectFocus => CurrentZoomMode == VideoZoomModeEnum.SubjectFocus;

  /// <summary>
  /// For example, in SubjectFocus mode with two windows where one has no mocap data, this is true.
  /// With no windows loaded it is false in any mode.
  /// </summary>
  public bool IsSubjectFocusUnavailable => IsZoomModeSubjectFocus && _hasTakeLoaded && _anyTakeLacksMocap;

  public bool IsColorVisible => _isColorVisibleProp.Value;
  public bool IsLineThicknessVisible => _isLineThicknessVisibleProp.Value;
  public bool IsZoomVisible => _isZoomVisibleProp.Value;
  public bool IsZoomAllVisible => _isZoomAllVisibleProp.Value;

  public Cursor Cursor
    {
    get => _cursor;
    set
      {
      // Only views already registered receive the new cursor. AddViewPort does not apply the
      // stored cursor to views added later.
      _cursor = value;

      foreach (var videoView in _viewPorts.Values)
        videoView.Cursor = value;
      }
    }

  public void AddViewPort(IVideoViewVM videoView, ViewPort viewPort)
    {
    // The lock serializes concurrent AddViewPort calls on the shared view table.
    lock (_viewPorts)
      {
      if (_viewPorts.ContainsKey(viewPort))
        return;

      // The view is registered before the subscriptions and the first recompute, so
      // UpdateHasAnyMocapData already sees its windows. The collection-change subscription goes
      // into _viewPortSubscriptions and lives until Dispose.
      _viewPorts.Add(viewPort, videoView);
      DrawingTools.AddViewPort(viewPort, videoView);

      // Subscribe to all existing windows
      foreach (var window in videoView.PlaybackWindowVMs)
        SubscribeToWindowMocapData(window);

      // Subscribe to collection changes to handle dynamic window additions/removals
      System.Reactive.Linq.Observable
        .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
          h => ((INotifyCollectionChanged)videoView.PlaybackWindowVMs).CollectionChanged += h,
          h => ((INotifyCollectionChanged)videoView.PlaybackWindowVMs).CollectionChanged -= h)
        .Subscribe(e =>
          {
          // Add, Remove and Replace keep _windowSubscriptions in step with the collection's items.
          // Any other action only triggers the recompute below.
          switch (e.EventArgs.Action)
            {
            case NotifyCollectionChangedAction.Add:
              if (e.EventArgs.NewItems != null)
                foreach (IViewPortWindowVM window in e.EventArgs.NewItems)
                  SubscribeToWindowMocapData(window);
              break;

            case NotifyCollectionChangedAction.Remove:
              if (e.EventArgs.OldItems != null)
                foreach (IViewPortWindowVM window in e.EventArgs.OldItems)
                  UnsubscribeFromWindowMocapData(window);
              break;

            case NotifyCollectionChangedAction.Replace:
              if (e.EventArgs.OldItems != null)
                foreach (IViewPortWindowVM window in e.EventArgs.OldItems)
                  UnsubscribeFromWindowMocapData(window);
              if (e.EventArgs.NewItems != null)
                foreach (IViewPortWindowVM window in e.EventArgs.NewItems)
                  SubscribeToWindowMocapData(window);
              break;

            // A Reset carries no OldItems, so every window subscription across all views is
            // dropped and rebuilt from all views' current windows, not just this one.
            case NotifyCollectionChangedAction.Reset:
              // Clear all subscriptions and re-subscribe
              foreach (var subscription in _windowSubscriptions.Values)
                subscription.Dispose();
              _windowSubscriptions.Clear();

              foreach (var window in _viewPorts.Values.SelectMany(v => v.PlaybackWindowVMs))
                SubscribeToWindowMocapData(window);
              break;
            }
          // Recomputes after any change, because added or removed windows alter both the window
          // count and the mocap check.
          UpdateHasAnyMocapData();
          })
        .AddTo(_viewPortSubscriptions);

      // Sets the flags for the windows this view already had at registration.
      UpdateHasAnyMocapData();
      }
    }

  private void SubscribeToWindowMocapData(IViewPortWindowVM window)
    {
    // Skips windows already tracked, such as ones re-announced by a Reset rebuild.
    if (_windowSubscriptions.ContainsKey(window))
      return;

    // Subscribe to HasMocapData property changes on this window's Zoom VM
    if (window.Zoom is INotifyPropertyChanged npc)
      {
      // Only windows whose Zoom raises PropertyChanged get a subscription. Other windows are still
      // counted by UpdateHasAnyMocapData, but a change in their mocap state is not noticed until
      // the next recompute.
      var subscription = System.Reactive.Linq.Observable
        .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
          h => npc.PropertyChanged += h,
          h => npc.PropertyChanged -= h)
        .Where(e => e.EventArgs.PropertyName == nameof(IZoomVM.HasMocapData))
        .Subscribe(_ => UpdateHasAnyMocapData());

      _windowSubscriptions[window] = subscription;
      }
    }

  private void UnsubscribeFromWindowMocapData(IViewPortWindowVM window)
    {
    if (_windowSubscriptions.TryGetValue(window, out var subscription))
      {
      subscription.Dispose();
      _windowSubscriptions.Remove(window);
      }
    }

  /// <summary>
  /// Scans every window of every registered view. For example, three windows whose HasMocapData is
  /// true, true and false give hasTakeLoaded true and anyMissingMocap true.
  /// </summary>
  private void UpdateHasAnyMocapData()
    {
    var allWindows = _viewPorts.Values
      .SelectMany(v => v.PlaybackWindowVMs)
      .ToList();

    bool hasTakeLoaded = allWindows.Count > 0;
    // This is false when the list is empty, so with no windows both flags end up false.
    bool anyMissingMocap = allWindows.Any(w => !w.Zoom.HasMocapData);

    if (_hasTakeLoaded != hasTakeLoaded || _anyTakeLacksMocap != anyMissingMocap)
      {
      _hasTakeLoaded = hasTakeLoaded;
      _anyTakeLacksMocap = anyMissingMocap;
      this.RaisePropertyChanged(nameof(IsSubjectFocusUnavailable));
      }
    }

  public bool IsEnabled
    {
    get => _isEnabled;
    set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
    }

  public bool IsZoomingEnabled
    {
    get => _isZoomingEnabled;
    set
      {
      // The value is handed to the drawing tools first and then read back. What is stored here and
      // pushed to the views is whatever DrawingTools.IsZoomEnabled ends up holding, which need not
      // equal value.
      DrawingTools.IsZoomEnabled = value;

      this.RaiseAndSetIfChanged(ref _isZoomingEnabled, DrawingTools.IsZoomEnabled);

      foreach (var videoView in _viewPorts.Values)
        videoView.ZoomingEnabled = DrawingTools.IsZoomEnabled;
      }
    }

  public IDrawingToolsVM DrawingTools { get; }

  /// <summary>
  /// Called for the work session's end event wired in the constructor.
  /// </summary>
  private void WorkspaceWorkSessionEndedEvent() => DrawingTools.Reset();

  #endregion

  #region Disposable

  public void Dispose()
    {
    // A second call does nothing.
    if (_isDisposed)
      return;

    try
      {
      _isLineThicknessVisibleProp?.Dispose();
      _isZoomAllVisibleProp?.Dispose();
      _isColorVisibleProp?.Dispose();
      _isZoomVisibleProp?.Dispose();
      // The cursor last given to the panel is shared with the views, so the panel only lets go
      // of it.
      _cursor = null;
      _cds?.Dispose();
      _viewPortSubscriptions?.Dispose();

      // Window subscriptions are kept outside the disposable groups, so they are disposed here one
      // by one and the table is emptied.
      foreach (var subscription in _windowSubscriptions.Values)
        subscription.Dispose();
      _windowSubscriptions.Clear();
      }
    finally
      {
      // Set in finally, so even if one disposal throws, later calls still return early.
      _isDisposed = true;
      }
    }

  #endregion
  }
