/*
 * Immutable pair of UnitsNet Ratio values, one each for X and Y.
 */
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Types;

public readonly struct Ratio2(Ratio x, Ratio y)
{
	public Ratio X { get; } = x;
	public Ratio Y { get; } = y;
}
