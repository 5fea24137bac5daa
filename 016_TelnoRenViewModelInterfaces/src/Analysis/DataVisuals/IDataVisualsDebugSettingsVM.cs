/*
 * Holds the debug options for the 3D data visuals viewport, which IDataVisualsViewPortVM exposes:
 * orthographic projection, the HelixToolkit camera mode, which camera interactions are allowed,
 * which diagnostic overlays are shown, and a container of debug visuals. Every member is
 * read-only, so consumers can only observe these values.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.Rx;
using HelixToolkit.Wpf;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media.Media3D;
using MelraLin.Utils.Rx;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals
{
    public interface IDataVisualsDebugSettingsVM : IDisposable
    {
        bool IsOrthographicViewport { get; }

        CameraMode CameraMode { get; }

        bool IsRotationEnabled { get; }
        bool IsMoveEnabled { get; }
        bool IsPanEnabled { get; }
        bool IsZoomEnabled { get; }
        bool IsChangeFieldOfViewEnabled { get; }

        bool ShowViewCube { get; }
        bool ShowCoordinateSystem { get; }
        bool ShowCameraInfo { get; }
        bool ShowCameraTarget { get; }
        bool ShowFrameRate { get; }
        bool ShowFieldOfView { get; }
        bool ShowTriangleCountInfo { get; }

        ModelVisual3D DebugVisuals { get; }
    }
}
