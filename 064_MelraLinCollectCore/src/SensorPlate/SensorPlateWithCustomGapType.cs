/*
 * Kind of sensor plate with an adjustable gap, bracket or mat, with explicit values 0 and 1.
 */
namespace MelraLin.Collect.Core.SensorPlate;

public enum SensorPlateWithCustomGapType
{
    Bracket = 0,
    Mat = 1
}
