/*
 * A restartable clock that reports the elapsed time in milliseconds.
 */
namespace MelraLin.Video.Filtering;

public interface ITimeProvider
{
    long ElapsedMilliseconds { get; }
    void Restart();
}
