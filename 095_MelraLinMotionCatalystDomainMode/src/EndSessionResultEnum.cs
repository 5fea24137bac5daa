/*
 * Choices for ending a session: which swings to keep or delete, or cancel.
 */
namespace MelraLin.MotionCatalyst.DomainModel;

public enum EndSessionResultEnum
{
    KeepAllSwings,
    DeleteAllSwings,
    KeepTouchedSwings,
    KeepRatedSwings,
    Cancel,
    // Names of 071 Dialogs/EndSessionDialogVM for the same results (aliases).
    KeptAllSwings = KeepAllSwings,
    DeletedAllSwings = DeleteAllSwings,
    KeptTouchedSwings = KeepTouchedSwings,
    KeptRatedRecordings = KeepRatedSwings,
    Cancelled = Cancel,
}
