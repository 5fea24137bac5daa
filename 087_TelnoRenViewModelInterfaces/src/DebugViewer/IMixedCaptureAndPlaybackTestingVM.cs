/*
 * Writable test settings (enable flag, buffering wait in milliseconds, capture and open counts)
 * with read-only completion counts. It is disposable.
 */
namespace TelnoRen.ViewModel.Interfaces.DebugViewer;
public interface IMixedCaptureAndPlaybackTestingVM : IDisposable
{
    bool Enabled { get; set; }
    int TimeToWaitInBufferingMilliseconds { get; set; }
    int NumberOfCaptures { get; set; }
    int NumberOfPlaybackOpenTakes { get; set; }

    int CompletedCaptures { get; }
    int CompletedOpens { get; }
}
