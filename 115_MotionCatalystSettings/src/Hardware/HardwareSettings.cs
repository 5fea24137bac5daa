using MotionCatalyst.Settings.Hardware.Lights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// XML serialized Hardware Settings
/// </summary>
[Serializable]
public class HardwareSettings : SettingsFile<HardwareSettings>
{
    private int _sensorPlateVersion;
    /// <summary>
    /// Guards only PlateVersionByDeviceSerial through the two methods below; direct access to the
    /// list property bypasses the lock.
    /// </summary>
    private readonly object _plateVersionLock = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="HardwareSettings"/> class.
    /// </summary>
    public HardwareSettings()
    {
        // Every child object and list is created up front so a file lacking an element still
        // deserializes to non-null members.
        LaunchMonitor = new LaunchMonitorSettings();
        AudioTriggerDevice = new AudioTriggerDeviceSettings();
        AudioScreenCaptureDevice = new AudioScreenCaptureDeviceSettings();
        LightingControl = new LightingControlSettings();
        SensorPlate = new SensorPlateSettings();
        ForcePlates = new List<ForcePlateDeviceSettings>();
        PressurePads = new List<PressurePadDeviceSettings>();
        LaunchMonitors = new List<LaunchMonitorDeviceSettings>();
        AudioDevices = new List<AudioDeviceSettings>();
        QualisysTrackManager = new QualisysTrackManagerSettings();
        SensorPlateVersion = 0;
        PlateVersionByDeviceSerial = new List<SerialVersionEntry>();
    }

    /// <summary>
    /// Gets or sets the <see cref="QualisysTrackManagerSettings" />.
    /// </summary>
    public QualisysTrackManagerSettings QualisysTrackManager { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="AudioTriggerDeviceSettings"/>.
    /// </summary>
    public AudioTriggerDeviceSettings AudioTriggerDevice { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="AudioScreenCaptureDeviceSettings"/>.
    /// </summary>
    public AudioScreenCaptureDeviceSettings AudioScreenCaptureDevice { get; set; }

    /// <summary>
    /// Gets or sets a <see cref="LaunchMonitorSettings"/>.
    /// </summary>
    public LaunchMonitorSettings LaunchMonitor { get; set; }

    /// <summary>
    /// Gets or sets a <see cref="LightingControlSettings"/>.
    /// </summary>
    public LightingControlSettings LightingControl { get; set; }

    /// <summary>
    /// Gets or sets a <see cref="SensorPlateSettings"/>.
    /// </summary>
    public SensorPlateSettings SensorPlate { get; set; }

    /// <summary>
    /// Gets or sets a list of <see cref="ForcePlateDeviceSettings"/>.
    /// </summary>
    public List<ForcePlateDeviceSettings> ForcePlates { get; set; }

    /// <summary>
    /// Gets or sets a list of <see cref="PressurePadDeviceSettings"/>.
    /// </summary>
    public List<PressurePadDeviceSettings> PressurePads { get; set; }

    /// <summary>
    /// Gets or sets a list of <see cref="LaunchMonitorDeviceSettings"/>.
    /// </summary>
    public List<LaunchMonitorDeviceSettings> LaunchMonitors { get; set; }

    /// <summary>
    /// Gets or sets a list of <see cref="AudioDeviceSettings"/>.
    /// </summary>
    public List<AudioDeviceSettings> AudioDevices { get; set; }

    /// <summary>
    /// Gets or sets a list of <see cref="SerialVersionEntry"/>.
    /// </summary>
    public List<SerialVersionEntry> PlateVersionByDeviceSerial { get; set; }

    /// <summary>
    /// Gets a thread-safe snapshot of the serial/version pairs.
    /// </summary>
    public IReadOnlyList<SerialVersionEntry> GetPlateVersionByDeviceSerialSnapshot()
    {
        lock (_plateVersionLock)
        {
            // Copies the list under the lock so callers can enumerate it while another thread
            // calls SetPlateVersionByDeviceSerial.
            return PlateVersionByDeviceSerial.ToList();
        }
    }

    /// <summary>
    /// Sets the version for a serial number.
    /// </summary>
    public void SetPlateVersionByDeviceSerial(string serial, int version)
    {
        lock (_plateVersionLock)
        {
            // Serials match case-insensitively, so "AB12" and "ab12" update the same entry instead
            // of adding a duplicate.
            var entry = PlateVersionByDeviceSerial.FirstOrDefault(e => string.Equals(e.Serial, serial, System.StringComparison.OrdinalIgnoreCase));
            if (entry != null)
            {
                entry.Version = version;
            }
            else
            {
                // A new entry keeps the serial exactly as given; later lookups still match it
                // regardless of case.
                PlateVersionByDeviceSerial.Add(new SerialVersionEntry(serial, version));
            }
        }
    }

    /// <summary>
    /// Sensor Plate Version
    /// </summary>
    [XmlElement(ElementName = "MotionPlateVersion")]
    public int SensorPlateVersion
    {
        get { return _sensorPlateVersion; }
        set { _sensorPlateVersion = value; }
    }

    /// <summary>
    /// Turn on (on change) serialization for all files.
    /// </summary>
    public void SetAutoSave()
    {
        // Call this once, after loading; each call adds another Save handler, so a change would
        // then save more than once.
        if (LightingControl != null)
        {
            // Automatically subscribe to device settings change events
            LightingControl.HookOnChildrenSettingsChangedEvents();
            // Child events are hooked before Save is attached so that changes from individual
            // lights reach this handler.
            LightingControl.SettingsChanged += Save;
        }

        // Only the plates in the list at this moment are hooked; plates added later do not save on
        // change until this is called again.
        foreach (var settings in ForcePlates)
        {
            settings.SettingsChanged += Save;
        }

        foreach (var settings in PressurePads)
        {
            settings.SettingsChanged += Save;
        }

        if (SensorPlate != null)
        {
            SensorPlate.RequestsSave += Save;
        }
    }
}
