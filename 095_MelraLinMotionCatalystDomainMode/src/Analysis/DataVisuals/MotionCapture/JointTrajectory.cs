/*
 * Publishes sets of trajectory lines to subscribers through a Subject; subscribers only receive
 * arrays pushed after they subscribe, and Clear pushes an empty array so views drop their lines.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

using System.Reactive.Linq;
using System.Reactive.Subjects;
using Components;

public record JointTrajectory : IDisposable
{
    private readonly Subject<Line[]> _subject;

    public JointTrajectory()
    {
        _subject = new Subject<Line[]>();
    }

    public IObservable<Line[]> GetTrajectoryObservable()
    {
        return _subject.AsObservable();
    }

    public void Clear()
    {
        _subject.OnNext([]);
    }

    public virtual void Dispose()
    {
        _subject?.Dispose();
    }

    public void UpdateTrajectoryObservable(Line[] lines)
    {
        _subject.OnNext(lines);
    }
}
