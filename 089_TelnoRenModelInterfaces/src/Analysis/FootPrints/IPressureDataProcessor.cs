/*
 * Turns one PressureSample frame into a StanceSamplePressure. It needs the pad version, its
 * layout, a two-dimensional grid of cell bounds and a left-handed flag.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Collect.Core.PressurePad.Versions;

namespace TelnoRen.Model.Interfaces.Analysis.FootPrints;

public interface IPressureDataProcessor
{
    StanceSamplePressure Process(PressureSample frame,
                                 PressurePadVersion pressurePadVersion,
                                 IPressurePadLayout pressurePadLayout,
                                 SIRectangle[,] pressureCellBounds,
                                 bool isLeftHanded);
}
