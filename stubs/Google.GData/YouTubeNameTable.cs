// Stand-in for Google.GData.YouTube (GData .NET client): the category schemes of YouTube entries.
namespace Google.YouTube
{
    public static class YouTubeNameTable
    {
        public const string CategorySchema = "http://gdata.youtube.com/schemas/2007/categories.cat";
        public const string DeveloperTagSchema = "http://gdata.youtube.com/schemas/2007/developertags.cat";
    }
}
