/*
 * Sets a data box control's content type while keeping each non-empty type unique among the
 * controls that share the same data boxes. If another control already shows the requested type,
 * the two controls swap contents.
 */
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    public static class DataBoxHelper
    {
        public static void AssignUniqueContent(DataBoxControl requestorDBC, IEnumerable<DataBoxControl> otherDBCsSharingDataBoxes, DataBoxType requestedType)
        {
            DataBoxControl conflictingDbc = GetConflictingDataBoxControl(requestorDBC, otherDBCsSharingDataBoxes, requestedType);

            if (conflictingDbc != null)
            {
                // The order matters. The holder is cleared first so the requestor can take the
                // type without a duplicate, and then the holder receives the requestor's former
                // type. Example: A shows X and B shows Y; A requests Y, so B becomes Empty, A
                // becomes Y, then B becomes X. If A had no content, B ends up Empty.
                DataBoxType orgDataBoxType = requestorDBC.BoxContent != null ? requestorDBC.BoxContent.DataBoxType : DataBoxType.Empty;
                conflictingDbc.SetContent(DataBoxType.Empty, conflictingDbc.ViewMode, conflictingDbc.ViewPort);
                requestorDBC.SetContent(requestedType, requestorDBC.ViewMode, requestorDBC.ViewPort);
                conflictingDbc.SetContent(orgDataBoxType, conflictingDbc.ViewMode, conflictingDbc.ViewPort);
            }
            else
            {
                requestorDBC.SetContent(requestedType, requestorDBC.ViewMode, requestorDBC.ViewPort);
            }
        }

        private static DataBoxControl GetConflictingDataBoxControl(DataBoxControl requestor, IEnumerable<DataBoxControl> dbcsSharingDataBoxes, DataBoxType requestedType)
        {
            // Empty never conflicts, so any number of controls may be empty at once.
            if (requestedType == DataBoxType.Empty)
            {
                return null;
            }

            // The requestor is excluded so it never conflicts with itself. Only the first other
            // control holding the type is returned.
            return dbcsSharingDataBoxes.Where(dbc => !ReferenceEquals(dbc, requestor)).FirstOrDefault(dbc => dbc.BoxContent != null && dbc.BoxContent.DataBoxType == requestedType);
        }
    }
}
