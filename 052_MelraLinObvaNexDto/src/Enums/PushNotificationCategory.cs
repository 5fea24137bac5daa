/*
 * Topics a push notification can carry; None (0) is the unset value.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum PushNotificationCategory
    {
        None = 0,
        Share = 1,
        News = 2,
        Update = 3,
        Advertising = 4,
        ContentUpdate = 5,
    }
}
