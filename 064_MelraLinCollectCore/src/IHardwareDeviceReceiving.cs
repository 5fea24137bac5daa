namespace MelraLin.Collect.Core {
    /// <summary>
    /// A device that delivers its data through a receiver rather than filling a buffer (compare
    /// <see cref="IHardwareDeviceBuffering{TIdentifier,TAddress,TBuffer}"/>).
    /// </summary>
    public interface IHardwareDeviceReceiving<TIdentifier, out TAddress> : IHardwareDevice<TIdentifier, TAddress> {
    }
}
