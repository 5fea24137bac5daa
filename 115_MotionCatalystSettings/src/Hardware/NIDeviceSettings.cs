using System;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Settings to control the NIDevice
/// </summary>
public class NIDeviceSettings
{
    private int _sampleRate;

    public event Action SettingsChanged;
    public NIDeviceSettings()
    {
        AutoDetectDeviceSetup = true;
        UseExternalExcitation = false;
        ExcitationVoltage = 2.5;
        VerifySetup = true;
        Setup = new PhysicalDeviceSetup();
        // Serial number changes on either physical device are passed on as SettingsChanged.
        Setup.SetupChanged += () => SettingsChanged?.Invoke();
        // The field is zero here, so this assignment changes it and raises SettingsChanged, which
        // has no subscribers yet.
        SampleRate = 100;
    }

    /// <summary>
    /// Serial numbers of devices.
    /// </summary>
    public PhysicalDeviceSetup Setup { get; set; }

    /// <summary>
    /// TRUE: automatically detect device setup. FALSE: manually set it.
    /// </summary>
    public bool AutoDetectDeviceSetup { get; set; }

    /// <summary>
    /// Use external excitation voltage
    /// </summary>
    public bool UseExternalExcitation { get; set; }

    /// <summary>
    /// Excitation voltage of gauges.
    /// </summary>
    public double ExcitationVoltage { get; set; }

    /// <summary>
    /// TRUE: check if ExcitationVoltage, ModuleType or SerialNumber are correct. FALSE: proceed without verification.
    /// </summary>
    public bool VerifySetup { get; set; }

    /// <summary>
    /// The rate at which samples are acquired from the gauges
    /// </summary>
    public int SampleRate
    {
        get { return _sampleRate; }
        set
        {
            // Setting the same rate raises no event.
            if (_sampleRate == value)
            {
                return;
            }

            _sampleRate = value;
            SettingsChanged?.Invoke();
        }
    }
}
