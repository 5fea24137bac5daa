using System.Windows;
using System.Windows.Controls;
using Vanara.PInvoke;
using MotionCatalyst.Present.UserControls.Settings;
using MotionCatalyst.Logging;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace MotionCatalyst.Present.UserControls.Settings;

/// <summary>
/// "Detecting..." overlay shown across the settings panel while a Sensor
/// Plate discovery is running.
/// </summary>
public sealed partial class SensorPlateDetectionOverlay : UserControl
{
    public SensorPlateDetectionOverlay()
    {
        // Loads the overlay layout; showing and hiding it while discovery runs comes from its
        // bindings.
        InitializeComponent();
    }
}
