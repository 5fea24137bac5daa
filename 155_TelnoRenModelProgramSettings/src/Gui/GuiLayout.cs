/*
 * Keeps the user's custom data box choices as one list. SetDataBoxSelection replaces the entry
 * that ComparerPositionAndMode matches, or adds the new one. Whenever it makes a change, it
 * rebuilds the list ordered by ViewMode, DataBoxMode, ViewportIndex and DataBoxIndex, and it
 * assigns a new list instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.ProgramSettings.Gui
{
    public class GuiLayout
    {
        private static readonly ComparerPositionAndMode _comparerPositionAndMode = new ComparerPositionAndMode();
        private static readonly DataboxLayoutEntryComparer _comparer = new DataboxLayoutEntryComparer();

        public GuiLayout()
        {
            CustomDataBoxLayout = new List<DataBoxLayoutEntry>();
        }

        public List<DataBoxLayoutEntry> CustomDataBoxLayout { get; set; }

        /// <summary>
        /// Adds a DataBoxLayoutEntry or replaces an old one if there's a matching position
        /// </summary>
        /// <param name="newEntry">A new item to keep in the user layout</param>
        /// <returns>True if a change was actually made</returns>
        public bool SetDataBoxSelection(DataBoxLayoutEntry newEntry)
        {
            // Only the first match is taken, so if the list already holds several matching
            // entries, the others stay.
            var existingEntryForPositionAndMode = CustomDataBoxLayout.FirstOrDefault(v => _comparerPositionAndMode.Equals(v, newEntry));
            if (existingEntryForPositionAndMode != null)
            {
                // If DataboxLayoutEntryComparer finds the entries equal, the method returns false
                // and leaves the list untouched.
                if (!_comparer.Equals(newEntry, existingEntryForPositionAndMode))
                {
                    CustomDataBoxLayout = CustomDataBoxLayout
                        .Where(v => v != existingEntryForPositionAndMode)
                        .Append(newEntry)
                        .OrderBy(x => x.ViewMode).ThenBy(x => x.DataBoxMode).ThenBy(x => x.ViewportIndex).ThenBy(x => x.DataBoxIndex)
                        .ToList();
                    return true;
                }

                return false;
            }
            // Add changes the current list before a sorted copy replaces it, so a reference held
            // elsewhere sees the new entry appended at the end but not the new order.
            CustomDataBoxLayout.Add(newEntry);

            CustomDataBoxLayout = CustomDataBoxLayout
                .OrderBy(x => x.ViewMode).ThenBy(x => x.DataBoxMode).ThenBy(x => x.ViewportIndex).ThenBy(x => x.DataBoxIndex)
                .ToList();
            return true;
        }
    }
}
