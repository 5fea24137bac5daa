/*
 * A view model for a debug panel that edits the data-visuals debug settings held by an injected
 * settings model. It keeps no values of its own: each getter reads through
 * _settingsModel.Debug.DataVisualsDebugSettings on every call, and each setter passes a selector
 * lambda and the new value to UpdateAndSaveIfNeeded. The setters raise no PropertyChanged here.
 * RestoreDefaultSettings is the one place that notifies bindings: it replaces the settings object
 * with a freshly constructed default and then raises change events so bound controls read the
 * defaults back. Dispose releases the command created in the constructor.
 */
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System.Collections.Generic;
using System.Reactive;
using System.Windows.Input;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class DataVisualsDebugViewVM : ReactiveObject, IDataVisualsDebugViewVM, IDisposable
{
    /// <summary>
    /// Single source of truth for every bound property; nothing is cached, so a change made to the
    /// settings elsewhere shows up on the next read.
    /// </summary>
    private readonly ISettingsModel _settingsModel;
    private readonly ReactiveCommand<Unit, Unit> _restoreDefaultCommand;
    /// <summary>
    /// Choices offered to the view for the CameraMode property, listing three of the enum's values.
    /// </summary>
    public IEnumerable<CameraMode> AvailableCameraModes { get; set; } = [CameraMode.Inspect, CameraMode.FixedPosition, CameraMode.WalkAround];
    /// <summary>
    /// Choices offered for CameraType; only these two values are listed.
    /// </summary>
    public IEnumerable<CameraTypeEnum> AvailableCameraTypes { get; set; } = new[] { CameraTypeEnum.Perspective, CameraTypeEnum.Orthographic };

    public DataVisualsDebugViewVM(ISettingsModel settingsModel)
    {
        // Throws ArgumentNullException on a null model, so the getters and setters can dereference
        // _settingsModel without checks.
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        // Wraps the synchronous restore method in a ReactiveCommand that this instance owns and
        // must dispose.
        _restoreDefaultCommand = ReactiveCommand.Create(RestoreDefaultSettings);
    }

    /// <summary>
    /// Restores the defaults by swapping the whole DataVisualsDebugSettings object, so the nested
    /// ViewPortDebugSettings and the camera values come from that type's constructor rather than
    /// being reset one by one.
    /// </summary>
    private void RestoreDefaultSettings()
    {
        var defaultSettings = new DataVisualsDebugSettings();
        // The selector picks the whole settings object, so the default instance is written and
        // saved in one call instead of one call per property.
        _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings, defaultSettings);
        
        // The getters read from the replaced object, but no binding re-reads them until these
        // events fire; each event makes the view fetch one property again.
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
    }
    /// <summary>
    /// Disposes only the restore command; the settings model is injected and is not disposed here.
    /// </summary>
    public void Dispose()
    {
        this._restoreDefaultCommand.Dispose();
    }
    
    /// <summary>
    /// Exposed as ICommand so the view can bind it without depending on ReactiveUI types.
    /// </summary>
    public ICommand RestoreDefaultCommand => _restoreDefaultCommand;
    /// <summary>
    /// Stored in the settings as a string rather than as the enum.
    /// </summary>
    public CameraMode CameraMode
    {
        // Parses the stored name back to the enum; for example a stored "Inspect" yields
        // CameraMode.Inspect, and an unrecognised name yields FixedPosition instead of throwing.
        get => Enum.TryParse<CameraMode>(_settingsModel.Debug.DataVisualsDebugSettings.CameraMode, out var parsedValue) ? parsedValue : CameraMode.FixedPosition;
        // ToString writes the enum member name, which is the form the getter's TryParse reads
        // back.
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.CameraMode, value.ToString());
    }

    public CameraTypeEnum CameraType
    {
        // Unlike CameraMode, the camera type is stored directly as the enum, so no parsing or
        // fallback applies.
        get => _settingsModel.Debug.DataVisualsDebugSettings.CameraType;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.CameraType, value);
    }
    
    /// <summary>
    /// This property and the viewport toggles after it live in the nested ViewPortDebugSettings
    /// object, one level below the camera settings.
    /// </summary>
    public bool IsOrthographicViewport
    {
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
    /// From here on the flags sit directly on DataVisualsDebugSettings rather than on the nested
    /// viewport settings.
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
    
    /// <summary>
    /// Reads and writes through the settings model like the other flags.
    /// </summary>
    public bool ShowCutoffKeypoints
    {
        get => _settingsModel.Debug.DataVisualsDebugSettings.ShowCutoffKeypoints;
        set => _settingsModel.Debug.UpdateAndSaveIfNeeded(v => v.DataVisualsDebugSettings.ShowCutoffKeypoints, value);
    }
}
