// Stand-in for the maker's commons library (AbCommons): JSON files and strings over System.Text.Json.
using System.IO;
using System.Text.Json;

namespace AbCommons.Helper
{
    public static class SerializationHelper
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true };

        public static T JsonDeserializeFromFile<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return JsonSerializer.Deserialize<T>(stream, Options);
            }
        }

        public static void JsonSerializeToFile<T>(T obj, string path)
        {
            using (var stream = File.Create(path))
            {
                JsonSerializer.Serialize(stream, obj, Options);
            }
        }

        public static T JsonDeserializeFromString<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, Options);
        }
    }
}
