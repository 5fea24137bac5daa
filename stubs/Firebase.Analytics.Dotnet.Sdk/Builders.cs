// Stand-in for Firebase.Analytics.Dotnet.Sdk: builds the analytics requests the program collects and sends nothing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Analytics.Dotnet.Sdk.Models;

namespace Firebase.Analytics.Dotnet.Sdk
{
    public static class Builders
    {
        /// <summary>One collect request: events with their parameters and user properties.</summary>
        public class CollectRequestBuilder
        {
            public CollectRequestBuilder(Options options) { Options = options; }

            public Options Options { get; }
            public string UserId { get; private set; }
            public List<EventDetails> Events { get; } = new List<EventDetails>();
            public UserProperties Properties { get; } = new UserProperties();

            public CollectRequestBuilder AddEvent(string name, Action<EventDetails> details)
            {
                var e = new EventDetails(name);
                details?.Invoke(e);
                Events.Add(e);
                return this;
            }

            public CollectRequestBuilder AddUserProperties(string userId, Action<UserProperties> details)
            {
                UserId = userId;
                details?.Invoke(Properties);
                return this;
            }

            /// <summary>Completes the request; the stand-in sends nothing.</summary>
            public Task CollectAsync() => Task.CompletedTask;
        }

        public class EventDetails
        {
            public EventDetails(string name) { Name = name; }
            public string Name { get; }
            public Dictionary<string, object> Params { get; } = new Dictionary<string, object>();

            public EventDetails WithParam(string name, object value)
            {
                Params[name] = value;
                return this;
            }
        }

        public class UserProperties
        {
            public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

            public UserProperties With(string name, string value)
            {
                Values[name] = value;
                return this;
            }
        }
    }
}
