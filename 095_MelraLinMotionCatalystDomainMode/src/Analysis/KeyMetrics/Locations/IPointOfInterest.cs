/*
 * A named location with a type Guid and a default offset from the trigger.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations
{
    public interface IPointOfInterest : ILocation
    {
        TimeSpan DefaultTimeRelativeToTrigger { get; }
        Guid TypeID { get; }
    }
}
