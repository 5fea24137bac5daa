// Stand-in for Firebase.Analytics.Dotnet.Sdk: builds the analytics requests the program collects and sends nothing.
using System;
using System.Threading.Tasks;
using Firebase.Analytics.Dotnet.Sdk.Models;

namespace Firebase.Analytics.Dotnet.Sdk
{
    /// <summary>The analytics client: hands out a request builder per collect.</summary>
    public interface IFirebaseAnalytics
    {
        Builders.CollectRequestBuilder Get();
    }

    /// <summary>
    /// Analytics client. Unregistered it has no options; Register takes the cache and credentials. Nothing is ever sent.
    /// </summary>
    public class FirebaseAnalytics : IFirebaseAnalytics
    {
        public Options Options { get; private set; }

        public FirebaseAnalytics Register(Action<Options> configure)
        {
            var options = new Options("default");
            configure?.Invoke(options);
            Options = options;
            return this;
        }

        public Builders.CollectRequestBuilder Get() => new Builders.CollectRequestBuilder(Options);
    }
}
