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
}
