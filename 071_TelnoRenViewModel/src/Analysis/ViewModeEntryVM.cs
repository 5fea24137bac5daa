using System;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.ViewModel.Analysis;

/// <summary>
///     VM representing an entry for a <see cref="ViewMode"/>.
/// </summary>
public sealed class ViewModeEntryVM : ReactiveObject, IViewModeEntryVM, IDisposable
{
    private readonly ObservableAsPropertyHelper<bool> _visibilityProp;
    private readonly DisposableGroup                  _cds;

    /// <summary>
    ///     Creates instance of <see cref="ViewModeEntryVM"/>.
    /// </summary>
    /// <param name="viewMode">The corresponding <see cref="ViewMode"/>.</param>
    /// <param name="featureFlagsModel">The <see cref="IFeatureFlagsModel"/>.</param>
    /// <param name="systemStateModel">The <see cref="ISystemStateModel"/>.</param>
    public ViewModeEntryVM(ViewMode                           viewMode,          IFeatureFlagsModel featureFlagsModel,
                           ISystemStateModel systemStateModel)
    {
        ViewMode  = viewMode;
        IsEnabled = true;

        var visibilityB = featureFlagsModel
                         .DataBoxLayout
                         .GetVisibilityByViewMode(viewMode);

        // The entry is shown only when its feature flag is on. In capture, view modes that are not
        // available for capture are hidden as well. CombineLatest emits nothing until both the
        // flag and the state have produced a value, so Visibility stays false until then.
        _visibilityProp = visibilityB
                         .CombineLatest(systemStateModel.SystemStateObservable,
                                        (flag, state) => flag && ( IsAvailableForCapture(viewMode) || state != SystemStateEnum.Capture ))
                         .ToProperty(this,
                                     p => p.Visibility)
                         .AddTo(_cds = new DisposableGroup());
    }

    /// <summary>
    ///     The <see cref="ViewMode"/> for this entry.
    /// </summary>
    public ViewMode ViewMode { get; init; }

    /// <summary>
    ///     Whether this entry is enabled.
    /// </summary>
    public bool IsEnabled { get; init; }

    /// <summary>
    ///     Whether to show this VM.
    /// </summary>
    public bool Visibility => _visibilityProp.Value;

    private bool IsAvailableForCapture(ViewMode viewMode)
    {
        // The two-take modes (Compare, Overlay) are the only ones hidden during capture.
        return viewMode is not ViewMode.Compare and not ViewMode.Overlay;
    }

    private bool _isDisposed;

    public void Dispose()
    {
        if(_isDisposed) return;

        // The helper is added to _cds, so disposing the group releases it. The second Dispose on
        // the helper is only a repeat.
        _cds?.Dispose();
        _visibilityProp?.Dispose();
        _isDisposed = true;
    }
}
