using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Protocol;

namespace TelnoRen.Model.Interfaces
{
    public static class ActiveStudentServiceExtensions
    {
        /// <summary>
        /// Whether the active student is left-handed: the current student first, then one value per
        /// ActiveStudentChanged (repeats dropped). No student, or no handedness set, counts as
        /// right-handed.
        /// </summary>
        public static IObservable<bool> GetActiveStudentLeftHanded(this IActiveStudentService activeStudentService)
        {
            ArgumentNullException.ThrowIfNull(activeStudentService);
            return Observable.Defer(() =>
                    Observable.FromEvent<Student>(h => activeStudentService.ActiveStudentChanged += h,
                            h => activeStudentService.ActiveStudentChanged -= h)
                        .StartWith(activeStudentService.ActiveStudent))
                .Select(student => student?.Handedness == Handedness.Left)
                .DistinctUntilChanged();
        }
    }
}
