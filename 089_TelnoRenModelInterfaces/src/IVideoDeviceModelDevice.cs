using MelraLin.Collect.Core.Video;

namespace TelnoRen.Model.Interfaces;

/// <summary>
/// A video device as the device models list it: the collect-level video device together with the
/// connected/enabled state and type name every device model shows.
/// </summary>
public interface IVideoDeviceModelDevice : IVideoDevice, MelraLin.Collect.Core.IDataDeviceModel, IEquatable<IVideoDeviceModelDevice>
{
}
