// Stand-in for Google.YouTube (GData .NET client): a video and the YouTube entry that carries it.
using System.Collections.Generic;
using Google.GData.Client;
using Google.GData.Extensions.Location;
using Google.GData.Extensions.MediaRss;

namespace Google.YouTube
{
    public class Video
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public string Keywords { get; set; }

        public IList<MediaCategory> Tags { get; } = new List<MediaCategory>();

        public YouTubeEntry YouTubeEntry { get; } = new YouTubeEntry();
    }

    public class YouTubeEntry
    {
        public bool Private { get; set; }

        public GeoRssWhere Location { get; set; }

        public MediaSource MediaSource { get; set; }
    }
}
