/*
 * Assignment sources for a plate slot; Auto, value 0, is the default.
 */
namespace MotionCatalyst.Settings.Program
{
    public enum PlateSlotAssignmentSource
    {
        Auto,
        StepOnPlate,
        Manual,
        Migrated,
        Solver,
    }
}
