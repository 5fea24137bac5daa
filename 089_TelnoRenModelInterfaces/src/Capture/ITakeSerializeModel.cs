/*
 * Stage after gathering: takes a rating and the chosen take action, then SaveAsync returns the
 * saved take.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace TelnoRen.Model.Interfaces.Capture;

public interface ITakeSerializeModel : IDisposable
{
    RatingEnum Rating { set; }

    ActionToPerformWithTake ActionToPerformWithTake { get; }

    void CompleteReplay(ActionToPerformWithTake actionToPerformWithTake);

    void Cancel();

    Task<Take> SaveAsync();
}
