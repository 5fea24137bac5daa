// Stand-in for Google.Apis.Gmail.v1: the Gmail API client service, with the send scope and the
// users.messages.send media upload that the callers use.
using System.IO;
using Google.Apis.Services;
using Google.Apis.Upload;

namespace Google.Apis.Gmail.v1
{
    public class GmailService : BaseClientService
    {
        public static class Scope
        {
            /// <summary>Send e-mail on the user's behalf.</summary>
            public const string GmailSend = "https://www.googleapis.com/auth/gmail.send";
        }

        public GmailService(Initializer initializer) : base(initializer)
        {
        }

        public override string Name => "gmail";
        public override string BaseUri => "https://gmail.googleapis.com/";
        public override string BasePath => "";
        public override System.Collections.Generic.IList<string> Features => new string[0];
    }

    public class UsersResource
    {
        public class MessagesResource
        {
            /// <summary>
            /// Sends the raw RFC 822 message in the stream as the user's mail
            /// (users.messages.send with media upload).
            /// </summary>
            public class SendMediaUpload : ResumableUpload<Data.Message, Data.Message>
            {
                public SendMediaUpload(Google.Apis.Services.IClientService service, Data.Message body, string userId,
                    Stream stream, string contentType)
                    : base(service, "/upload/gmail/v1/users/{userId}/messages/send", "POST", stream, contentType)
                {
                    UserId = userId;
                    Body = body;
                }

                [Google.Apis.Util.RequestParameter("userId", Google.Apis.Util.RequestParameterType.Path)]
                public string UserId { get; }
            }
        }
    }
}

namespace Google.Apis.Gmail.v1.Data
{
    /// <summary>A Gmail message resource; empty when the content goes as the media body.</summary>
    public class Message : Google.Apis.Requests.IDirectResponseSchema
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public virtual string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("threadId")]
        public virtual string ThreadId { get; set; }

        [Newtonsoft.Json.JsonProperty("raw")]
        public virtual string Raw { get; set; }

        public virtual string ETag { get; set; }
    }
}
