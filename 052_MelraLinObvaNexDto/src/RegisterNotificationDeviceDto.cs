/*
 * Registers a device for notifications by OS, token, tags and app version.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class RegisterNotificationDeviceDto
    {
        public string DeviceOS { get; set; }

        public string DeviceToken { get; set; }

        public string[] Tags { get; set; }

        public string AppVersion { get; set; }
    }
}
