/*
 * Mutable interval with public Min and Max; Length is Max minus Min, negative if reversed.
 */
namespace TelnoRen.Model.DataComputation.DataViews
{
    struct Range
    {
        public double Min;
        public double Max;

        public Range(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Length
        {
            get { return Max - Min; }
        }
    }
}
