/*
 * The base of a metric location: anything identified by a name.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations
{
    public interface ILocation
    {
        string Name { get; }
    }
}
