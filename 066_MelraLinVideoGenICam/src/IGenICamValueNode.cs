/*
 * Base for runtime nodes that hold a value; it adds IsImplemented to IGenICamNode.
 */
namespace MelraLin.Video.GenICam;


public interface IGenICamValueNode : IGenICamNode
{
    bool IsImplemented { get; }
}
