/*
 * Immutable lens correction coefficients K1 to K3 plus a grid flag; the constructor widens its
 * float arguments to double.
 */
namespace MelraLin.Collect.Core.Video;

public sealed record VideoLensCorrectFilter {
	public VideoLensCorrectFilter(float k1, float k2, float k3, bool showGrid) {
		K1 = k1;
		K2 = k2;
		K3 = k3;
		ShowGrid = showGrid;
	}

	public double K1 { get; init; }
	public double K2 { get; init; }
	public double K3 { get; init; }
	public bool ShowGrid { get; init; }
}
