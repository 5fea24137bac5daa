/*
 * Defines equality for a data-box layout entry, which records where a data box sits (view mode,
 * viewport, box index, box mode) and what it shows (type, sub-view). The entry itself and
 * DataboxLayoutEntryComparer compare all six properties. ComparerPositionAndMode compares only the
 * four placement properties, so two entries showing different content in the same slot count as
 * equal under it. Each hash mixes exactly the fields its Equals compares, using a
 * multiply-by-397-then-XOR chain.
 */
using System;

namespace TelnoRen.Model.ProgramSettings.Gui
{
    internal class ComparerPositionAndMode : System.Collections.Generic.IEqualityComparer<DataBoxLayoutEntry>
    {
        /// <summary>
        /// Returns false if either argument is null, and DataBoxType and SelectedSubView are not
        /// compared.
        /// </summary>
        public bool Equals(DataBoxLayoutEntry x, DataBoxLayoutEntry y)
        {
            return null != y && null != x && (x.DataBoxIndex == y.DataBoxIndex &&
                                              x.DataBoxMode == y.DataBoxMode &&
                                              x.ViewMode == y.ViewMode &&
                                              x.ViewportIndex == y.ViewportIndex);
        }

        /// <summary>
        /// Example: index 1, viewport 2 and both enums casting to 0 give ((1*397)*397)*397 ^ 2 =
        /// 62570773 ^ 2 = 62570775. It dereferences obj, so a null entry throws
        /// NullReferenceException.
        /// </summary>
        public int GetHashCode(DataBoxLayoutEntry obj)
        {
            return (((obj.DataBoxIndex*397) ^ (int) obj.DataBoxMode)*397 ^ (int) obj.ViewMode)*397 ^ obj.ViewportIndex;
        }
    }
    /// <summary>
    /// Every property is settable and feeds GetHashCode, so changing one while the entry is in a
    /// hash-based set or is a dictionary key leaves it filed under its old hash.
    /// </summary>
    public class DataBoxLayoutEntry : IEquatable<DataBoxLayoutEntry>
    {
        public DataBoxLayoutEntry()
        {
        }
        
        public DataBoxLayoutEntry(ViewMode viewMode, DataBoxMode dataBoxMode, int viewportIndex, int dataBoxIndex, DataBoxType dataBoxType, string selectedSubView)
        {
            ViewMode = viewMode;
            DataBoxMode = dataBoxMode;
            ViewportIndex = viewportIndex;
            DataBoxIndex = dataBoxIndex;
            DataBoxType = dataBoxType;
            SelectedSubView = selectedSubView;
        }

        public int DataBoxIndex { get; set; }
        public DataBoxMode DataBoxMode { get; set; }
        public DataBoxType DataBoxType { get; set; }
        public ViewMode ViewMode { get; set; }
        public int ViewportIndex { get; set; }
        public string SelectedSubView { get; set; }

        public bool Equals(DataBoxLayoutEntry other)
        {
            if (null == other) return false;

            return DataBoxIndex == other.DataBoxIndex
                   && DataBoxMode == other.DataBoxMode
                   && DataBoxType == other.DataBoxType
                   && ViewMode == other.ViewMode
                   && ViewportIndex == other.ViewportIndex
                   && SelectedSubView == other.SelectedSubView;
        }

        public override bool Equals(object obj)
        {
            if (null == obj) return false;
            // Requires an exact type match, so an instance of a derived class never equals a base
            // instance here.
            if (obj.GetType() != GetType()) return false;
            return Equals((DataBoxLayoutEntry) obj);
        }

        /// <summary>
        /// A null SelectedSubView contributes 0, which matches Equals, where two nulls compare
        /// equal.
        /// </summary>
        public override int GetHashCode()
        {
            return (((((((DataBoxIndex*397) ^ (int) DataBoxMode)*397) ^ (int) DataBoxType)*397) ^ (int) ViewMode)*397 ^
                   ViewportIndex)*397 ^ (SelectedSubView != null ? SelectedSubView.GetHashCode() : 0);
        }
    }

    internal class DataboxLayoutEntryComparer : System.Collections.Generic.IEqualityComparer<DataBoxLayoutEntry>
    {
        public bool Equals(DataBoxLayoutEntry x, DataBoxLayoutEntry y)
        {
            if (null == x) return false;
            if (null == y) return false;
            // Nulls are rejected before this shortcut, so a null compared with itself yields
            // false.
            if (ReferenceEquals(x, y)) return true;

            return x.DataBoxIndex == y.DataBoxIndex
                   && x.DataBoxMode == y.DataBoxMode
                   && x.DataBoxType == y.DataBoxType
                   && x.ViewMode == y.ViewMode
                   && x.ViewportIndex == y.ViewportIndex
                   && x.SelectedSubView == y.SelectedSubView;
        }

        public int GetHashCode(DataBoxLayoutEntry obj)
        {
            return (((((((obj.DataBoxIndex*397) ^ (int) obj.DataBoxMode)*397) ^ (int) obj.DataBoxType)*397) ^
                    (int) obj.ViewMode)*397 ^
                   obj.ViewportIndex)*397 ^
                   (obj.SelectedSubView != null ? obj.SelectedSubView.GetHashCode() : 0);
        }
    }
}
