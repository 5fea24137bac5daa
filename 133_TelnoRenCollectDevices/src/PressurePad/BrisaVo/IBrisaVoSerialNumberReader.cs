/*
 * Abstracts reading a BrisaVo serial number from a COM port.
 */
namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{
    public interface IBrisaVoSerialNumberReader
    {
        string GetSerialNumber(string comPort);
    }
}
