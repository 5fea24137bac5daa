using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Services;
using TelnoRen.ViewModel.Extensions;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public sealed partial class SkeletonDataVisualsVM
{
    private void InitializeCoM()
    {
        Log.Video.Info($"Initializing COM service for ViewPort {_identifier.ViewPort}");
        _centerOfMassService = new CenterOfMassService(_motionCaptureCenterOfMassModel, _motionCaptureCoMSettingsModel);
        
        // Emits again whenever motion-capture settings are saved. Results are observed on the UI
        // dispatcher because they change WPF visuals.
        _centerOfMassService.GetCenterOfMassStream(
            _identifier.ViewPort,
            Kinematic,
            _settingsModel.MotionCaptureSettings.GetSavedObservable().Select(_ => Unit.Default))
            .ObserveOn(_schedulers.UiDispatcher)
            .Subscribe(UpdateCenterOfMassFromStream)
            .AddTo(_cds);
    }

    /// <summary>
    /// A null position, the CoM setting turned off, or mocap unavailable hides the marker but keeps
    /// the visual for reuse.
    /// </summary>
    private void UpdateCenterOfMassFromStream(Model.Interfaces.Types.Length3? coMPosition)
    {
        var showCoM = _settingsModel.MotionCaptureSettings.MotionCaptureTools.IsCenterOfMassChecked;
        var mocapAvailable = _motionCaptureSettingsModel.IsMocapAvailableAndChecked.Value;
        
        // Hide if setting disabled, Mocap unavailable (tools), or no position data
        if (!showCoM || !mocapAvailable || coMPosition is null)
        {
            if (_centerOfMassVisualAdded)
            {
                _visualCollection.Remove(_centerOfMassContainer);
                _centerOfMassVisualAdded = false;
            }
            return;
        }
        
        // Create visual if needed
        if (_centerOfMassVisual is null)
        {
            // Built once and then reused. The sphere sits at the origin, and only the container's
            // translation moves it, so positions update without rebuilding geometry.
            _centerOfMassVisual = new CenterOfMassVisual3D(Kinematic.VisualScale);
            
            _centerOfMassContainer = new ModelVisual3D();
            _centerOfMassTransform = new TranslateTransform3D();
            _centerOfMassContainer.Transform = _centerOfMassTransform;
            _centerOfMassVisual.Center = new Point3D(0, 0, 0);
            _centerOfMassContainer.Children.Add(_centerOfMassVisual);
        }
        
        // Add to visual collection if not already added
        if (!_centerOfMassVisualAdded)
        {
            _visualCollection.Add(_centerOfMassContainer);
            _centerOfMassVisualAdded = true;
        }
        
        // Update position
        _centerOfMassTransform!.OffsetX = coMPosition.Value.X.Meters;
        _centerOfMassTransform.OffsetY = coMPosition.Value.Y.Meters;
        _centerOfMassTransform.OffsetZ = coMPosition.Value.Z.Meters;
    }

    /// <summary>
    /// Gets the current center of mass as a Vector3D (for mathematical calculations only).
    /// For visualization, use GetCurrentCenterOfMassForVisualization.
    /// </summary>
    public Vector3D? GetCurrentCenterOfMass()
    {
        // Reads the service directly and ignores the visibility setting; returns null before
        // InitializeCoM has run or when there is no data.
        var coM = _centerOfMassService?.GetCurrentCenterOfMass(_identifier.ViewPort);
        if (coM is null)
        {
            return null;
        }

        return new Vector3D(coM.Value.X.Meters, coM.Value.Y.Meters, coM.Value.Z.Meters);
    }

    /// <summary>
    /// Gets the current center of mass for visualization in the 3D model viewport.
    /// Returns null if CoM visualization is disabled by user settings.
    /// Use this method when the result will be rendered in the 3D UI.
    /// </summary>
    public Vector3D? GetCurrentCenterOfMassForVisualization()
    {
        // Check if user has disabled CoM visualization
        if (!_settingsModel.MotionCaptureSettings.MotionCaptureTools.IsCenterOfMassChecked)
        {
            return null;
        }
        
        return GetCurrentCenterOfMass();
    }

    /// <summary>
    /// Clears the CoM position cache.
    /// </summary>
    public void ClearCenterOfMassCache()
    {
        // Hides the marker at once; it reappears on the next stream value with a position.
        _centerOfMassService?.ClearCache(_identifier.ViewPort);

        // Also hide the visual immediately
        if (_centerOfMassVisualAdded)
        {
            _visualCollection.Remove(_centerOfMassContainer);
            _centerOfMassVisualAdded = false;
        }
    }
}
