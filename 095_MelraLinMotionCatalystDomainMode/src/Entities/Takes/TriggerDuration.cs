/*
 * Owned pair of optional time spans, Before and After, stored with the owning take.
 */
using Microsoft.EntityFrameworkCore;

using System;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Takes
{
    [Owned]
    public class TriggerDuration
    {
        public TimeSpan? Before { get; set; }

        public TimeSpan? After { get; set; }
    }
}
