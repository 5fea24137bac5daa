/*
 * Generic factory, contravariant in the identifier and covariant in the device type it creates.
 */
namespace TelnoRen.Model.Interfaces;

public interface IHardwareDeviceFactory<in TIdentifier, out THardwareDevice>
{
    THardwareDevice Create(TIdentifier id);
}
