/*
 * Three display modes, each linked through a StringValue attribute to a readable description;
 * LockToFirstPhase is the default, 0.
 */
using MelraLin.MotionCatalyst.DomainModel.Text;

namespace MotionCatalyst.Settings.Program;

public enum StanceDetailsDisplayMode
{
    [StringValue("Lock to first phase")]
    LockToFirstPhase,

    [StringValue("Lock to current phase (unlocked outside phases)")]
    LockToCurrentPhase,

    [StringValue("Unlocked (follow current stance)")]
    UnlockedCurrentStance
}
