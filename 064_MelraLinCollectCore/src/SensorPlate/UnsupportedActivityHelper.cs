/*
 * Holds one shared, static set of activity values that count as relevant when choosing a sensor
 * plate; callers test an activity by HashSet membership.
 */
using System.Collections.Generic;
using MelraLin.DomainModel.Core;

namespace MelraLin.Collect.Core.SensorPlate;

/// <summary>
/// The set is created once and exposed as a mutable HashSet, so an Add or Remove by any caller
/// changes it for every other reader.
/// </summary>
public static class UnsupportedActivityHelper
{
    /// <summary>
    /// Collection of activities which are relevant for the selection of a sensor plates.
    /// </summary>
    public static HashSet<ActivityEnum> HighLoadActivities { get; } = new()
    {
        ActivityEnum.Running,
        ActivityEnum.Walking, 
        ActivityEnum.Jogging,
        ActivityEnum.SideStep,
        ActivityEnum.MultidirectionSideStep,
        ActivityEnum.SquatJumpVertical,
        ActivityEnum.SquatThrust,
        ActivityEnum.WeightMassClean,
        ActivityEnum.WeightMassJerk,
        ActivityEnum.WeightMassSnatch,
        ActivityEnum.SquatJerk,
        ActivityEnum.WeightMassZerchersSquat,
        ActivityEnum.WeightMassGobletSquat,
        ActivityEnum.WeightMassFrontSquat,
        ActivityEnum.WeightMassBulgarianSplitSquat
    };
}
