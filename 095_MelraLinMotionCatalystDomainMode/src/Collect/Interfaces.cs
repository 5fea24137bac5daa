/*
 * Generic factories that try to create a receiver or a streamer from an identifier. The identifier
 * type is contravariant and the result type is covariant.
 */
using DynamicData;

namespace MelraLin.MotionCatalyst.DomainModel.Collect
{
    public interface IReceiverFactory<in TIdentifier, out TReceiver>
    {
        TReceiver TryCreateReceiver(TIdentifier value);
    }

    public interface IStreamerFactory<in TIdentifier, out TStreamer>
    {
        TStreamer TryCreateStreamer(TIdentifier value);
    }
}
