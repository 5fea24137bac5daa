/*
 * Declares a disposable component with a single Start method.
 */
namespace MotionCatalyst.Present.Utilities;

public interface IUserInteractionLogger : IDisposable
{
    void Start();
}
