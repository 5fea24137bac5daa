/*
 * Disposable warning entry with its text, dismiss flag and active stream.
 */
namespace TelnoRen.Model.Analysis.Helpers;

public interface IWarningsStackEntry : IDisposable
{
    IObservable<bool> IsActive { get; }
    bool CanDismiss { get; }
    string WarningsText { get; }
}
