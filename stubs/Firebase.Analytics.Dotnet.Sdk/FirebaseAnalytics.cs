// Stand-in for Firebase.Analytics.Dotnet.Sdk: takes the analytics requests the program collects, keeps nothing and sends nothing.
using System;
using Firebase.Analytics.Dotnet.Sdk.Models;

namespace Firebase.Analytics.Dotnet.Sdk
{
    /// <summary>The analytics client: hands out a request builder per collect.</summary>
    public interface IFirebaseAnalytics
    {
        Builders.CollectRequestBuilder Get();
    }

    /// <summary>
    /// Analytics client. Register takes the cache and credentials. Nothing is ever sent.
    /// </summary>
    public class FirebaseAnalytics : IFirebaseAnalytics
    {
        public FirebaseAnalytics Register(Action<Options> configure)
        {
            configure?.Invoke(new Options("default"));
            return this;
        }

        public Builders.CollectRequestBuilder Get() => new Builders.CollectRequestBuilder();
    }
}
