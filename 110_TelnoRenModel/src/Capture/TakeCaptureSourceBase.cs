/*
 * Serves as the abstract base for take data capture sources. Subclasses supply the name, the
 * identifier and the three capture phases: gather, serialize and save. Info defaults to a single
 * empty string and completes, and ToString shows the concrete type name with the identifier.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using TelnoRen.Model.Interfaces;
using MelraLin.Utils;
using System.Reactive.Linq;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;

namespace TelnoRen.Model.Capture;
internal abstract class TakeCaptureSourceBase : ITakeDataCaptureSource
{
    /// <summary>
    /// Sources with live status text override this; the default emits one empty string.
    /// </summary>
    public virtual IObservable<string> Info { get; } = Observable.Return(string.Empty);

    public abstract void Dispose();

    public abstract bool SupportsProgress { get; }
    public abstract string Name { get; }
    public abstract string DetailedName { get; }
    public abstract string Identifier { get; }

    public abstract Task<ITakeCaptureData> GatherDataAsync(IProgress<TimeSpan> gatherProgressDuration, IProgress<double> gatherProgress, CancellationToken cancellationToken);
    public abstract Task<ITakeSerializedData> SerializeDataAsync(ITakeCaptureData capturedData, IProgress<double> progress, DateTime captureStart, CancellationToken ct);
    /// <summary>
    /// The progress argument is nullable; the capture entry passes null here.
    /// </summary>
    public abstract Task SaveDataAsync(ITakeSerializedData serializedData, Func<TypedLock<HardwareData>> dataHolderWriteScope, Student student, ISession session, DateTime captureDate, IProgress<double>? progress, CancellationToken ct);

    public override string ToString() => $"{GetType().Name}({Identifier})";
}
