/*
 * Holds two SIDistribution values as a read-only pair, set once by the constructor.
 */
namespace TelnoRen.Common.Units
{
    public struct SIDistribution2
    {
        public readonly SIDistribution X;
        public readonly SIDistribution Y;

        public SIDistribution2(SIDistribution x, SIDistribution y)
        {
            X = x;
            Y = y;
        }
    }
}
