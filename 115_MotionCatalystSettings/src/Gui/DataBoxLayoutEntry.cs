/*
 * Describes one databox placed in a layout: its slot (view mode, databox mode, viewport, index),
 * its type, and a Preferences object holding subview, cards layout, metrics and filters. The full
 * constructor always builds Preferences from its optional arguments. Assigning a non-null
 * SelectedSubView instead replaces Preferences with a fresh one at six cards with empty lists.
 * Equality covers the slot, the type and Preferences, and the hash uses the same fields.
 */
using System;
using System.Collections.Generic;

namespace MotionCatalyst.Settings.Gui;

/// <summary>
/// One databox placement. The parameterless constructor leaves Preferences null, and in that case
/// Equals compares Preferences null-safely.
/// </summary>
public sealed class DataBoxLayoutEntry : IEquatable<DataBoxLayoutEntry>
{
    public DataBoxLayoutEntry()
    {

    }

    public DataBoxLayoutEntry(
        ViewMode viewMode,
        DataBoxMode dataBoxMode,
        int viewportIndex,
        int dataBoxIndex,
        DataBoxType dataBoxType,
        string selectedSubView = null,
        CardsLayoutEnum? selectedMetricsCardsLayout = null,
        List<DataBoxLayoutMetricsEntry> selectedMetrics = null,
        List<DataBoxLayoutFiltersEntry> selectedFilters = null
    )
    {
        ViewMode = viewMode;
        DataBoxMode = dataBoxMode;
        ViewportIndex = viewportIndex;
        DataBoxIndex = dataBoxIndex;
        DataBoxType = dataBoxType;
        
        Preferences = new DataBoxLayoutPreferencesEntry( selectedSubView, selectedMetricsCardsLayout, selectedMetrics, selectedFilters);
    }
        
    public int DataBoxIndex { get; set; }
    public DataBoxMode DataBoxMode { get; set; }
    public DataBoxType DataBoxType { get; set; }
    public ViewMode ViewMode { get; set; }
    public int ViewportIndex { get; set; }

    public DataBoxLayoutPreferencesEntry Preferences { get; set; }
        
    // CONVENIENCE ONLY do not serialize
    public string SelectedSubView
    {
        // 'Get' couled be done, but 'Set' cannot, because Preferences property creation should be done from constructor parameters,
        // and not from a getter.
        get
        {
            return null;
        }

        set
        {
            // A null assignment is ignored and keeps the current Preferences.
            if ( value == null)
            {
                return;
            }
                
            // Any earlier cards layout, metrics and filters are discarded, not merged with the new
            // subview.
            Preferences = new DataBoxLayoutPreferencesEntry(value, CardsLayoutEnum.SixCards,new List<DataBoxLayoutMetricsEntry>() ,new List<DataBoxLayoutFiltersEntry>());
        }
    }

    public bool Equals(DataBoxLayoutEntry other)
    {
        if (other == null)
        {
            return false;
        }

        // SelectedSubView always reads as null, so that term holds for every pair and subviews
        // differ only through Preferences; object.Equals handles a null Preferences on either
        // side.
        return DataBoxIndex == other.DataBoxIndex && DataBoxMode == other.DataBoxMode &&
                DataBoxType == other.DataBoxType && ViewMode == other.ViewMode &&
                ViewportIndex == other.ViewportIndex && SelectedSubView == other.SelectedSubView && object.Equals(Preferences, other.Preferences);
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        // An exact runtime type check; objects of any other type are unequal.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((DataBoxLayoutEntry)obj);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(DataBoxIndex, (int)DataBoxMode, (int)DataBoxType, (int)ViewMode,
                                ViewportIndex, Preferences);
    }
}
