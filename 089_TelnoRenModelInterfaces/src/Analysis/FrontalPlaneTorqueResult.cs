/*
 * An external torque at one time, with its two-component moment arm and a perpendicular moment-arm
 * length.
 */
using System;

using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis;

public sealed record FrontalPlaneTorqueResult(Torque ExternalTorque,
                                              MomentArm2D MomentArm,
                                              Length PerpendicularMomentArm,
                                              TimeSpan Time);
