/*
 * Pairs a back and a front FootPrint; the parameterless constructor assigns one newly created
 * PressureIsland to the PressureData of both footprints.
 */
using TelnoRen.Model.Interfaces.Analysis.FootPrints;

namespace TelnoRen.Model.Analysis.Stance;

internal sealed class FootPrints
{
	public FootPrints(FootPrint back, FootPrint front)
	{
		Back = back;
		Front = front;
	}

	public FootPrints()
	{
		var pressureIsland = new MelraLin.Collect.Core.PressurePad.PressureIsland();
		Back = new FootPrint { PressureData = pressureIsland };
		Front = new FootPrint { PressureData = pressureIsland };
	}

	public FootPrint Back { get; }

	public FootPrint Front { get; }
}
