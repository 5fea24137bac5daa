/*
 * A bar item that remembers which benchmark entry it plots.
 */
using OxyPlot.Series;

namespace TelnoRen.ViewModel.Menu;

internal sealed class BenchmarkBarItem : BarItem
{
	public VideoEncodingBenchmarkEntry Entry { get; set; }
}
