/*
 * Lists states of a mobile camera card, with explicit values 0 to 12 so stored or compared numbers
 * stay fixed if the members are reordered.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings;

public enum MobileCameraCardState
{
    Idle = 0,
    Pairing = 1,
    Connected = 2,
    Reconnecting = 3,
    AppleDevicesRequired = 4,
    QuicNotSupported = 5,
    Hidden = 6,
    WaitingForDevices = 7,
    MissingApp = 8,
    Downloading = 9,
    LaunchFailed = 10,
    AuthMismatch = 11,
    VersionMismatch = 12
}
