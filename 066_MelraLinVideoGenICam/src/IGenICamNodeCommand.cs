/*
 * Runtime node without a value; Execute is the only operation it adds.
 */
namespace MelraLin.Video.GenICam;

public interface IGenICamNodeCommand : IGenICamNode
{
    void Execute();
}
