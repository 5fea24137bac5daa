using System.Collections.Immutable;


#nullable enable

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Default slot→transition resolution attached to a hardware configuration selection.
///
/// <para>A closed set of cases; consumers dispatch on the case type.</para>
/// </summary>
public abstract record SlotPositionResolution
{
        /// <summary>
        /// Private so no type outside this record can derive from it; only the nested cases can,
        /// which keeps the set closed and lets a switch over NotApplicable, RequiresIdentification,
        /// Partial and Resolved cover every value.
        /// </summary>
        private SlotPositionResolution() { }

        /// <summary>
        /// The layout requires no forceplate→station transition assignment.
        /// </summary>
        public sealed record NotApplicable : SlotPositionResolution;

        /// <summary>
        /// The layout requires position-to-slot assignment, but none has been resolved yet.
        /// </summary>
        public sealed record RequiresIdentification : SlotPositionResolution;

        /// <summary>
        /// Some positions have been resolved; the positions still missing a slot are listed
        /// for identification.
        /// </summary>
        public sealed record Partial(
            ImmutableArray<Guid> ResolvedPositions,
            ImmutableArray<Guid> MissingPositions) : SlotPositionResolution;

        /// <summary>
        /// Every position's transition slot has been resolved.
        /// </summary>
        public sealed record Resolved : SlotPositionResolution;
}
