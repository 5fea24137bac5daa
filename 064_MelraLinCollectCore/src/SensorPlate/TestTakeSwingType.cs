/*
 * Swing categories a test take can carry, from Undefined through IrregularMotion;
 * FindAndSelectMatchingTake matches on this value.
 */
namespace MelraLin.Collect.Core.SensorPlate;

public enum TestTakeSwingType
{
    Undefined,
    NoPerson,
    StandingStill,
    Normal,
    IrregularMotion
}
