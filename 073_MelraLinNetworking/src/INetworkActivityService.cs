/*
 * Paired calls that mark network work starting and ending; CreateScope ties them together through
 * Dispose.
 */
namespace MelraLin.Networking
{
    public interface INetworkActivityService
    {
        void EnterActivity();
        void LeaveActivity();
    }
}
