// Stand-in for Firebase.Analytics.Dotnet.Sdk: the client options (event cache, credentials).
namespace Firebase.Analytics.Dotnet.Sdk.Models
{
    public class Options
    {
        public Options(string name) { }

        public CacheOptions Cache { get; } = new CacheOptions();
        public CredentialsOptions Credentials { get; set; }

        /// <summary>Where unsent events are queued, and how many.</summary>
        public class CacheOptions
        {
            public string Path { get; set; }
            public int MaxEntries { get; set; } = 1000;
        }

        public class CredentialsOptions
        {
            public CredentialsOptions(string appId, string apiSecret, string appInstanceId) { }
        }
    }
}
