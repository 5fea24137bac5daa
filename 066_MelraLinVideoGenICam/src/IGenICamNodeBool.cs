/*
 * Runtime boolean node whose Value can be read and assigned.
 */
namespace MelraLin.Video.GenICam;


public interface IGenICamNodeBool : IGenICamValueNode
{
    bool Value { get; set; }
}
