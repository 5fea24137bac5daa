namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Remedies a status item can offer, such as calibrating, assigning plates or opening settings.
/// </summary>
public enum StatusActionType
{
    Calibrate,
    AssignPlates,
    SetPositions,
    DetectDevices,
    OpenSettings,
    CheckConnection,
    SwitchToAutoDetect,
    Configure,
    // Names the TelnoRen.Model code uses (new values).
    LocateFile = 8,
    SelectLayout = 9,
    AutoSetup = 10,
    AutoAssign = 11,
    // Names 021 Settings/Hardware/StationConfigurationVM and StationStatusActionDispatcher use: aliases of
    // the members above (ToString may print an alias), then the actions only the view offers (new).
    ConfigureDevice = Configure,
    ConfigureStation = SetPositions,
    CalibrateDevice = Calibrate,
    ViewLayout = SelectLayout,
    Detect = DetectDevices,
    RedoConnectionCheck = CheckConnection,
    /// <summary>No action to offer; emitted by no model.</summary>
    None = AutoAssign + 1,
    ConfigurePosition,
    ExpandPositions,
    ExpandCard,
}
