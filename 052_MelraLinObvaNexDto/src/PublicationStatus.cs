/*
 * Publication lifecycle from creation through publishing to removal; Undefined (0) when unset.
 */
namespace MelraLin.ObvaNex.Dto
{
    public enum PublicationStatus
    {
        Undefined = 0,

        CreatedAndPendingPublication = 1,
        Published = 2,
        RemovedAndPendingDeletion = 3,
        Removed = 4
    }
}
