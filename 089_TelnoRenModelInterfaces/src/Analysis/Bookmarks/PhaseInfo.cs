/*
 * Immutable description of a phase: a name plus the start and end points of interest that bound
 * it, each checked for null at construction. The presets build these from their BookmarkInfo
 * fields, so BookmarkInfo must be usable as an IPointOfInterest.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks;

public sealed class PhaseInfo : IPhase
{
    public PhaseInfo(string name, IPointOfInterest startPoint, IPointOfInterest endPoint)
    {
        Name = name ?? throw new ArgumentNullException(nameof(name));
        StartPoint = startPoint ?? throw new ArgumentNullException(nameof(startPoint));
        EndPoint = endPoint ?? throw new ArgumentNullException(nameof(endPoint));
    }

    public string Name { get; }
    public IPointOfInterest StartPoint { get; }
    public IPointOfInterest EndPoint { get; }
}
