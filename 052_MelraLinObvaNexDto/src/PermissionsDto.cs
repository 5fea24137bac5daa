/*
 * Three flags for what the caller may do with an item. The constructor takes delete, edit and
 * share in that order, unlike the property order.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class PermissionsDto
    {
        public PermissionsDto(bool canDelete, bool canEdit, bool canShare)
        {
            CanDelete = canDelete;
            CanEdit = canEdit;
            CanShare = canShare;
        }

        public bool CanEdit { get; set; }
        public bool CanShare { get; set; }
        public bool CanDelete { get; set; }
    }
}
