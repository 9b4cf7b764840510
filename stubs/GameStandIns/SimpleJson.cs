// Stand-in for the SimpleJson helper bundled with the game: hands on to System.Text.Json. Text that is
// not JSON of the asked type gives null, which is what the mod checks for.
using System.Text.Json;

namespace SimpleJson
{
    public static class SimpleJson
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
        public static string SerializeObject(object json) => JsonSerializer.Serialize(json, json?.GetType() ?? typeof(object), Options);
        public static T DeserializeObject<T>(string json)
        {
            try { return JsonSerializer.Deserialize<T>(json ?? "", Options); }
            catch (JsonException) { return default; }
        }
    }
}
