/*
 * Gives this record value equality over its activity and the ordered metric names, instead of the
 * record default, which compares the Metrics list by reference. Equals and GetHashCode both go
 * through one shared static comparer, so the two always agree.
 */
using MelraLin.DomainModel.Core;

namespace TelnoRen.Model.Interfaces.Gui;

public sealed record AnalysisEntryMetrics(ActivityEnum Activity, IReadOnlyList<string> Metrics)
{
    /// <summary>
    /// Declaring this replaces the equality the compiler would generate for the record, and the
    /// record's == and != operators call it too.
    /// </summary>
    public bool Equals(AnalysisEntryMetrics? other)
    {
        return ActivityMetricsComparer.Equals(this, other);
    }

    public override int GetHashCode()
    {
        return ActivityMetricsComparer.GetHashCode(this);
    }
    
    public static IEqualityComparer<AnalysisEntryMetrics> ActivityMetricsComparer { get; } = new ActivityMetricsEqualityComparer();
    
    private sealed class ActivityMetricsEqualityComparer : IEqualityComparer<AnalysisEntryMetrics>
    {
        public bool Equals(AnalysisEntryMetrics? x, AnalysisEntryMetrics? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null)) return false;
            if (ReferenceEquals(y, null)) return false;
            if (x.GetType() != y.GetType()) return false;

            // The names must match in count, in order and in exact ordinal text.
            return x.Activity == y.Activity && x.Metrics.SequenceEqual(y.Metrics);
        }

        public int GetHashCode(AnalysisEntryMetrics obj)
        {
            var hc = new HashCode();
            hc.Add((int)obj.Activity);
            // A null list adds nothing, so it hashes the same as an empty one.
            if (obj.Metrics != null)
            {
                foreach (var metric in obj.Metrics)
                {
                    hc.Add(metric);
                }
            }

            return hc.ToHashCode();
        }
    }
}
