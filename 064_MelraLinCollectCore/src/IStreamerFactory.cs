/*
 * Generic factory from an identifier value to a streamer, with contravariant input and covariant
 * output.
 */
namespace MelraLin.Collect.Core
{
    public interface IStreamerFactory<in TIdentifier, out TStreamer>
    {
        TStreamer TryCreateStreamer(TIdentifier value);
    }
}
