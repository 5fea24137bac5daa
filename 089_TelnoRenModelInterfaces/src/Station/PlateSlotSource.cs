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
}
