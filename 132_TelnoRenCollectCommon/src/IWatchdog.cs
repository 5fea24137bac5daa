/*
 * Declares a watchdog contract with one member, Kick, taking and returning nothing.
 */
namespace TelnoRen.Collect.Common
{
    public interface IWatchdog
    {
        void Kick();
    }
}
