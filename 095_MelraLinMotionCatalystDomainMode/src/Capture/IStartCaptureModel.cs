/*
 * Disposable model that asynchronously starts a capture, given an optional trigger time.
 */
using System;
using System.Threading.Tasks;

namespace MelraLin.MotionCatalyst.DomainModel.Capture
{
    public interface IStartCaptureModel : IDisposable
    {
        Task StartCaptureAsync(TimeSpan? triggerTime);
    }
}
