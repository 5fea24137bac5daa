using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.Model.Analysis.Stance;

/// <summary>
/// Merges the samples of several islands into one island that carries the cluster id.
/// </summary>
internal sealed class PressureIslandCluster
{
	public PressureIslandCluster(int id)
	{
		Id = id;
		ResultingIsland = new PressureIsland(){Id=id};
	}

	public int Id { get; }

	public PressureIsland ResultingIsland { get; }

	/// <summary>
	/// Samples are appended, so adding the same island twice duplicates its samples.
	/// </summary>
	public void Add(PressureIsland island)
	{
		foreach (var cell in island.Samples)
		{
			ResultingIsland.Samples.Add(cell);
		}
	}
}

/// <summary>
/// Represents two footprints, which is supposed to be the back and front foot of the person standing on the pressure pad.
/// </summary>
public sealed class FootprintIslands
{
	/// <summary>
	/// Initializes a new instance of the <see cref="FootprintIslands"/> class.
	/// </summary>
	/// <param name="backFootIsland">The pressure data for the back foot.</param>
	/// <param name="frontFootIsland">The pressure data for the front foot.</param>
	public FootprintIslands(PressureIsland backFootIsland, PressureIsland frontFootIsland)
	{
		BackFootIsland = backFootIsland;
		FrontFootIsland = frontFootIsland;
	}

	/// <summary>
	/// Gets the island of the back foot.
	/// </summary>
	public PressureIsland BackFootIsland { get; }

	/// <summary>
	/// Gets the island of the front foot.
	/// </summary>
	public PressureIsland FrontFootIsland { get; }
}
