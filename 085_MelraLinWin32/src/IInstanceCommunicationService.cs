/*
 * Contract for sending a take file path and for listening for one, with each received path
 * reported through TakeFileReceived.
 */
namespace MelraLin.Win32;

public interface IInstanceCommunicationService : IDisposable
{
    Task StartListeningAsync(CancellationToken cancellationToken = default);
    Task<bool> SendTakeFilePathAsync(string takeFilePath, CancellationToken cancellationToken = default);
    void StopListening();
    
    event Action<string>? TakeFileReceived;
}
