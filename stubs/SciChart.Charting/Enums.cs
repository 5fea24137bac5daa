// Stand-in for SciChart: the direction and action a zoom/pan modifier works in.
namespace SciChart.Charting
{
    public enum XyDirection
    {
        XDirection,
        YDirection,
        XYDirection,
    }

    public enum ActionType
    {
        Zoom,
        Pan,
    }
}
