namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Records how a plate slot got its assignment, from automatic detection to manual entry.
/// </summary>
public enum PlateSlotSource
{
    Auto,
    StepOnPlate,
    Manual,
    Migrated,
    Solver,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    Automatic = Auto,
    AutoAssigned = Auto,
    StepOn = StepOnPlate,
    ManualPick = Manual,
    Migration = Migrated,
    AutoDetect = Auto,
    User = Manual,
    Recall = 5,
    Fixed = 6,
    CacheHit = 7,
    MassAssignment = 8,
}
