/*
 * Adapts Json.NET to RestSharp's serializer interface: request bodies are written by JsonConvert
 * with its default settings, and the constructor labels the output as application/json content.
 */
using Newtonsoft.Json;
using RestSharp.Serializers;

namespace MelraLin.ObvaNex.Client.NetFx
{
    internal sealed class NewtonsoftJsonSerializer : ISerializer
    {
        public NewtonsoftJsonSerializer() =>
            ContentType = "application/json";

        public string Serialize(object obj) =>
            JsonConvert.SerializeObject(obj);

        public string DateFormat { get; set; }
        public string RootElement { get; set; }
        public string Namespace { get; set; }
        public string ContentType { get; set; }
    }
}
