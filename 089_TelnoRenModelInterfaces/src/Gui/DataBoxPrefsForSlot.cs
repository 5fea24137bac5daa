/*
 * Gives a slot's data box preferences value equality by slot index and list contents instead of by
 * list reference. Equals and GetHashCode both delegate to one static comparer, so they stay
 * consistent.
 */
using TelnoRen.Utilities;

namespace TelnoRen.Model.Interfaces.Gui;

public sealed record DataBoxPrefsForSlot(int SlotIndex, List<DataBoxTypeAndPreferences> PreferenceList)
{
    public bool Equals(DataBoxPrefsForSlot? other)
    {
        return EqualityComparer.Equals(this, other);
    }

    public override int GetHashCode()
    {
        return EqualityComparer.GetHashCode(this);
    }

    public static IEqualityComparer<DataBoxPrefsForSlot> EqualityComparer { get; } = new SlotIndexPreferenceListEqualityComparer();
    
    private sealed class SlotIndexPreferenceListEqualityComparer : IEqualityComparer<DataBoxPrefsForSlot>
    {
        public bool Equals(DataBoxPrefsForSlot? x, DataBoxPrefsForSlot? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null)) return false;
            if (ReferenceEquals(y, null)) return false;
            if (x.GetType() != y.GetType()) return false;
            // Each entry's own content-based equality decides whether two lists match, so two
            // separately built but identical lists compare equal.
            return x.SlotIndex == y.SlotIndex && x.PreferenceList.NullRespectingSequenceEqual(y.PreferenceList);
        }

        public int GetHashCode(DataBoxPrefsForSlot obj)
        {
            var hc = new HashCode();
            hc.Add(obj.SlotIndex);
            foreach (var item in obj.PreferenceList)
            {
                // Each entry is hashed with its own GetHashCode, and entries are added in
                // sequence, so reordering the list changes the hash.
                hc.Add(item);
            }

            return hc.ToHashCode();
        }
    }
}
