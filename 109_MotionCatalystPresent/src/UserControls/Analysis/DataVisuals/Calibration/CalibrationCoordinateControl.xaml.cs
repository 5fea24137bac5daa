/*
 * Hosts an axis indicator whose camera follows the TargetCamera dependency property and whose X, Z
 * and Y axes get fixed directions and colours once, in the constructor.
 */
namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals.Calibration;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Ab3d.Cameras;
using MelraLin.WpfFramework.Helpers;


public sealed partial class CalibrationCoordinateControl : System.Windows.Controls.UserControl
{
    public CalibrationCoordinateControl()
    {
        this.InitializeComponent();

        // The second axis points along negative world Y but is labelled "Z", and the third points
        // along world Z but is labelled "Y".
        this.AxisPanel.CustomizeAxes(
            new Vector3D(1, 0, 0), "X", (Color)ColorConverter.ConvertFromString("#FFC61ED6"),
            new Vector3D(0, -1, 0), "Z", (Color)ColorConverter.ConvertFromString("#FF148EB2"),
            new Vector3D(0, 0, 1), "Y", (Color)ColorConverter.ConvertFromString("#FF11A863"));
    }

    /// <summary>
    /// The default is null, and each change runs UpdateTargetCamera so the axis panel tracks
    /// whatever camera is bound here.
    /// </summary>
    public static readonly DependencyProperty TargetCameraProperty = For<CalibrationCoordinateControl>.Register(v => v.TargetCamera, null, UpdateTargetCamera);

    private static void UpdateTargetCamera(CalibrationCoordinateControl container, DependencyPropertyChangedEventArgs<TargetPositionCamera> targetPosition)
    {
        // Setting the property back to null also passes null to the axis panel.
        container.AxisPanel.TargetCamera = targetPosition.NewValue;
    }

    public TargetPositionCamera TargetCamera
    {
        get => (TargetPositionCamera)GetValue(TargetCameraProperty);
        set => SetValue(TargetCameraProperty, value);
    }
}
