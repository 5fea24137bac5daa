namespace TelnoRen.Utilities.Math;

/// <summary>
/// A noise filter over a grid of readings, such as one pressure pad frame.
/// </summary>
public interface IFilter2D
{
	/// <summary>
	/// The filter's settings as a flat array. A setter that gets an invalid array keeps the old
	/// settings.
	/// </summary>
	double[] Parameters { get; set; }

	/// <summary>
	/// Writes the filtered src into dst, which has the same dimensions; src is not changed.
	/// </summary>
	void FilterNoise(int[,] src, int[,] dst);
}
