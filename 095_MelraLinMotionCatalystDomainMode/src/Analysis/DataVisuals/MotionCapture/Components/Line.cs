/*
 * Holds 3D points sharing one color; a default Line has null Points.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Components;

public struct Line
{
    public Point3D[] Points { get; set; }
    public RgbColor Color { get; set; }
}
