/*
 * Callbacks for an encode pass: one when it is submitted, one when it starts running.
 */
namespace MelraLin.Video.Encoding;

public interface IEncodePassObserver
{
    void Submitted();
    void Started();
}
