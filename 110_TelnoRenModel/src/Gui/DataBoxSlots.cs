/*
 * Maps the analysis entries of a view port onto data box slots. For a slot, the preferred layout
 * supplies an ordered list of data box types with their preferences. Each analysis entry is
 * matched against that list and wrapped with the preferences it matched. Image entries are kept
 * even without a match. Every time the slot's list changes, the whole entry pipeline is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Gui;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using Unit = System.Reactive.Unit;

namespace TelnoRen.Model.Gui;

public sealed class DataBoxSlots
{
    private readonly IAllAnalysisEntriesForViewPort _allAnalysisEntriesForViewPort;
    private readonly IPreferredDataBoxLayoutForViewPort _preferredDataBoxLayoutForViewPort;

    public DataBoxSlots(
        IAllAnalysisEntriesForViewPort allAnalysisEntriesForViewPort,
        IPreferredDataBoxLayoutForViewPort preferredDataBoxLayoutForViewPort
    )
    {
        _allAnalysisEntriesForViewPort =
            allAnalysisEntriesForViewPort
            ?? throw new ArgumentNullException(nameof(allAnalysisEntriesForViewPort));
        _preferredDataBoxLayoutForViewPort =
            preferredDataBoxLayoutForViewPort
            ?? throw new ArgumentNullException(nameof(preferredDataBoxLayoutForViewPort));
    }

    /// <summary>
    /// Any value other than A or B throws ArgumentOutOfRangeException.
    /// </summary>
    public static int GetDataBoxesCountForViewPort(ViewPort viewPort)
    {
        return viewPort switch
        {
            // ViewPort has only A and B: A is the main view port (the one that also shows the
            // capture entries, see AllAnalysisEntriesForViewPort), read as Playback; B, the
            // second one, is read as Live.
            ViewPort.A => 4,
            ViewPort.B => 2,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Compares preference lists element by element, so a layout re-emitted with the same sequence
    /// does not rebuild the entry subscription below.
    /// </summary>
    private static readonly EnumerableSequenceEqualsComparer<
        IEnumerable<DataBoxTypeAndPreferences>,
        DataBoxTypeAndPreferences
    > DataBoxTypeSequenceEqualsComparer = new();

    /// <summary>
    /// Emits, for the given slot, the single entry to show, or default when none qualifies.
    /// </summary>
    public IObservable<Ref<AnalysisEntryAndPreferences>> GetAnalysisEntryAndPreferencesForSlot(
        int dataBoxSlotIndex
    )
    {
        // Switch keeps only the entry subscription built for the latest preference list, dropping
        // the one made for the previous list.
        return _preferredDataBoxLayoutForViewPort
            .GetDataboxLayoutForSlot(dataBoxSlotIndex)
            .Select(v => v.PreferenceList)
            .Select(v => v.AsEnumerable())
            .DistinctUntilChanged(DataBoxTypeSequenceEqualsComparer)
            .Select(
                s =>
                    _allAnalysisEntriesForViewPort
                        .AllEntries.Connect()
                        .TransformTryShare(x => TransformFactory(s.ToList(), x))
                        .Filter(x => x.HasValue)
                        .Filter(x => x.HasValue)
                        .DisposeMany()
                        .ToCollection()
                        .Select(v =>
                        {
                            // This returns the first entry that is not an image when the
                            // collection has more than one entry. For example, if Balance and
                            // Image both match, Balance is emitted whatever their order. A lone
                            // image is returned as is.
                            foreach (var value in v)
                            {
                                // If we have more than one databox requested for the slot, and the entry is an image, we favor the non-image
                                if (v.Count > 1)
                                {
                                    var maybeAnalysisEntryAndPreferences = (Ref<
                                        AnalysisEntryAndPreferences
                                    >)value;
                                    if (
                                        maybeAnalysisEntryAndPreferences.Value?.AnalysisEntry.Value
                                            is { } analysisEntry
                                        && analysisEntry.Type == DataBoxType.Image
                                    )
                                    {
                                        continue;
                                    }
                                }

                                // The cast unwraps the Optional, whose value the earlier filters
                                // guarantee.
                                return (Ref<AnalysisEntryAndPreferences>)value;
                            }

                            // Reached when no entry matched, so the slot shows nothing.
                            return default;
                        })
            )
            .Switch();
    }

    /// <summary>
    /// Returns an owned wrapper for an entry whose type appears in the list. It returns no value
    /// for other types, so the Filter calls drop them.
    /// </summary>
    private Optional<Ref<AnalysisEntryAndPreferences>> TransformFactory(
        IReadOnlyList<DataBoxTypeAndPreferences> dataBoxTypeAndPreferencesList,
        Ref<IAnalysisEntry> analysisEntry
    )
    {
        // The incoming reference is disposed when this method returns, which is why the wrapper is
        // given analysisEntry.Share() instead.
        using var _ = analysisEntry;

        // Preference entries represent which databoxes we should be trying to show.
        // Further down below we are building AnalysisEntryAndPreferences which zips together which databox we should be notified of for changes and preferences.
        var dataBoxTypeAndPreferences = dataBoxTypeAndPreferencesList.FirstOrDefault(x =>
            x.DataBoxType == analysisEntry.Value.Type
        );

        // Only the first preference with the entry's type is used, so a duplicate type later in
        // the list is ignored.
        if (dataBoxTypeAndPreferences != null)
        {
            return new AnalysisEntryAndPreferences(
                analysisEntry.Share(),
                dataBoxTypeAndPreferences.SubView,
                dataBoxTypeAndPreferences.MetricsCardsLayout,
                dataBoxTypeAndPreferences.Metrics,
                dataBoxTypeAndPreferences.Filters
            ).Own();
        }

        // An image entry with no matching preference is still kept, using the constructor that
        // takes no preferences.
        if (analysisEntry.Value.Type == DataBoxType.Image)
        {
            return new AnalysisEntryAndPreferences(analysisEntry.Share()).Own();
        }

        return default;
    }
}
