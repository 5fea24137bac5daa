/*
 * Runtime string node that exposes its Value as a settable string.
 */
namespace MelraLin.Video.GenICam;

public interface IGenICamNodeString : IGenICamValueNode
{
    string Value { get; set; }
}
