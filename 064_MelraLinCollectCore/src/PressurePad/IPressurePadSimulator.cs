/*
 * Simulates a pad by filling a caller-supplied integer grid for the given elapsed time.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.PressurePad;

public interface IPressurePadSimulator
{
    void FillGrid(TimeSpan elapsed, int[,] grid);
}
