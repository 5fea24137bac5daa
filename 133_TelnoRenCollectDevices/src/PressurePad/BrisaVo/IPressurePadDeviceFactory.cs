namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{
    using TelnoRen.Collect.HardwareVersions;
    using TelnoRen.Collect.Interfaces;
    using TelnoRen.Model.ProgramSettings.Hardware;

    /// <summary>
    /// Creates a pressure pad device for one of three makes. BrisaVo is addressed by COM port and
    /// hardware settings, and the other two by connectivity and pad version.
    /// </summary>
    public interface IPressurePadDeviceFactory
    {
        IPressurePadDevice CreateBrisaVo(string comPort, IBrisaVoConnectivity connectivity, HardwareSettings hwSettings);

        IPressurePadDevice CreateZebris(IZebrisConnectivity connectivity, PressurePadVersion pressurePadVersion);

        IPressurePadDevice CreateTactilus(ITactilusConnectivity connectivity, PressurePadVersion pressurePadVersion);
    }
}
