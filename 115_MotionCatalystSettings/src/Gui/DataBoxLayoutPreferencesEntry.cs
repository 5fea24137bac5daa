/*
 * Carries a databox's preferences: chosen subview, cards layout, metric selections and filter
 * selections. The cards layout is kept as a string, written from the enum in the constructor and
 * parsed back by callers such as GuiLayout.AddSavedLayout. Equality compares the two strings
 * directly and both lists element by element through NullRespectingSequenceEqual.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Utilities;

namespace MotionCatalyst.Settings.Gui;

public sealed class DataBoxLayoutPreferencesEntry : IEquatable<DataBoxLayoutPreferencesEntry>
{
    public DataBoxLayoutPreferencesEntry()
    {
    }

    public DataBoxLayoutPreferencesEntry(string selectedSubView, CardsLayoutEnum? selectedMetricsCardsLayout = null, List<DataBoxLayoutMetricsEntry> selectedMetrics = null,
            List<DataBoxLayoutFiltersEntry> selectedFilters = null)
    {
        SelectedSubView = selectedSubView;
        // A null layout stays null; otherwise the enum's name is stored, so
        // CardsLayoutEnum.SixCards becomes "SixCards".
        SelectedMetricsCardsLayout = selectedMetricsCardsLayout?.ToString();
        // The lists are stored as given, not copied, so later changes made by the caller show up
        // here.
        SelectedMetrics = selectedMetrics;
        SelectedFilters = selectedFilters;
    }

    public string SelectedSubView { get; set; }

    public string SelectedMetricsCardsLayout { get; set; }

    public List<DataBoxLayoutMetricsEntry> SelectedMetrics { get; set; }

    public List<DataBoxLayoutFiltersEntry> SelectedFilters { get; set; }

    public bool Equals(DataBoxLayoutPreferencesEntry other)
    {
        if (other == null)
        {
            return false;
        }

        return SelectedSubView == other.SelectedSubView && SelectedMetricsCardsLayout == other.SelectedMetricsCardsLayout &&
               SelectedMetrics.NullRespectingSequenceEqual(other.SelectedMetrics) && SelectedFilters.NullRespectingSequenceEqual(other.SelectedFilters);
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

        return Equals((DataBoxLayoutPreferencesEntry)obj);
    }

    public override int GetHashCode()
    {
        // The list members are left out, so preferences with equal list contents share a hash code.
        return HashCode.Combine(SelectedSubView, SelectedMetricsCardsLayout);
    }
}
