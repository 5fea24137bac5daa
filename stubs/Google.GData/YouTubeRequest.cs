// Stand-in for Google.YouTube (GData .NET client): the settings and requests of the YouTube Data API
// version 2. Google has retired that API (ClientLogin and the gdata.youtube.com upload service), so
// an upload cannot be carried out: Upload checks what it is given and then reports the request as
// refused, as the retired service does.
using System;
using Google.GData.Client;

namespace Google.YouTube
{
    public class YouTubeRequestSettings
    {
        public YouTubeRequestSettings(string applicationName, string developerKey, string userName, string password)
        {
            ApplicationName = applicationName;
            DeveloperKey = developerKey;
            UserName = userName;
            Password = password;
        }

        public string ApplicationName { get; }

        public string DeveloperKey { get; }

        public string UserName { get; }

        public string Password { get; }
    }

    public class YouTubeRequest
    {
        private readonly YouTubeRequestSettings _settings;

        public YouTubeRequest(YouTubeRequestSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public Video Upload(Video video)
        {
            if (video == null) throw new ArgumentNullException(nameof(video));
            if (video.YouTubeEntry.MediaSource == null)
            {
                throw new ArgumentException("The video has no media to upload.", nameof(video));
            }

            // Opening the media fails first when the file is missing, as in the real upload.
            using (video.YouTubeEntry.MediaSource.GetDataStream())
            {
            }

            throw new GDataRequestException(
                $"Upload of \"{video.Title}\" for {_settings.UserName} refused: the YouTube Data API v2 upload service is retired.");
        }
    }
}
