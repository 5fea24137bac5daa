/*
 * Holds the viewport debug flags and a container of debug 3D visuals for the view to bind to, and
 * keeps them in step with the saved debug settings. The constructor copies the flags and camera
 * mode once. It then subscribes to the settings' saved observable on the UI dispatcher, so each
 * later save reruns UpdateViewportSettings. That method rewrites the same flags and adds or
 * removes the plane axis and plane center visuals inside DebugVisuals. The subscription lives in
 * _cds until Dispose.
 */
using HelixToolkit.Wpf;
using MelraLin.Utils.Rx;
using TelnoRen.Utilities;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media.Media3D;
using MelraLin.Utils.Extensions;

namespace TelnoRen.ViewModel.Analysis.DataVisuals
{
    public sealed class DataVisualsDebugSettingsVM : ReactiveObject, IDataVisualsDebugSettingsVM
    {
        /// <summary>
        /// Holds the saved-settings subscription so that Dispose can stop UpdateViewportSettings
        /// from running after disposal.
        /// </summary>
        private readonly DisposableGroup _cds = new();

        /// <summary>
        /// The CameraMode string goes through Enum.TryParse, and any text that names no CameraMode
        /// member, including null, falls back to FixedPosition. No plane visuals are added here, so
        /// DebugVisuals stays empty until the first saved notification runs UpdateViewportSettings.
        /// </summary>
        public DataVisualsDebugSettingsVM(DebugSettings debugSettings, ISchedulers schedulers)
        {
            // Viewport settings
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

            // ObserveOn moves each notification onto the UI dispatcher first, because
            // UpdateViewportSettings changes DebugVisuals.Children, a WPF visual owned by the UI
            // thread, and raises the property changes that bindings read.
            debugSettings.GetSavedObservable().ObserveOn(schedulers.UiDispatcher).Subscribe(UpdateViewportSettings).AddTo(_cds);
        }

        /// <summary>
        /// Overwrites every flag, including unchanged ones; [Reactive] setters notify only when a
        /// value actually differs.
        /// </summary>
        private void UpdateViewportSettings(DebugSettings debugSettings)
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

            if (debugSettings.DataVisualsDebugSettings.ShowPlaneAxis)
            {
                // The existence check stops repeated saves with ShowPlaneAxis true from adding
                // another PlaneAxisVisual3D each time.
                if (DebugVisuals.Children.FirstOrDefault(v => v is PlaneAxisVisual3D) == null)
                {
                    DebugVisuals.Children.Add(new PlaneAxisVisual3D());
                }
            }
            else
            {
                DebugVisuals.Children.RemoveAll(v => v is PlaneAxisVisual3D);
            }

            // Uses the same add-once or remove logic for the plane center visual, independent of
            // the plane axis flag, so both, either or neither may be shown.
            if (debugSettings.DataVisualsDebugSettings.ShowPlaneCenter)
            {
                if (DebugVisuals.Children.FirstOrDefault(v => v is PlaneCenterVisual3D) == null)
                {
                    DebugVisuals.Children.Add(new PlaneCenterVisual3D());
                }
            }
            else
            {
                DebugVisuals.Children.RemoveAll(v => v is PlaneCenterVisual3D);
            }
        }

        /// <summary>
        /// Fody weaving makes each [Reactive] property raise PropertyChanged when it is set to a
        /// new value, which is how bound views see updates.
        /// </summary>
        [Reactive] public bool IsOrthographicViewport { get; set; }
        [Reactive] public CameraMode CameraMode { get; set; }
        [Reactive] public bool IsRotationEnabled { get; set; }
        [Reactive] public bool IsMoveEnabled { get; set; }
        [Reactive] public bool IsPanEnabled { get; set; }
        [Reactive] public bool IsZoomEnabled { get; set; }
        [Reactive] public bool IsChangeFieldOfViewEnabled { get; set; }
        [Reactive] public bool ShowViewCube { get; set; }
        [Reactive] public bool ShowCoordinateSystem { get; set; }
        [Reactive] public bool ShowCameraInfo { get; set; }
        [Reactive] public bool ShowCameraTarget { get; set; }
        [Reactive] public bool ShowFrameRate { get; set; }
        [Reactive] public bool ShowFieldOfView { get; set; }
        [Reactive] public bool ShowTriangleCountInfo { get; set; }
        /// <summary>
        /// Created once and never replaced, so a bound view keeps the same root while its children
        /// are added and removed.
        /// </summary>
        public ModelVisual3D DebugVisuals { get; } = new();
        /// <summary>
        /// Ends the saved-settings subscription; the flags and visuals keep their last values.
        /// </summary>
        public void Dispose() { _cds.Dispose(); }
    }
}
