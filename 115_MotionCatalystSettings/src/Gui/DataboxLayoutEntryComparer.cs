/*
 * Gives a full comparison of two layout entries that matches DataBoxLayoutEntry.Equals but works
 * as an IEqualityComparer. GuiLayout uses it to spot a new selection identical to the one already
 * in place.
 */
using System.Collections.Generic;

namespace MotionCatalyst.Settings.Gui;

internal sealed class DataboxLayoutEntryComparer : IEqualityComparer<DataBoxLayoutEntry>
{
    public bool Equals(DataBoxLayoutEntry x, DataBoxLayoutEntry y)
    {
        // Two nulls count as unequal here, unlike object.Equals.
        if(x == null) return false;
        if(y == null) return false;
        
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        return x.DataBoxIndex == y.DataBoxIndex && x.DataBoxMode == y.DataBoxMode &&
               x.DataBoxType == y.DataBoxType && x.ViewMode == y.ViewMode &&
               x.ViewportIndex == y.ViewportIndex && x.SelectedSubView == y.SelectedSubView &&
               object.Equals(x.Preferences, y.Preferences);
    }

    public int GetHashCode(DataBoxLayoutEntry obj)
    {
        // Folds the slot and type fields in a fixed order, then adds Preferences' hash, or 0 when
        // Preferences is null.
        return (((((obj.DataBoxIndex  * 397 ^ (int)obj.DataBoxMode) * 397 ^ (int)obj.DataBoxType) *397 ^ (int)obj.ViewMode) * 397 ^ obj.ViewportIndex) *397 ^ (obj.Preferences != null ? obj.Preferences.GetHashCode() : 0));
    }
}
