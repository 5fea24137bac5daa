/*
 * Pairs an analysis entry reference with optional view preferences (sub view, cards layout,
 * metrics, filters) and gives the record value equality by routing both Equals and GetHashCode
 * through one shared comparer, so list contents are compared element by element rather than by
 * reference. Disposing the record releases the wrapped reference.
 */
using System;
using System.Collections.Generic;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Gui;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
namespace TelnoRen.Model.Gui;

public sealed record AnalysisEntryAndPreferences(
    Ref<IAnalysisEntry> AnalysisEntry,
    string? SubView = null,
    CardsLayoutEnum? MetricsCardsLayout = null,
    IReadOnlyList<AnalysisEntryMetrics>? Metrics = null,
    IReadOnlyList<DataBoxLayoutFiltersEntry>? Filters = null) : IDisposable
{
    public static IEqualityComparer<AnalysisEntryAndPreferences> AnalysisEntryAndPreferencesComparer { get; } = new AnalysisEntryAndPreferencesEqualityComparer();

    public bool Equals(AnalysisEntryAndPreferences? other)
    {
        return AnalysisEntryAndPreferencesComparer.Equals(this, other);
    }

    public override int GetHashCode()
    {
        return AnalysisEntryAndPreferencesComparer.GetHashCode(this);
    }

    public void Dispose()
    {
        // Only the wrapped Ref is released; a copy made with a with-expression shares that Ref, so
        // disposing either copy releases it for both.
        AnalysisEntry.Dispose();
    }

    private sealed class AnalysisEntryAndPreferencesEqualityComparer : IEqualityComparer<AnalysisEntryAndPreferences>
    {
        public bool Equals(AnalysisEntryAndPreferences? x, AnalysisEntryAndPreferences? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null)) return false;
            if (ReferenceEquals(y, null)) return false;
            if (x.GetType() != y.GetType()) return false;
            return Equals(x.AnalysisEntry, y.AnalysisEntry) && x.SubView == y.SubView && x.MetricsCardsLayout == y.MetricsCardsLayout && x.Metrics.NullRespectingSequenceEqual(y.Metrics) && x.Filters.NullRespectingSequenceEqual(y.Filters);
        }

        public int GetHashCode(AnalysisEntryAndPreferences obj)
        {
            // Filters and the Metrics contents are left out of the hash, so records differing only
            // there share a hash and are separated by Equals.
            return HashCode.Combine(obj.AnalysisEntry, obj.SubView, obj.MetricsCardsLayout, obj.Metrics?.Count);
        }
    }
        
}
