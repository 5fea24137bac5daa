/*
 * A named location spanning from a start point to an end point.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations
{
    public interface IPhase : ILocation
    {
        public IPointOfInterest StartPoint { get; }
        public IPointOfInterest EndPoint { get; }
    }
}
