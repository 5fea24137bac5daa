/*
 * Brackets long activities: the cookie from Enter is handed back to Leave.
 */
namespace MelraLin.ObvaNex.Client
{
    public interface ILongDurationActivityNotificationService
    {
        ILongDurationActivityCookie EnterLongDurationActivity();
        void LeaveLongDurationActivity(ILongDurationActivityCookie cookie);
    }
}
