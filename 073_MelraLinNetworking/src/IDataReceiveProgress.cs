/*
 * Download progress: bytes in the latest step, running total and expected total.
 */
namespace MelraLin.Networking
{
    public interface IDataReceiveProgress
    {
        long BytesReceived { get; }
        long TotalBytesReceived { get; }
        long TotalBytesExpectedToReceive { get; }
    }
}
