namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Order fixes the underlying values, so append new versions instead of inserting.
/// </summary>
public enum BalancePlateVersionEnum
{
    Unknown,
    BP2,
    BP3,
    BP3s,
    BP3XL,

    // Internal/Meteor4, pressure plate version 7 corresponds to two Meteor4 units put side by side. So the actual thing they sell is this one:
    BP_Dual4951,

    // Commercial name: Meteor5
    BP_Dual5060,
    BP_DualPressurePlate,

    // Models the BrisaVo firmware parser (035 BalancePlateVersionDetector) tells apart that the names above do not cover:
    // first-generation plate (firmware below 7.0), product patch 6, and the Plx pads (patches 11/16/19, 12).
    Bp1,
    Bp5,
    Plx,
    Plx38,

    // Names the 110 sensor plate filters use: aliases of the members above, then new values.
    BalancePlate2 = BP2,
    BalancePlate3 = BP3,
    BalancePlate3s = BP3s,
    BalancePlate3XL = BP3XL,
    BalancePlate4951 = BP_Dual4951,
    BalancePlate5060 = BP_Dual5060,
    IF2303_DualPressurePlate = BP_DualPressurePlate,
    IF2302_PressurePlatePair = 12,
    IF2303_PressurePlatePair = 13,
    Induction = 14,
    Capacitance = 15,
    Force = 16
}
