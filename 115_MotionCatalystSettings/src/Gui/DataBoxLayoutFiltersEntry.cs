/*
 * Holds one filter choice for a databox: its type, description, series indices and checked state.
 * Equality and hashing use only type, description and checked state, so two filters that differ
 * only in SeriesIndex count as equal and hash the same.
 */
using System;
using System.Collections.Generic;

namespace MotionCatalyst.Settings.Gui;

public sealed class DataBoxLayoutFiltersEntry : IEquatable<DataBoxLayoutFiltersEntry>
{
    public DataBoxType DataBoxType { get; set; }
    public string Description { get; set; }
    public List<int> SeriesIndex { get; set; }
    public bool IsChecked { get; set; }

    public bool Equals(DataBoxLayoutFiltersEntry other)
    {
        if (other == null)
        {
            return false;
        }

        return DataBoxType == other.DataBoxType && IsChecked == other.IsChecked && Description == other.Description;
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

        return Equals((DataBoxLayoutFiltersEntry)obj);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(DataBoxType, Description, IsChecked);
    }
}
