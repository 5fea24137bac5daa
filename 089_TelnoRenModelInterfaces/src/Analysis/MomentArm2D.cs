/*
 * A moment arm given as medial-lateral and vertical distance components.
 */
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis;

public sealed record MomentArm2D(Length MedialLateralDistance, Length VerticalDistance);
