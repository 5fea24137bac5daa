/*
 * Declares a sealed class with no members, so instances hold no data.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Protocol
{
    public sealed class PlateLayout
    {
    }
}
