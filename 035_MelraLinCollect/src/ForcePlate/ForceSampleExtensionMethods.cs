/*
 * Computes a centre of pressure from a force sample by passing its three forces, its Mx and My,
 * and the given plate thickness to ForcePlateHelper. Mz is not used.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.ForcePlate.Extensions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System.Collections.Frozen;
using System.Collections.Immutable;
using UnitsNet;


namespace MelraLin.Collect.ForcePlate;


/// <summary>
/// Extension methods for <see cref="ForceSample"/> and related types.
/// </summary>
public static class ForceSampleExtensionMethods
{
    public static Length2d? CalculateCOP(this ForceSample sample, Length thickness)
    {
        return ForcePlateHelper.CalculateCopFromForceAndMoment(sample.Fx, sample.Fy, sample.Fz, sample.Mx, sample.My, thickness);
    }

    /// <summary>
    /// Same inputs as CalculateCOP, but sent to the helper's Raw variant.
    /// </summary>
    public static Length2d? CalculateCopRaw(this ForceSample sample, Length thickness)
    {
        return ForcePlateHelper.CalculateCopFromForceAndMomentRaw(sample.Fx, sample.Fy, sample.Fz, sample.Mx, sample.My, thickness);
    }
}
