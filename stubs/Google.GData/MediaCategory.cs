// Stand-in for Google.GData.Extensions.MediaRss (GData .NET client): a media:category element, a
// value within a category scheme.
namespace Google.GData.Extensions.MediaRss
{
    public class MediaCategory
    {
        public MediaCategory(string value, string scheme)
        {
            Value = value;
            Scheme = scheme;
        }

        public string Value { get; }

        public string Scheme { get; }
    }
}
