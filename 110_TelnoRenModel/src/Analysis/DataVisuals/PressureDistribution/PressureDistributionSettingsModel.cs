/*
 * Exposes the pressure-distribution display settings (color, visibility, size and transparency) as
 * observable properties seeded from the saved general settings, plus a flag telling whether
 * pressure data is available. Each setter first saves through the settings model and then pushes
 * the value to its property. Visibility is saved separately for live and playback modes, so a
 * subscription to system-state changes re-reads it for the new mode. Two further subscriptions
 * feed the availability flag, one for Capture/Live and one for Playback. All subscriptions are
 * held in _cds and released with the properties in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.Model.Analysis.DataVisuals.PressureDistribution;

public sealed class PressureDistributionSettingsModel : IPressureDistributionSettingsModel
{
    public PressureDistributionSettingsModel(IAnalysisLiveModel liveModel, ICaptureSources captureSources, IPlaybackModel playbackModel, ISettingsModel settingsModel, ISystemStateModel systemStateModel)
    {
        ArgumentNullException.ThrowIfNull(liveModel);
        ArgumentNullException.ThrowIfNull(captureSources);
        ArgumentNullException.ThrowIfNull(playbackModel);
        ArgumentNullException.ThrowIfNull(systemStateModel);

        // _settingsModel must be assigned before the visibility value is computed below, because
        // GetCurrentShowPressureDistributionValue reads it.
        this._settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));

        _color = new ObservableProperty<Color>(this._settingsModel.General.PressureDistribution.Color);

        this._systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
        var showPressureDistribution = this.GetCurrentShowPressureDistributionValue(systemStateModel.SystemState);
        _showPressureDistribution = new ObservableProperty<bool>(showPressureDistribution);

        _size = new ObservableProperty<DataVisualsArrowSizeEnum>(this._settingsModel.General.PressureDistribution.Size);
        _transparency = new ObservableProperty<int>(this._settingsModel.General.PressureDistribution.Transparency);

        // Subscribe to SystemState changes to update ShowPressureDistribution when mode changes
        systemStateModel.SystemStateObservable
            .Subscribe(state =>
            {
                // Every mode change replaces the shown value with the saved flag for that mode.
                // For example, moving from Live to Playback shows
                // ShowPressureDistributionPlayback.
                _showPressureDistribution.Value = this.GetCurrentShowPressureDistributionValue(state);
            })
            .AddTo(_cds);

        // Subscribe to live data availability changes
        systemStateModel.SystemStateObservable
            .CombineLatest(
                liveModel.IsRunning,
                captureSources.Sources.Connect().ToCollection(),
                (state, isRunning, sources) => (state, isRunning, sources))
            .Where(v => v.state is SystemStateEnum.Capture or SystemStateEnum.Live)
            .Select(v => IsDataAvailableCapture(v.isRunning, v.sources, v.state))
            .Subscribe(v => _isDataAvailable.Value = v)
            .AddTo(_cds);

        // Subscribe to playback data availability changes
        systemStateModel.SystemStateObservable
            .CombineLatest(
                playbackModel.ActivePlaybackTakeA,
                playbackModel.ActivePlaybackTakeB,
                (state, takeA, takeB) => (state, takeA, takeB))
            .Where(v => v.state == SystemStateEnum.Playback)
            .Select(v => IsDataAvailablePlayback(v.takeA, v.takeB))
            .Subscribe(v => _isDataAvailable.Value = v)
            .AddTo(_cds);
    }

    /// <summary>
    /// Starts false and is written by both availability pipelines. Each pipeline emits only in its
    /// own states, so in any other state neither emits and the last value stays.
    /// </summary>
    private readonly ObservableProperty<bool> _isDataAvailable = new(false);
    private readonly DisposableGroup _cds = new();
    private bool _isDisposed;
    private readonly ISettingsModel _settingsModel;
    private readonly ISystemStateModel _systemStateModel;


    /// <summary>
    /// Gets the current value of ShowPressureDistribution based on the current system mode.
    /// </summary>
    private bool GetCurrentShowPressureDistributionValue(SystemStateEnum state)
    {
        // Capture and Live read the live flag and Playback reads the playback flag. Any other
        // state falls back to the live flag.
        return state switch
        {
            SystemStateEnum.Capture or SystemStateEnum.Live => this._settingsModel.General.PressureDistribution.ShowPressureDistributionLive,
            SystemStateEnum.Playback => this._settingsModel.General.PressureDistribution.ShowPressureDistributionPlayback,
            _ => this._settingsModel.General.PressureDistribution.ShowPressureDistributionLive
        };
    }

    /// <summary>
    /// Returns true only when the live model is running, the state equals Live and at least one
    /// capture source is a pressure pad. An empty source list gives false.
    /// </summary>
    private static bool IsDataAvailableCapture(bool isRunning, IEnumerable<ICaptureModelSource> captureSources, SystemStateEnum state)
    {
        return isRunning
            && state == SystemStateEnum.Live
            && captureSources.Any(c => c.DeviceType is DeviceType.PressurePad);
    }

    /// <summary>
    /// A null entry or a null take counts as having no data. One take with CoP distribution data is
    /// enough to return true.
    /// </summary>
    private static bool IsDataAvailablePlayback(PlaybackModelTakeEntry takeA, PlaybackModelTakeEntry takeB)
    {
        return (takeA?.Take != null && takeA.Take.HasCoPDistributionData())
            || (takeB?.Take != null && takeB.Take.HasCoPDistributionData());
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally block marks the instance disposed even if one of the disposals throws, so a
        // later call returns early instead of trying again.
        try
        {
            _color.Dispose();
            _showPressureDistribution.Dispose();
            _size.Dispose();
            _transparency.Dispose();
            _isDataAvailable.Dispose();

            _cds.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public IObservableProperty<bool> IsDataAvailable => _isDataAvailable;

    public IObservableProperty<Color> Color => _color;
    public void SetColor(Color value)
    {
        // The value is saved before the property changes, so observers of Color only see values
        // that have been passed to the settings model.
        this._settingsModel.General.UpdateAndSaveIfNeeded(v => v.PressureDistribution.Color, value);
        _color.Value = value;
    }
    public IObservableProperty<bool> ShowPressureDistribution => _showPressureDistribution;
    /// <summary>
    /// Only Capture and Playback save the value. In any other state the property still changes, but
    /// the saved live flag is not updated, and the next mode change re-reads the saved flag.
    /// </summary>
    public void SetShowPressureDistribution(bool value)
    {
        // Save to the appropriate setting based on the current mode
        switch (this._systemStateModel.SystemState)
        {
            case SystemStateEnum.Capture: // Live is an alias of Capture
                this._settingsModel.General.UpdateAndSaveIfNeeded(v => v.PressureDistribution.ShowPressureDistributionLive, value);
                break;
            case SystemStateEnum.Playback:
                this._settingsModel.General.UpdateAndSaveIfNeeded(v => v.PressureDistribution.ShowPressureDistributionPlayback, value);
                break;
        }

        _showPressureDistribution.Value = value;
    }
    public IObservableProperty<DataVisualsArrowSizeEnum> Size => _size;
    public void SetSize(DataVisualsArrowSizeEnum value)
    {
        this._settingsModel.General.UpdateAndSaveIfNeeded(v => v.PressureDistribution.Size, value);
        _size.Value = value;
    }
    public IObservableProperty<int> Transparency => _transparency;
    /// <summary>
    /// The value is passed to the settings and the property as given, with no range check here.
    /// </summary>
    public void SetTransparency(int value)
    {
        this._settingsModel.General.UpdateAndSaveIfNeeded(v => v.PressureDistribution.Transparency, value);
        _transparency.Value = value;
    }

    /// <summary>
    /// These backing fields are assigned in the constructor from the saved settings before any
    /// subscription is made.
    /// </summary>
    private readonly ObservableProperty<Color> _color;
    private readonly ObservableProperty<DataVisualsArrowSizeEnum> _size;
    private readonly ObservableProperty<bool> _showPressureDistribution;
    private readonly ObservableProperty<int> _transparency;
}
