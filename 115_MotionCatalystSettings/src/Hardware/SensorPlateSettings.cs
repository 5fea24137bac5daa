using System;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Sensor plate settings
/// </summary>
public class SensorPlateSettings
{
    private SingleSensorPlateSettings _singleSensorPlate;
    private DualSensorPlateSettings _dualSensorPlate;
    private AxioForceSettings _axioForce;

    public SensorPlateSettings()
    {
        OnlyUseConfiguredDeviceLayouts = false;
        // With no layout chosen, the default is a single centered plate.
        Layout = SensorPlateLayout.SingleCentered;
        SingleSensorPlate = new SingleSensorPlateSettings();
        DualSensorPlate = new DualSensorPlateSettings();
        AxioForce = new AxioForceSettings();
    }

    /// <summary>
    /// If any other hardware configuration is selected, it overrides the sensor plate layout configured here.
    /// This is useful when changing launch monitors, for example, should also switch the hardware configuration.
    /// </summary>
    public bool OnlyUseConfiguredDeviceLayouts { get; set; }

    /// <summary>
    /// How the sensor plates are configured in this system.
    /// </summary>
    public SensorPlateLayout Layout { get; set; }

    /// <summary>
    /// The plate if a single sensor plate is configured.
    /// </summary>
    public SingleSensorPlateSettings SingleSensorPlate
    {
        get => _singleSensorPlate;
        // These sub-settings can never be set to null, so readers need not check for it.
        set => _singleSensorPlate = value ?? throw new ArgumentNullException(nameof(value), "Violates [NotNull] contract.");
    }

    /// <summary>
    /// The plates if a dual sensor plate configuration is configured.
    /// </summary>
    public DualSensorPlateSettings DualSensorPlate
    {
        get => _dualSensorPlate;
        set => _dualSensorPlate = value ?? throw new ArgumentNullException(nameof(value), "Violates [NotNull] contract.");
    }

    /// <summary>
    /// AxioForge-specific settings.
    /// </summary>
    public AxioForceSettings AxioForce
    {
        get => _axioForce;
        set => _axioForce = value ?? throw new ArgumentNullException(nameof(value), "Violates [NotNull] contract.");
    }

    /// <summary>
    /// Request a settings save (when a change is made that should be persisted immediately).
    /// </summary>
    internal event Action RequestsSave;
    /// <summary>
    /// Save only raises RequestsSave, and with no subscriber nothing is written.
    /// </summary>
    public void Save() => RequestsSave?.Invoke();
}

/// <summary>
/// Settings for a single sensor plate
/// </summary>
public class SingleSensorPlateSettings
{
    public SingleSensorPlateSettings()
    {
        // A null Device means no plate is configured.
        Device = null;
    }

    // A device identifier for the Sensor Plate (or null if non is configured)
    public SensorPlateInfo Device { get; set; }
}

/// <summary>
/// Settings for a dual sensor plate configuration.
/// </summary>
public class DualSensorPlateSettings
{
    public DualSensorPlateSettings()
    {
        // Either hand may stay null when that plate is not configured.
        LeftHandedDevice = null;
        RightHandedDevice = null;
    }

    public SensorPlateInfo LeftHandedDevice { get; set; }

    public SensorPlateInfo RightHandedDevice { get; set; }
}
