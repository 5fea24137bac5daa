/*
 * Mirrors saved debug settings into bindable viewport properties and a container of optional 3D
 * debug visuals. The constructor copies the camera mode and the viewport flags once from the
 * supplied settings. It then subscribes to the settings' saved stream, moved onto the UI
 * dispatcher, so each save reapplies the same values through UpdateViewportSettings. That method
 * also adds or removes the plane axis and plane center visuals inside DebugVisuals. The
 * subscription is held in _cds until Dispose is called.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

namespace TelnoRen.ViewModel.Analysis.DataVisuals;

public sealed partial class DataVisualsDebugSettingsVM : ReactiveObject, IDataVisualsDebugSettingsVM
{
    /// <summary>
    /// Holds the saved-settings subscription; disposing it stops later saves from reaching
    /// UpdateViewportSettings.
    /// </summary>
    readonly DisposableGroup _cds = new DisposableGroup();
    /// <summary>
    /// Its children are changed only by UpdateViewportSettings, which keeps at most one
    /// PlaneAxisVisual3D and one PlaneCenterVisual3D in it.
    /// </summary>
    public ModelVisual3D DebugVisuals { get; } = new ModelVisual3D();

    public DataVisualsDebugSettingsVM(DebugSettings debugSettings, ISchedulers schedulers)
    {
        // Enum.TryParse fails on null, or on a string that names no CameraMode member, and then
        // the mode falls back to FixedPosition. Matching is case-sensitive, so a name with
        // different casing also gets the fallback.
        CameraMode = Enum.TryParse<CameraMode>(debugSettings.DataVisualsDebugSettings.CameraMode, out var mode) ? mode : CameraMode.FixedPosition;

        IsOrthographicViewport = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.IsOrthographicViewport;
        IsRotationEnabled = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.IsRotationEnabled;
        IsMoveEnabled = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.IsMoveEnabled;
        IsPanEnabled = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.IsPanEnabled;
        IsZoomEnabled = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.IsZoomEnabled;
        IsChangeFieldOfViewEnabled = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.IsChangeFieldOfViewEnabled;
        ShowViewCube = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowViewCube;
        ShowCoordinateSystem = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowCoordinateSystem;
        ShowCameraInfo = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowCameraInfo;
        ShowCameraTarget = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowCameraTarget;
        ShowFrameRate = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowFrameRate;
        ShowFieldOfView = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowFieldOfView;
        ShowTriangleCountInfo = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowTriangleCountInfo;

        // ObserveOn moves each save notification onto the UI dispatcher, because WPF visuals such
        // as DebugVisuals and bound properties must be changed on that thread.
        debugSettings.GetSavedObservable().ObserveOn(schedulers.UiDispatcher).Subscribe(UpdateViewportSettings).AddTo(_cds);
    }

    /// <summary>
    /// Runs once per saved settings notification and overwrites every bound flag, whether or not it
    /// changed.
    /// </summary>
    void UpdateViewportSettings(DebugSettings debugSettings)
    {
        CameraMode = Enum.TryParse<CameraMode>(debugSettings.DataVisualsDebugSettings.CameraMode, out var mode) ? mode : CameraMode.FixedPosition;
        
        IsOrthographicViewport = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.IsOrthographicViewport;
        IsRotationEnabled = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.IsRotationEnabled;
        IsMoveEnabled = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.IsMoveEnabled;
        IsPanEnabled = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.IsPanEnabled;
        IsZoomEnabled = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.IsZoomEnabled;
        IsChangeFieldOfViewEnabled = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.IsChangeFieldOfViewEnabled;
        ShowViewCube = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowViewCube;
        ShowCoordinateSystem = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowCoordinateSystem;
        ShowCameraInfo = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowCameraInfo;
        ShowCameraTarget = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowCameraTarget;
        ShowFrameRate = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowFrameRate;
        ShowFieldOfView = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowFieldOfView;
        ShowTriangleCountInfo = debugSettings.DataVisualsDebugSettings.ViewPortDebugSettings.ShowTriangleCountInfo;

        // The add is idempotent: on repeated saves with the flag still true, the existing visual
        // is found and no second copy is added.
        if (debugSettings.DataVisualsDebugSettings.ShowPlaneAxis)
        {
            if (DebugVisuals.Children.FirstOrDefault(v => v is PlaneAxisVisual3D) == null)
                DebugVisuals.Children.Add(new PlaneAxisVisual3D());
        }
        else
            DebugVisuals.Children.RemoveAll(v => v is PlaneAxisVisual3D);
        
        // Same add-or-remove pattern as the plane axis, applied to the plane center visual.
        if (debugSettings.DataVisualsDebugSettings.ShowPlaneCenter)
        {
            if (DebugVisuals.Children.FirstOrDefault(v => v is PlaneCenterVisual3D) == null)
                DebugVisuals.Children.Add(new PlaneCenterVisual3D());
        }
        else
            DebugVisuals.Children.RemoveAll(v => v is PlaneCenterVisual3D);
    }

    /// <summary>
    /// The ReactiveUI source generator supplies the backing field and a setter that raises
    /// PropertyChanged, so assignments in this class update bindings.
    /// </summary>
    [Reactive]
    public partial bool IsOrthographicViewport { get; set; }

    [Reactive]
    public partial CameraMode CameraMode { get; set; }

    [Reactive]
    public partial bool IsRotationEnabled { get; set; }

    [Reactive]
    public partial bool IsMoveEnabled { get; set; }

    [Reactive]
    public partial bool IsPanEnabled { get; set; }
    
    [Reactive]
    public partial bool IsZoomEnabled { get; set; }
    
    [Reactive]
    public partial bool IsChangeFieldOfViewEnabled { get; set; }

    [Reactive]
    public partial bool ShowViewCube { get; set; }

    [Reactive]
    public partial bool ShowCoordinateSystem { get; set; }

    [Reactive]
    public partial bool ShowCameraInfo { get; set; }

    [Reactive]
    public partial bool ShowCameraTarget { get; set; }

    [Reactive]
    public partial bool ShowFrameRate { get; set; }

    [Reactive]
    public partial bool ShowFieldOfView { get; set; }

    [Reactive]
    public partial bool ShowTriangleCountInfo { get; set; }
    
    /// <summary>
    /// Ends the settings subscription. The visuals already in DebugVisuals stay where they are.
    /// </summary>
    public void Dispose()
    {
        _cds.Dispose();
    }
}
