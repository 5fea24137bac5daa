namespace TelnoRen.Model.Interfaces;

/// <summary>
/// Identifies the kind of sensor-plate configuration problem found by
/// <see cref="FeatureFlags.ISensorPlateConfigurationValidator"/>.
/// The UI uses this to pick the localized text and the remedy action.
///
/// Kept in sync with <see cref="TelnoRen.Model.Interfaces.Hardware.PortableValidationIssueCode"/>
/// so that values crossing the extreme-perf pipe serialize cleanly.
/// </summary>
public enum ValidationIssueCode
{
    /// <summary>
    /// Member order must match PortableValidationIssueCode, because values cross the pipe by their
    /// numbers. Append new codes at the end of both enums and never reorder either one.
    /// </summary>
    NoPlatesConnected,
    MultiStationSetupRequired,
    TooManyPlatesConnected,
    NoPlatesForLicense,
    UnableToAutoDetect,
    NotSupportedByLicense,
    TooManyForVersion,
    VersionMismatch,
    DeviceNotConnected,
    ExpectedDeviceCount,
    DeviceCountMismatch,
    LayoutConfigurationProblem,
    MultiDeviceMissing,
}
