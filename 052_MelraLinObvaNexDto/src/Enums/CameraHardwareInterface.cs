namespace MelraLin.ObvaNex.Dto.Enums
{
    /// <summary>
    /// Unknown means not detected, and None means no hardware link.
    /// </summary>
    public enum CameraHardwareInterface
    {
        Unknown = 0,
        None = 1,
        AnalogCaptureCard = 2,
        DigitalCaptureCard = 3,
        FireWire = 4,
        USB = 5,
        USB2 = 6,
        USB3 = 7,
        Thunderbolt = 8,

        // Other Network, but not WiFi / Airplay / etc..
        Ethernet = 9,

        // Other
        CameraLink = 10,
    }
}
