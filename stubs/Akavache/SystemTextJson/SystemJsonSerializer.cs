// Stand-in for Akavache.SystemTextJson: cached objects as UTF-8 JSON (System.Text.Json).
using System.Text.Json;

namespace Akavache.SystemTextJson
{
    public class SystemJsonSerializer : ISerializer
    {
        public JsonSerializerOptions Options { get; set; } = new JsonSerializerOptions();

        public byte[] Serialize<T>(T item) => JsonSerializer.SerializeToUtf8Bytes(item, Options);

        public T Deserialize<T>(byte[] bytes) => JsonSerializer.Deserialize<T>(bytes, Options);
    }
}
