// Stand-in for SciChart: converts data values to pixel coordinates.
namespace SciChart.Charting.Numerics.CoordinateCalculators
{
    public interface ICoordinateCalculator<T>
    {
        double GetCoordinate(T dataValue);
    }
}
