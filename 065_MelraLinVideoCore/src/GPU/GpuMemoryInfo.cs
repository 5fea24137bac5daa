/*
 * Holds one GPU memory reading; UsagePercentage is used divided by total, such as 2 of 8 giving
 * 0.25, and zero when total is zero.
 */
namespace MelraLin.Video.Core.GPU;

public struct GpuMemoryInfo
{
	public ulong TotalMemory { get; init; }
	public ulong UsedMemory { get; init; }
	public ulong FreeMemory { get; init; }
	public double UsagePercentage => TotalMemory > 0 ? (double)UsedMemory / TotalMemory : 0;
}
