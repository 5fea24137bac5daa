/*
 * Declares a source of take data that is captured in three stages: gather the raw data, serialize
 * it, then save it for a student and a session. Each stage is async, cancellable and reports
 * progress. The output of each stage is the input of the next, so the calls must follow that
 * order.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace TelnoRen.Model.Interfaces;

public interface ITakeDataCaptureSource : IDisposable
{
    bool SupportsProgress { get; }
    string Name { get; }
    string DetailedName { get; }
    string Identifier { get; }
    IObservable<string> Info { get; }
    /// <summary>
    /// Reports progress twice over: as an elapsed duration and as a fraction.
    /// </summary>
    Task<ITakeCaptureData> GatherDataAsync(IProgress<TimeSpan> gatherProgressDuration, IProgress<double> gatherProgress, System.Threading.CancellationToken cancellationToken);
    Task<ITakeSerializedData> SerializeDataAsync(ITakeCaptureData capturedData, IProgress<double> progress, DateTime captureStart, System.Threading.CancellationToken ct);
    /// <summary>
    /// dataHolderWriteScope is a factory that yields a TypedLock over HardwareData, not a lock that
    /// is already held.
    /// </summary>
    Task SaveDataAsync(ITakeSerializedData serializedData, Func<TypedLock<HardwareData>> dataHolderWriteScope, Student student, MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession session, DateTime captureDate, IProgress<double> progress, System.Threading.CancellationToken ct);
}
