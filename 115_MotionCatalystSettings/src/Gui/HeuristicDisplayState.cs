/*
 * Records whether a heuristic, identified by its ID string, has been dismissed. Two states are
 * equal when both ID and flag match, and the hash combines the same two values. A dismissed state
 * and a shown state for the same ID are therefore different keys in a set.
 */
using System;

namespace MotionCatalyst.Settings.Gui;

public sealed class HeuristicDisplayState : IEquatable<HeuristicDisplayState>
{
    public HeuristicDisplayState()
    {

    }

    public HeuristicDisplayState(string heuristicId, bool isDismissed)
    {
        HeuristicId = heuristicId;
        IsDismissed = isDismissed;
    }

    public string HeuristicId { get; set; }
    public bool IsDismissed { get; set; }

    public bool Equals(HeuristicDisplayState other)
    {
        if (other == null)
        {
            return false;
        }

        return HeuristicId == other.HeuristicId && IsDismissed == other.IsDismissed;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((HeuristicDisplayState)obj);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(HeuristicId, IsDismissed);
    }
}
