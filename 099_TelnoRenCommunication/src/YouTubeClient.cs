/*
 * Builds a video entry with a fixed title, tags, keywords, location and a local file as its media
 * source, then uploads it through the GData YouTube request API, all inside the constructor.
 */
using Google.GData.Client;
using Google.GData.Extensions.Location;
using Google.GData.Extensions.MediaRss;
using Google.YouTube;

namespace TelnoRen.Communication
{
    public class YouTubeClient
    {

        public const string DeveloperKey = "YOUR_DEVELOPER_KEY";

        /// <summary>
        /// The constructor reads none of these three properties and uses its own settings values
        /// instead.
        /// </summary>
        public string ClientID { get; set; }
        
        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Creating an instance runs the whole upload; no exception from it is caught here.
        /// </summary>
        public YouTubeClient()
        {
            YouTubeRequestSettings _settings = new YouTubeRequestSettings("examle app", DeveloperKey, "uploader@mail.example", "xxxx");
            YouTubeRequest _request = new YouTubeRequest(_settings);

            Video newVideo = new Video();
            newVideo.Title = "My Test Movie";
            newVideo.Tags.Add(new MediaCategory("Autos", YouTubeNameTable.CategorySchema));
            newVideo.Keywords = "cars, funny";
            newVideo.Description = "My description";
            newVideo.YouTubeEntry.Private = false;
            newVideo.Tags.Add(new MediaCategory("mydevtag, anotherdevtag", YouTubeNameTable.DeveloperTagSchema));
            // Latitude 37, longitude -122.
            newVideo.YouTubeEntry.Location = new GeoRssWhere(37, -122);
            newVideo.YouTubeEntry.MediaSource = new MediaFileSource("c:\\file.mov", "video/quicktime");
            _request.Upload(newVideo);
        }
    }

}
