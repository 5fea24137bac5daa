/*
 * Extends a hardware system with a factory that makes receivers from identifiers; the covariant
 * type parameters let a specific system stand in for a general one.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core {
    public interface IHardwareSystemReceiver<out TType, TIdentifier, TAddress, out TReceiver> : IHardwareSystem<TType, TIdentifier, TAddress>, ISystemComponent where TAddress : struct {
        IHardwareSystemReceiverFactory<TIdentifier,TReceiver> ReceiverFactory { get; }
    }
}
