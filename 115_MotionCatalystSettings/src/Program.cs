/*
 * Holds settings types that are stored as XML with XmlSerializer, covering pressure-distribution
 * display, pressure pad devices, privacy, per-station camera calibration, station and plate slot
 * layouts, camera angle ordering, and window placement and scaling. Several nullable values are
 * paired with a non-null shadow property for XML and a ShouldSerialize method, so a null value
 * writes no element and reloads as null. PressurePadSettings turns itself into an address or
 * identifier through implicit operators that combine its stored fields with DeviceType.
 */
using System.Xml.Serialization;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.MotionCatalyst.DomainModel.Video;
using TelnoRen.Collect.HardwareVersions;

namespace MotionCatalyst.Settings.Program;

public sealed class PressureDistributionSettings
{
    /// <summary>
    /// Both the live and playback flags start hidden, and the obsolete combined flag keeps its bool
    /// default of false.
    /// </summary>
    public PressureDistributionSettings()
    {
        Color = MotionCatalyst.Settings.Color.White;
        ShowPressureDistributionLive = false;
        ShowPressureDistributionPlayback = false;
        Size = DataVisualsArrowSizeEnum.Medium;
        Transparency = 0;
    }

    public Color Color { get; set; }

    [Obsolete("Use ShowPressureDistributionLive or ShowPressureDistributionPlayback instead")]
    public bool ShowPressureDistribution { get; set; }

    public bool ShowPressureDistributionLive { get; set; }

    public bool ShowPressureDistributionPlayback { get; set; }

    public DataVisualsArrowSizeEnum Size { get; set; }

    public int Transparency { get; set; }
}

[Serializable]
public class PressurePadSettings : DeviceSettings, IEquatable<PressurePadIdentifier>
{
    public PressurePadSettings()
    { }

    /// <summary>
    /// A null, empty or whitespace name leaves Name as the base constructor set it.
    /// </summary>
    public PressurePadSettings(string name)
    {
        if (!String.IsNullOrWhiteSpace(name))
        {
            Name = name;
        }
    }

    /// <summary>
    /// Each read builds a new PressurePadAddress through the implicit operator below, so changing
    /// the returned object does not update these settings; the data itself lives in DeviceType and
    /// AddressInternal.
    /// </summary>
    [XmlIgnore]
    public PressurePadAddress Address
    {
        get => this;
        set
        {
            // This setter reads value.Type directly, so passing null throws
            // NullReferenceException, unlike the Identifier setter.
            DeviceType = value.Type;
            AddressInternal = value.Address;
        }
    }

    public PressurePadDeviceType DeviceType { get; set; }

    /// <summary>
    /// Shares DeviceType with Address, so setting an identifier also changes the type that Address
    /// reports.
    /// </summary>
    [XmlIgnore]
    public PressurePadIdentifier Identifier
    {
        get => this;
        set
        {
            // A null identifier clears IdentifierInternal and resets the type to Undefined.
            DeviceType = value?.Type ?? PressurePadDeviceType.Undefined;
            IdentifierInternal = value?.Identifier;
        }
    }

    public static implicit operator PressurePadAddress(PressurePadSettings ppSettings) => new(ppSettings.AddressInternal, ppSettings.DeviceType);

    public static implicit operator PressurePadIdentifier(PressurePadSettings ppSettings) => new(ppSettings.IdentifierInternal, ppSettings.DeviceType);

    /// <summary>
    /// Compares by converting this instance to a PressurePadIdentifier and calling other.Equals on
    /// it; a null other gives null from ?., and null == true is false.
    /// </summary>
    public new bool Equals(PressurePadIdentifier other) => other?.Equals(this) == true;
}

[Serializable]
public class PrivacySettings : SettingsFile<PrivacySettings>
{
    /// <summary>
    /// Creating DataSharing here means a new instance never holds a null DataSharing, although
    /// loaded XML may replace it.
    /// </summary>
    public PrivacySettings()
    {
        DataSharing = new DataSharingSettings();
    }

    public DataSharingSettings DataSharing { get; set; }
}

/// <summary>
/// Stores view calibration data for a specific camera/station combination.
/// </summary>
[Serializable]
public class StationViewCalibration
{
    public Guid StationId { get; set; }
    public string CameraIdentifier { get; set; } = string.Empty;
    public ViewCalibration ViewCalibration { get; set; } = new();
}

/// <summary>
/// Settings file for storing station-aware view calibration data.
/// The calibration is keyed by both camera DeviceIdentifier AND StationId to handle moved cameras.
/// </summary>
[Serializable]
public class StationCalibrationSettings : SettingsFile<StationCalibrationSettings>
{
    public List<StationViewCalibration> Calibrations { get; set; } = new();

    /// <summary>
    /// Gets the calibration for a specific camera at a specific station.
    /// </summary>
    public ViewCalibration? GetCalibration(string cameraIdentifier, Guid stationId)
    {
        // A linear search with ordinal, case-sensitive string matching; returns null when no entry
        // matches both camera and station.
        var entry = Calibrations.FirstOrDefault(c =>
            c.CameraIdentifier == cameraIdentifier && c.StationId == stationId);
        return entry?.ViewCalibration;
    }

    /// <summary>
    /// Sets or updates the calibration for a specific camera at a specific station.
    /// </summary>
    public void SetCalibration(string cameraIdentifier, Guid stationId, ViewCalibration calibration)
    {
        var existing = Calibrations.FirstOrDefault(c =>
            c.CameraIdentifier == cameraIdentifier && c.StationId == stationId);

        // Replacing in place keeps one entry per camera and station pair, as long as entries are
        // added only through this method.
        if (existing != null)
        {
            existing.ViewCalibration = calibration;
        }
        else
        {
            Calibrations.Add(new StationViewCalibration
            {
                CameraIdentifier = cameraIdentifier,
                StationId = stationId,
                ViewCalibration = calibration
            });
        }
    }

    /// <summary>
    /// Removes calibration for a specific camera at a specific station.
    /// </summary>
    public void RemoveCalibration(string cameraIdentifier, Guid stationId)
    {
        // Removes every matching entry, including duplicates added directly to the list, and does
        // nothing when none match.
        Calibrations.RemoveAll(c =>
            c.CameraIdentifier == cameraIdentifier && c.StationId == stationId);
    }
}

[Serializable]
public class PlateSlotAssignmentSetting
{
    public string? DeviceIdentifier { get; set; }

    [XmlIgnore]
    public Guid? LayoutPositionId { get; set; }

    /// <summary>
    /// Reading a null LayoutPositionId gives Guid.Empty, but ShouldSerialize then leaves out the
    /// element, so it reloads as null; an explicit Guid.Empty element reloads as a non-null
    /// Guid.Empty.
    /// </summary>
    [XmlElement("LayoutPositionId")]
    public Guid LayoutPositionIdXml
    {
        get => LayoutPositionId ?? Guid.Empty;
        set => LayoutPositionId = value;
    }

    public bool ShouldSerializeLayoutPositionIdXml() => LayoutPositionId is not null;
    public string? PositionName { get; set; }
    public PlateSlotAssignmentSource Source { get; set; }

    [XmlIgnore]
    public PlateSlotAssignmentConfidence? Confidence { get; set; }

    /// <summary>
    /// Same pattern as LayoutPositionIdXml: null is written as no element, and Unknown is only what
    /// the shadow getter reports for null.
    /// </summary>
    [XmlElement("Confidence")]
    public PlateSlotAssignmentConfidence ConfidenceXml
    {
        get => Confidence ?? PlateSlotAssignmentConfidence.Unknown;
        set => Confidence = value;
    }

    public bool ShouldSerializeConfidenceXml() => Confidence is not null;
    public DateTime AssignedAtUtc { get; set; }
}

/// <summary>
/// The V2 form uses non-null strings that default to "", and it adds ResolutionKind, IsPressurePad
/// and a SchemaVersion that defaults to 2 unless loaded XML supplies a different value.
/// </summary>
[Serializable]
public class PlateSlotAssignmentSettingV2
{
    public int SchemaVersion { get; set; } = 2;
    public string DeviceIdentifier { get; set; } = "";

    [XmlIgnore]
    public Guid? LayoutPositionId { get; set; }

    [XmlElement("LayoutPositionId")]
    public Guid LayoutPositionIdXml
    {
        get => LayoutPositionId ?? Guid.Empty;
        set => LayoutPositionId = value;
    }

    public bool ShouldSerializeLayoutPositionIdXml() => LayoutPositionId is not null;
    public string PositionName { get; set; } = "";
    public string ResolutionKind { get; set; } = "";
    public PlateSlotAssignmentSource Source { get; set; }

    [XmlIgnore]
    public PlateSlotAssignmentConfidence? Confidence { get; set; }

    [XmlElement("Confidence")]
    public PlateSlotAssignmentConfidence ConfidenceXml
    {
        get => Confidence ?? PlateSlotAssignmentConfidence.Unknown;
        set => Confidence = value;
    }

    public bool ShouldSerializeConfidenceXml() => Confidence is not null;
    public DateTime AssignedAtUtc { get; set; }
    public bool IsPressurePad { get; set; }
}

[Serializable]
public class StationSetting
{
    /// <summary>
    /// Each new instance gets a fresh Guid, which a loaded Id element then overwrites.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "Station 1";
    public int SensorPlateVersion { get; set; }
    public Guid DeviceLayoutId { get; set; }

    [XmlIgnore]
    public Handedness? Handedness { get; set; }

    /// <summary>
    /// When Handedness is null, the getter returns the enum's default value, but ShouldSerialize
    /// keeps that value out of the XML.
    /// </summary>
    [XmlElement("Handedness")]
    public Handedness HandednessXml
    {
        get => Handedness.GetValueOrDefault();
        set => Handedness = value;
    }

    public bool ShouldSerializeHandednessXml() => Handedness is not null;
    /// <summary>
    /// Each station keeps separate lists of plain identifiers, V1 slots and V2 slots for both force
    /// plates and pressure pads.
    /// </summary>
    public List<string> ForcePlateIdentifiers { get; set; } = new();
    public List<PlateSlotAssignmentSetting> ForcePlateSlots { get; set; } = new();
    public List<PlateSlotAssignmentSettingV2> ForcePlateSlotsV2 { get; set; } = new();
    public List<string> PressurePadIdentifiers { get; set; } = new();
    public List<PlateSlotAssignmentSetting> PressurePadSlots { get; set; } = new();
    public List<PlateSlotAssignmentSettingV2> PressurePadSlotsV2 { get; set; } = new();
}

[Serializable]
public class CalibrationSnapshotSetting
{
    public Guid StationId { get; set; }
    public DateTime CalibratedAtUtc { get; set; }
    public List<string> DeviceIdentifiers { get; set; } = new();
}

[Serializable]
public class StationSettings : SettingsFile<StationSettings>
{
    public StationSwitchMode SwitchMode { get; set; }
    public List<StationSetting> Stations { get; set; } = new();
    public Guid ActiveStationId { get; set; } = Guid.Empty;
    public bool IsMultiStationUserEnabled { get; set; }
    /// <summary>
    /// The threshold starts at 24 hours for new settings and for files that have no such element.
    /// </summary>
    public double StaleCalibrationThresholdHours { get; set; } = 24.0;
    public List<CalibrationSnapshotSetting> CalibrationSnapshots { get; set; } = new();

    public StationConfiguration? Configuration { get; set; }
    public ConfigurationSource? PlateConfigurationSource { get; set; }
    public List<CalibrationSnapshotSettingV2> CalibrationSnapshotsV2 { get; set; } = new();
    public SensorPlateParticipationSetting? SensorPlateParticipation { get; set; }
    public bool SensorPlateParticipationDefaultApplied { get; set; }
    public bool SensorPlateParticipationChosenByUser { get; set; }
    public bool LegacyStationPositionsSeeded { get; set; }
}

[Serializable]
public sealed record AngleCombinationKey
{
    public bool IsLeftHanded { get; set; }
    public string CombinationId { get; set; }

    /// <summary>
    /// Sorting by enum name makes the id independent of order, so the same set of angles in any
    /// order gives the same string; duplicates appear again in the result, and an empty sequence
    /// gives "".
    /// </summary>
    public static string GenerateId(IEnumerable<CameraAngleEnum> angles)
    {
        return string.Join("-", angles.OrderBy(a => a.ToString()));
    }
}

/// <summary>
/// Record equality compares PreferredOrder by array reference, so two preferences with equal but
/// separate arrays are not equal.
/// </summary>
[Serializable]
public sealed record AngleOrderingPreference
{
    public AngleCombinationKey Key { get; set; }
    public CameraAngleEnum[] PreferredOrder { get; set; }
}

[Serializable]
public class WindowSettings : SettingsFile<WindowSettings>
{
    public WINDOWPLACEMENT? MainWindowPlacement { get; set; }
    public WINDOWPLACEMENT? FeedbackWindowPlacement { get; set; }
    public bool MainWindowFullScreen { get; set; }
    public bool StudentScreenEnabled { get; set; }
    public WindowUserScalingEnum WindowUserScalingMode { get; set; } = WindowUserScalingEnum.Normal;
    /// <summary>
    /// The field starts at 1.0, so new settings and a file with no WindowUserScaling element,
    /// where the setter never runs, yield 1.0.
    /// </summary>
    private double _windowUserScaling = 1.0;
    public double WindowUserScaling
    {
        get => _windowUserScaling;
        // Rejects NaN, infinities, zero and negative values by storing 1.0 instead; for example, 0
        // or -0.5 become 1.0, while 1.25 is kept.
        set => _windowUserScaling = (double.IsNaN(value) || double.IsInfinity(value) || value <= 0) ? 1.0 : value;
    }

    public enum WindowUserScalingEnum { Small, Normal, Large, Custom }
}

/// <summary>
/// Public fields, not properties, hold the placement, and XmlSerializer writes them along with the
/// nested POINT and RECT fields.
/// </summary>
[Serializable]
public struct WINDOWPLACEMENT
{
    public uint length;
    public uint flags;
    public uint showCmd;
    public POINT minPosition;
    public POINT maxPosition;
    public RECT normalPosition;

    public struct POINT
    {
        public int X;
        public int Y;
    }

    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
