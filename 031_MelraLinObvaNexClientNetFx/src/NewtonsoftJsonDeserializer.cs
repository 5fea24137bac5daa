/*
 * Adapts Json.NET to RestSharp's deserializer interface, so the raw content string of a response
 * is parsed into the requested type by JsonConvert with its default settings.
 */
using Newtonsoft.Json;
using RestSharp.Deserializers;

namespace MelraLin.ObvaNex.Client.NetFx
{
    internal sealed class NewtonsoftJsonDeserializer : IDeserializer
    {
        public T Deserialize<T>(RestSharp.IRestResponse response) =>
            JsonConvert.DeserializeObject<T>(response.Content);

        public string RootElement { get; set; }
        public string Namespace { get; set; }
        public string DateFormat { get; set; }
    }
}
