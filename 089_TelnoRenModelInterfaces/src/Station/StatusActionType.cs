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
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    LocateFile = 8,
    SelectLayout = 9,
    AutoSetup = 10,
    AutoAssign = 11,
}
