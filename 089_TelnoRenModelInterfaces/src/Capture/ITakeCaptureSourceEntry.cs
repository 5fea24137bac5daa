/*
 * One capture source's part of a take, moving through gather, serialize and save while reporting
 * progress, state and errors through property change events.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.TimeLine;
using MelraLin.Utils;
using System.ComponentModel;

namespace TelnoRen.Model.Interfaces.Capture;

public interface ITakeCaptureSourceEntry : INotifyPropertyChanged, IDisposable
{
    ITakeCaptureData CapturedData { get; }
    ITakeSerializedData SerializedData { get; }
    string Name { get; }
    string Identifier { get; }
    double SerializeProgress { get; }
    ITakeDataCaptureSource Source { get; }
    TakeCaptureSourceEntryState State { get; set; }
    ITimeLine TimeLine { get; }
    Exception Error { get; }
    string Info { get; }
    double GatherProgress { get; }
    TimeSpan GatherBufferDurationRemaining { get; }
    IObservable<Exception> ThrownExceptions { get; }
    /// <summary>
    /// The async steps chain by type: ITakeCaptureData goes into SerializeDataAsync, and the
    /// ITakeSerializedData it returns goes into SaveDataAsync.
    /// </summary>
    Task GatherDataAsync(CancellationToken cancellationToken);
    Task<ITakeSerializedData> SerializeDataAsync(ITakeCaptureData capturedData, DateTime captureStart, CancellationToken cancellationToken);
    /// <summary>
    /// Saving writes through the scope returned by dataHolderWriteScope, a typed lock over the
    /// hardware data.
    /// </summary>
    Task SaveDataAsync(ITakeSerializedData serializedData, Func<TypedLock<HardwareData>> dataHolderWriteScope, Student student, MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession session, DateTime captureDate, CancellationToken cancellationToken);
    bool AreChangeNotificationsEnabled();
    /// <summary>
    /// Holding the returned IDisposable defers change notifications until it is disposed.
    /// </summary>
    IDisposable DelayChangeNotifications();
    event PropertyChangingEventHandler PropertyChanging;
}
