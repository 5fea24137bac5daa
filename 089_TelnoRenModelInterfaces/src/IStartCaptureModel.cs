/*
 * Starts captures and reports whether a new capture may start.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Rx;
using System;
using System.Threading.Tasks;

namespace TelnoRen.Model.Interfaces;

public interface IStartCaptureModel : IDisposable
{
    /// <summary>
    /// Nested result: the outer task yields an inner task or null, and the inner task yields the
    /// Take.
    /// </summary>
    Task<Task<Take>?> StartCaptureAsync(TimeSpan? triggerTime);
    INonBlockingObservable<bool> CanStartNewCapture { get; }
}
