/*
 * A start and end pair of doubles, with no ordering check.
 */
namespace TelnoRen.ViewModel.Interfaces;

public struct Range(double start, double end)
{
    public readonly double Start = start;
    public readonly double End = end;
}
