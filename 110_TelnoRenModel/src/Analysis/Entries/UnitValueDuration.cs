/*
 * Immutable holder for a nullable time span with its title and ready flag; callers must always
 * pass isReady explicitly.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis;

namespace TelnoRen.Model.Analysis.Entries
{
    public sealed class UnitValueDuration : IUnitValue<TimeSpan?>
    {
        public UnitValueDuration(TimeSpan? value, string title, bool isReady)
        {
            Value = value;
            Title = title;
            IsReady = isReady;
        }

        public bool IsReady { get; }

        public string Title { get; }

        public TimeSpan? Value { get; }
    }
}
