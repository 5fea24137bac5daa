/*
 * Describes one data box: its type, plus an optional sub-view, card layout, metric selections and
 * filters. It defines equality over all of these by content, so two sets of preferences holding
 * equal lists compare equal even when the lists are different objects. Equals and GetHashCode
 * share a single static comparer, and the nested AnalysisEntryMetrics items bring their own
 * content-based hashing.
 */
using MotionCatalyst.Settings.Gui;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Interfaces.Gui;

/// <summary>
/// Any optional argument left out is null, including both lists.
/// </summary>
public sealed record DataBoxTypeAndPreferences(DataBoxType DataBoxType, string? SubView = default, CardsLayoutEnum? MetricsCardsLayout = default, IReadOnlyList<AnalysisEntryMetrics> Metrics = default, IReadOnlyList<DataBoxLayoutFiltersEntry> Filters = default)
{
    public bool Equals(DataBoxTypeAndPreferences? other)
    {
        return DataBoxTypeAndPreferencesComparer.Equals(this, other);
    }

    public override int GetHashCode()
    {
        return DataBoxTypeAndPreferencesComparer.GetHashCode(this);
    }

    public static IEqualityComparer<DataBoxTypeAndPreferences> DataBoxTypeAndPreferencesComparer { get; } = new DataBoxTypeAndPreferencesEqualityComparer();
    
    private sealed class DataBoxTypeAndPreferencesEqualityComparer : IEqualityComparer<DataBoxTypeAndPreferences>
    {
        public bool Equals(DataBoxTypeAndPreferences? x, DataBoxTypeAndPreferences? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null)) return false;
            if (ReferenceEquals(y, null)) return false;
            if (x.GetType() != y.GetType()) return false;

            // SubView is compared with ordinal string equality, where two null values count as
            // equal.
            return x.DataBoxType == y.DataBoxType &&
                   x.SubView == y.SubView &&
                   x.MetricsCardsLayout == y.MetricsCardsLayout &&
                   x.Metrics.NullRespectingSequenceEqual(y.Metrics) &&
                   x.Filters.NullRespectingSequenceEqual(y.Filters);
        }

        public int GetHashCode(DataBoxTypeAndPreferences obj)
        {
            var hc = new HashCode();
            // Filters are not part of the hash. Two records that differ only in their filters get
            // the same hash but still compare unequal, which the equality contract allows.
            hc.Add((int)obj.DataBoxType);
            hc.Add(obj.SubView);
            hc.Add(obj.MetricsCardsLayout);
            if (obj.Metrics != null)
            {
                foreach (var metric in obj.Metrics)
                {
                    // Each metric contributes its activity and ordered names through
                    // AnalysisEntryMetrics.GetHashCode.
                    hc.Add(metric);
                }
            }

            return hc.ToHashCode();
        }
    }
}
