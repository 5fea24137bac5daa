/*
 * Upload progress; IFileExtensions fills it per chunk, with running totals and the file length.
 */
namespace MelraLin.Networking
{
    public interface IDataSendProgress
    {
        long BytesSent { get; }
        long TotalBytesSent { get; }
        long TotalBytesExpectedToSend { get; }
    }
}
