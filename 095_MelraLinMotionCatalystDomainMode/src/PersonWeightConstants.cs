/*
 * Holds a shared minimum person weight of ten kilograms as a UnitsNet Mass.
 */
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel;

public static class PersonWeightConstants
{
    public static readonly Mass MinimumPersonWeight = Mass.FromKilograms(10);
}
