namespace MelraLin.Video.MobileCamera;

/// <summary>
/// A pairing code generated for a phone that asked to pair; the user types it on the phone.
/// </summary>
public sealed class PairingCodeEventArgs : EventArgs
{
    public PairingCodeEventArgs(string deviceId, string deviceName, string deviceModel, string pairingCode)
    {
        DeviceId = deviceId;
        DeviceName = deviceName;
        DeviceModel = deviceModel;
        PairingCode = pairingCode;
    }

    public string DeviceId { get; }
    public string DeviceName { get; }
    public string DeviceModel { get; }
    public string PairingCode { get; }
}
