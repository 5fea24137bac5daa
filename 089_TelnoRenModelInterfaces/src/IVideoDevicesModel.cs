namespace TelnoRen.Model.Interfaces;

/// <summary>
/// The live list of video devices (cameras) available for capture.
/// </summary>
public interface IVideoDevicesModel : IHardwareDevicesModel<IVideoDeviceModelDevice>
{
}
