/*
 * Immutable menu entry that pairs a display title with a sort settings value and compares by
 * value. Two entries are equal when their titles match and their settings are equal by
 * object.Equals, which lets collections and selection logic match entries built separately.
 */
using System;
using MotionCatalyst.Settings.Program;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu
{
    public class SortOptionEntryVM : ISortOptionEntryVM, IEquatable<SortOptionEntryVM>

    {

        public SortOptionEntryVM
            (string title,
            StudentOrGroupSortSettings studentOrGroupSortSettings)
        {
            Title = title;
            StudentOrGroupSortSettings = studentOrGroupSortSettings;
        }

        public string Title
        {
            get;
        }


        public StudentOrGroupSortSettings StudentOrGroupSortSettings
        {
            get;
        }

        public bool Equals(SortOptionEntryVM other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Title uses ordinal string comparison. The static object.Equals treats two null
            // settings as equal and calls the settings' own Equals otherwise.
            return string.Equals(Title, other.Title) &&
                   Equals(StudentOrGroupSortSettings, other.StudentOrGroupSortSettings);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so a derived instance never equals a base
            // instance even with equal fields.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((SortOptionEntryVM)obj);
        }

        public override int GetHashCode()
        {
            // Combines the two hashes with the usual multiply-by-397 XOR. A null field contributes
            // 0, matching the null handling in Equals.
            return ((Title != null ? Title.GetHashCode() : 0) * 397) ^
                   (StudentOrGroupSortSettings != null ? StudentOrGroupSortSettings.GetHashCode() : 0);
        }
    }
}
