/*
 * Serializable mutable crossbar port: index, related pin, physical connector.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Video;

[Serializable]
public struct CrossbarPort
{
    public int Index { get; set; }

    public int RelatedPin { get; set; }

    public string PhysicalConnector { get; set; }
}
