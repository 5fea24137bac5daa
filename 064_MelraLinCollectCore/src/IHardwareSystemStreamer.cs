/*
 * Extends a hardware system with a factory that makes streamers from identifiers; the covariant
 * type parameters let a specific system stand in for a general one.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core {
    public interface IHardwareSystemStreamer<out TType, TIdentifier, TAddress, out TStreamer> : IHardwareSystem<TType, TIdentifier, TAddress>, ISystemComponent where TAddress : struct {
        IHardwareSystemStreamerFactory<TIdentifier,TStreamer> StreamerFactory { get; }
    }
}
