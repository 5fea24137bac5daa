/*
 * Runtime integer node with a long range and an optional long Increment.
 */
namespace MelraLin.Video.GenICam;

public interface IGenICamNodeInteger : IGenICamValueNode
{
    public long? Increment { get; }

    public long Max { get; }

    public long Min { get; }

    long Value { get; set; }
}
