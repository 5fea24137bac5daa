/*
 * Exposes the data-visuals debug settings as bindable properties that read from and write straight
 * through to `_settingsModel.Debug.DataVisualsDebugSettings`. There are no backing fields, so the
 * settings model holds all state and every getter re-reads it. Every setter passes a selector
 * expression and the new value to `UpdateAndSaveIfNeeded`, and raises no `PropertyChanged` of its
 * own. `RestoreDefaultSettings`, run through `RestoreDefaultCommand`, replaces the whole settings
 * object with a fresh default instance. It then raises `PropertyChanged` for each settings-backed
 * property so bound controls re-read the new values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.WPF.VM;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class DataVisualsDebugViewVM : ReactiveUI.ReactiveObject, IDataVisualsDebugViewVM, IDisposable
{
    /// <summary>
    /// Sole source of every property value; getters read through it on each access instead of
    /// caching.
    /// </summary>
    private readonly ISettingsModel _settingsModel;
    /// <summary>
    /// Built once in the constructor and handed out unchanged by `RestoreDefaultCommand`.
    /// </summary>
    private readonly DelegateCommand _restoreDefaultCommand;

    /// <summary>
    /// Choices offered to the view for `CameraMode`; it includes `FixedPosition`, the value the
    /// `CameraMode` getter falls back to.
    /// </summary>
    public IEnumerable<CameraMode> AvailableCameraModes { get; set; } =
    [
        CameraMode.Inspector,
        CameraMode.FixedPosition,
        CameraMode.WalkAround
    ];

    public IEnumerable<CameraTypeEnum> AvailableCameraTypes { get; set; } =
    [
        CameraTypeEnum.Perspective,
        CameraTypeEnum.Orthographic
    ];

    public DataVisualsDebugViewVM(ISettingsModel settingsModel)
    {
        // Failing here at construction avoids a later failure on the first binding read, since
        // every property dereferences this field.
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _restoreDefaultCommand = new DelegateCommand(RestoreDefaultSettings);
    }

    private void RestoreDefaultSettings()
    {
        // A freshly constructed object carries whatever defaults its type initialises, including
        // the nested `ViewPortDebugSettings`, so one assignment resets every value below.
        var defDataVisualsSettings = new DataVisualsDebugSettings();
        // The selector targets the whole `DataVisualsDebugSettings` object, so the viewport
        // sub-settings are replaced along with the top-level flags.
        _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings, defDataVisualsSettings);

        // The properties have no fields of their own, so bound controls keep showing old values
        // until each name is raised. A settings-backed property added later must also be listed
        // here, or it will not refresh after a reset. `AvailableCameraModes` and
        // `AvailableCameraTypes` are not raised because they do not depend on the settings.
        this.RaisePropertyChanged(nameof(CameraMode));
        this.RaisePropertyChanged(nameof(CameraType));

        this.RaisePropertyChanged(nameof(IsOrthographicViewport));
        this.RaisePropertyChanged(nameof(IsRotationEnabled));
        this.RaisePropertyChanged(nameof(IsMoveEnabled));
        this.RaisePropertyChanged(nameof(IsPanEnabled));
        this.RaisePropertyChanged(nameof(IsZoomEnabled));
        this.RaisePropertyChanged(nameof(IsChangeFieldOfViewEnabled));

        this.RaisePropertyChanged(nameof(ShowViewCube));
        this.RaisePropertyChanged(nameof(ShowCoordinateSystem));
        this.RaisePropertyChanged(nameof(ShowCameraInfo));
        this.RaisePropertyChanged(nameof(ShowCameraTarget));
        this.RaisePropertyChanged(nameof(ShowFrameRate));
        this.RaisePropertyChanged(nameof(ShowFieldOfView));
        this.RaisePropertyChanged(nameof(ShowTriangleCountInfo));

        this.RaisePropertyChanged(nameof(ShowPlaneAxis));
        this.RaisePropertyChanged(nameof(ShowPlaneCenter));
        
        this.RaisePropertyChanged(nameof(ShowPoseKeyPoint));
        this.RaisePropertyChanged(nameof(ShowPoseKeyPointName));
        this.RaisePropertyChanged(nameof(ShowPoseKeyPointScore));
        
        this.RaisePropertyChanged(nameof(ShowPersonBoundingBox));
        this.RaisePropertyChanged(nameof(ShowPersonBoundingBoxMaxScore));
        this.RaisePropertyChanged(nameof(ShowCutoffKeypoints));
    }

    /// <summary>
    /// The class creates no subscriptions, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
        
    }

    #region IDataVisualsDebugViewVM

    public ICommand RestoreDefaultCommand => _restoreDefaultCommand;
    
    public CameraMode CameraMode
    {
        // Camera mode is stored as a string and parsed case-sensitively on each read. A stored
        // "WalkAround" yields `WalkAround`, while null, empty or unknown text such as "Orbit"
        // yields `FixedPosition`. `Enum.TryParse` also accepts numeric text, which can produce a
        // value no member names.
        get => Enum.TryParse(_settingsModel.Debug.DataVisualsDebugSettings.CameraMode, out CameraMode mode) ?
            mode :
            CameraMode.FixedPosition;
        // Stores the member name via `ToString()`, which is the form the getter parses back.
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.CameraMode, value.ToString());
    }
    
    public CameraTypeEnum CameraType
    {
        // Unlike `CameraMode`, this is stored as the enum itself, so no parsing or fallback is
        // involved.
        get => _settingsModel.Debug.DataVisualsDebugSettings.CameraType;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.CameraType, value);
    }

    public bool IsOrthographicViewport
    {
        // This property and those down to `ShowTriangleCountInfo` live on the nested
        // `ViewPortDebugSettings` object, and their setter selectors reach through both levels.
        get => _settingsModel.Debug.DataVisualsDebugSettings.ViewPortDebugSettings.IsOrthographicViewport;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ViewPortDebugSettings.IsOrthographicViewport, value);
    }
    
    public bool IsRotationEnabled
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ViewPortDebugSettings.IsRotationEnabled;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ViewPortDebugSettings.IsRotationEnabled, value);
    }
    
    public bool IsMoveEnabled
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ViewPortDebugSettings.IsMoveEnabled;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ViewPortDebugSettings.IsMoveEnabled, value);
    }
    
    public bool IsPanEnabled
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ViewPortDebugSettings.IsPanEnabled;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ViewPortDebugSettings.IsPanEnabled, value);
    }
    
    public bool IsZoomEnabled
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ViewPortDebugSettings.IsZoomEnabled;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ViewPortDebugSettings.IsZoomEnabled, value);
    }
    
    public bool IsChangeFieldOfViewEnabled
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ViewPortDebugSettings.IsChangeFieldOfViewEnabled;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ViewPortDebugSettings.IsChangeFieldOfViewEnabled, value);
    }
    
    public bool ShowViewCube
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ViewPortDebugSettings.ShowViewCube;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ViewPortDebugSettings.ShowViewCube, value);
    }
    
    public bool ShowCoordinateSystem
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ViewPortDebugSettings.ShowCoordinateSystem;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ViewPortDebugSettings.ShowCoordinateSystem, value);
    }
    
    public bool ShowCameraInfo
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ViewPortDebugSettings.ShowCameraInfo;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ViewPortDebugSettings.ShowCameraInfo, value);
    }

    public bool ShowCameraTarget
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ViewPortDebugSettings.ShowCameraTarget;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ViewPortDebugSettings.ShowCameraTarget, value);
    }

    public bool ShowFrameRate
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ViewPortDebugSettings.ShowFrameRate;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ViewPortDebugSettings.ShowFrameRate, value);
    }

    public bool ShowFieldOfView
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ViewPortDebugSettings.ShowFieldOfView;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ViewPortDebugSettings.ShowFieldOfView, value);
    }
    
    public bool ShowTriangleCountInfo
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ViewPortDebugSettings.ShowTriangleCountInfo;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ViewPortDebugSettings.ShowTriangleCountInfo, value);
    }

    /// <summary>
    /// From here on the flags sit directly on `DataVisualsDebugSettings` rather than on its
    /// viewport sub-settings.
    /// </summary>
    public bool ShowPlaneAxis
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ShowPlaneAxis;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ShowPlaneAxis, value);
    }
    
    public bool ShowPlaneCenter
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ShowPlaneCenter;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ShowPlaneCenter, value);
    }
    
    public bool ShowPoseKeyPoint
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ShowPoseKeyPoint;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ShowPoseKeyPoint, value);
    }
    
    public bool ShowPoseKeyPointName
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ShowPoseKeyPointName;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ShowPoseKeyPointName, value);
    }
    
    public bool ShowPoseKeyPointScore
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ShowPoseKeyPointScore;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ShowPoseKeyPointScore, value);
    }
    
    public bool ShowPersonBoundingBox
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ShowPersonBoundingBox;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ShowPersonBoundingBox, value);
    }
    
    public bool ShowPersonBoundingBoxMaxScore
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ShowPersonBoundingBoxMaxScore;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ShowPersonBoundingBoxMaxScore, value);
    }
    
    public bool ShowCutoffKeypoints
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ShowCutoffKeypoints;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ShowCutoffKeypoints, value);
    }
    #endregion
}
