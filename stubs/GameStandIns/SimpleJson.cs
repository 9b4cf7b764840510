// Stand-in for the SimpleJson helper bundled with the game: hands on to System.Text.Json.
using System.Text.Json;

namespace SimpleJson
{
    public static class SimpleJson
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
        public static string SerializeObject(object json) => JsonSerializer.Serialize(json, json?.GetType() ?? typeof(object), Options);
        public static T DeserializeObject<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }
}
