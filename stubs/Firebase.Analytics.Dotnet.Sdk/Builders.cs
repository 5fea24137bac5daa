// Stand-in for Firebase.Analytics.Dotnet.Sdk: takes the analytics requests the program collects and sends nothing.
using System;
using System.Threading.Tasks;

namespace Firebase.Analytics.Dotnet.Sdk
{
    public static class Builders
    {
        /// <summary>One collect request: events with their parameters and user properties (kept nowhere).</summary>
        public class CollectRequestBuilder
        {
            public CollectRequestBuilder AddEvent(string name, Action<EventDetails> details)
            {
                details?.Invoke(new EventDetails());
                return this;
            }

            public CollectRequestBuilder AddUserProperties(string userId, Action<UserProperties> details)
            {
                details?.Invoke(new UserProperties());
                return this;
            }

            /// <summary>Completes the request; the stand-in sends nothing.</summary>
            public Task CollectAsync() => Task.CompletedTask;
        }

        public class EventDetails
        {
            public EventDetails WithParam(string name, object value) => this;
        }

        public class UserProperties
        {
            public UserProperties With(string name, string value) => this;
        }
    }
}
