/*
 * Keeps the user's GUI layout state: a custom list of databox entries, up to ten named saved
 * layouts, and the ID of the selected one. SetDataBoxSelection uses ComparerPositionAndMode to
 * find the entry already in the new entry's slot and the full comparer to skip updates that change
 * nothing. It keeps CustomDataBoxLayout sorted by view mode, databox mode, viewport index and
 * databox index. AddSavedLayout copies the incoming entries so the saved layout does not share
 * them with the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MotionCatalyst.Settings.Gui;

public class GuiLayout
{
    private static readonly ComparerPositionAndMode ComparerPositionAndMode = new ComparerPositionAndMode();
    private static readonly DataboxLayoutEntryComparer Comparer = new DataboxLayoutEntryComparer();

    public string SelectedLayoutId { get; set; }

    public List<DataBoxLayoutEntry> CustomDataBoxLayout { get; set; } = new List<DataBoxLayoutEntry>();

    public List<SavedLayout> SavedLayouts { get; set; } = new List<SavedLayout>();

    public GuiLayout()
    {
    }

    public SavedLayout GetSelectedLayout()
    {
        // Returns null when no saved layout carries SelectedLayoutId.
        return SavedLayouts.FirstOrDefault(f => f.ID == SelectedLayoutId);
    }

    public bool SetDataBoxSelection(DataBoxLayoutEntry newEntry)
    {
        var existingEntryForPositionAndMode = CustomDataBoxLayout.FirstOrDefault(v => ComparerPositionAndMode.Equals(v, newEntry));

        if (existingEntryForPositionAndMode != null)
        {
            // An identical entry already fills the slot, so nothing changes and false tells the
            // caller no update happened.
            if (Comparer.Equals(newEntry, existingEntryForPositionAndMode))
            {
                return false;
            }

            // Builds a new list rather than editing in place and drops only that exact instance.
            // For example, replacing the entry at viewport 0, index 1 puts the new one back
            // between indices 0 and 2.
            CustomDataBoxLayout = CustomDataBoxLayout.Where(v => !ReferenceEquals(v, existingEntryForPositionAndMode)).Append(newEntry)
                    .OrderBy(x => x.ViewMode).ThenBy(x => x.DataBoxMode).ThenBy(x => x.ViewportIndex)
                    .ThenBy(x => x.DataBoxIndex).ToList();
        }
        else
        {
            CustomDataBoxLayout.Add(newEntry);
            // Sorting after the append gives the same order as the replace branch.
            CustomDataBoxLayout = CustomDataBoxLayout.OrderBy(x => x.ViewMode).ThenBy(x => x.DataBoxMode)
                                            .ThenBy(x => x.ViewportIndex).ThenBy(x => x.DataBoxIndex).ToList();
        }

        return true;
    }

    public bool AddSavedLayout(string layoutName, ViewMode viewMode, List<DataBoxLayoutEntry> dataBoxEntries,
            ViewAnglesEnum cameraCount = ViewAnglesEnum.Single, CameraAngleEnum[] cameraOrder = null)
    {
        // Once ten layouts exist, nothing is added and false is returned.
        if (SavedLayouts.Count >= 10)
        {
            return false;
        }

        // Clone the entries to avoid reference issues
        var clonedEntries = dataBoxEntries.Select(entry => new DataBoxLayoutEntry(
                entry.ViewMode,
                entry.DataBoxMode,
                entry.ViewportIndex,
                entry.DataBoxIndex,
                entry.DataBoxType,
                entry.SelectedSubView,
                Enum.TryParse<CardsLayoutEnum>(entry.Preferences?.SelectedMetricsCardsLayout, out var cardsLayout) ? cardsLayout : null,
                entry.Preferences?.SelectedMetrics?.ToList(),
                entry.Preferences?.SelectedFilters?.ToList()
        )).ToList();

        var newLayout = new SavedLayout(layoutName, viewMode, clonedEntries, cameraCount, cameraOrder);
        SavedLayouts.Add(newLayout);
        return true;
    }

    public bool RemoveSavedLayout(string layoutId)
    {
        var layoutToRemove = SavedLayouts.FirstOrDefault(l => l.ID == layoutId);
        return layoutToRemove != null && SavedLayouts.Remove(layoutToRemove);
    }
}
