/*
 * Represents one selectable view mode whose visibility depends on a feature flag and on the system
 * state. The mode's flag is combined with the system state stream, and the result is published as
 * Visibility through a property helper held in a disposable group. Dispose releases both once.
 */
using System.Reactive;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

public sealed class ViewModeEntryVM : ReactiveObject, IViewModeEntryVM
{
    private bool _isDisposed;

    private readonly ObservableAsPropertyHelper<bool> _visibilityProp;

    private readonly DisposableGroup _cds = [];

    public ViewModeEntryVM(ViewMode viewMode, IFeatureFlagsModel featureFlagsModel, ISystemStateModel systemStateModel)
    {
        ViewMode = viewMode;
        IsEnabled = true;

        IObservableProperty<bool> featureFlag = featureFlagsModel.DataBoxLayout.GetVisibilityByViewMode(viewMode);

        // Visible only when the flag is on and the mode either works during capture or the system
        // is not capturing. With the flag on, AxisOnVideo is hidden in Capture but shown in
        // Playback. No value is produced until both sources have emitted.
        _visibilityProp = featureFlag
            .CombineLatest(systemStateModel.SystemStateObservable,
                (flag, state) => flag && (IsAvailableForCapture(viewMode) || state != SystemStateEnum.Capture))
            .ToProperty(this, p => p.Visibility)
            .AddTo(_cds);
    }

    [Reactive] public ViewMode ViewMode { get; init; }

    [Reactive] public bool IsEnabled { get; init; }

    public bool Visibility => _visibilityProp.Value;

    private bool IsAvailableForCapture(ViewMode viewMode) => viewMode != ViewMode.AxisOnVideo && viewMode != ViewMode.NoOverlay;

    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _cds?.Dispose();
            _visibilityProp?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
