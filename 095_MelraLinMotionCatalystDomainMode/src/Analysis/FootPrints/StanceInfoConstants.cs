/*
 * Holds one shared constant, a five-centimetre length named as the neutral stance depth tolerance.
 */
using UnitsNet;
using UnitsNet.Units;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;

public static class StanceInfoConstants
{
	public static readonly Length NeutralDepthTolerance = Length.FromCentimeters(5.0);
}
