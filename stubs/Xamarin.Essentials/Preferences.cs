// Stands in for Xamarin.Essentials Preferences: values kept in one JSON file per shared name in the data folder.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Reads only the default file; the public class also offers ContainsKey(key, sharedName),
        /// which this stub lacks.
        /// </summary>
        public static bool ContainsKey(string key)
        {
            lock (_lock)
            {
                return Load(null).ContainsKey(key);
            }
        }

        /// <summary>
        /// Only string and bool values can be got and set here, while the public class also handles
        /// int, long, float, double and DateTime.
        /// </summary>
        public static string Get(string key, string defaultValue) => Fetch(key, defaultValue, null);

        public static string Get(string key, string defaultValue, string sharedName) => Fetch(key, defaultValue, sharedName);

        public static bool Get(string key, bool defaultValue) => Fetch(key, defaultValue, null);

        public static void Set(string key, string value) => Store(key, value, null);

        public static void Set(string key, string value, string sharedName) => Store(key, value, sharedName);

        public static void Set(string key, bool value) => Store(key, value, null);

        private static T Fetch<T>(string key, T defaultValue, string sharedName)
        {
            lock (_lock)
            {
                var token = Load(sharedName)[key];
                return token == null || token.Type == JTokenType.Null ? defaultValue : token.ToObject<T>();
            }
        }

        // A null value removes the key, as on the phone.
        private static void Store(string key, object value, string sharedName)
        {
            lock (_lock)
            {
                var values = Load(sharedName);
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = JToken.FromObject(value);
                }
                File.WriteAllText(PathOf(sharedName), values.ToString(Formatting.Indented));
            }
        }

        private static JObject Load(string sharedName)
        {
            var path = PathOf(sharedName);
            if (!File.Exists(path))
            {
                return new JObject();
            }
            using (var reader = new JsonTextReader(File.OpenText(path)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        private static string PathOf(string sharedName) => Path.Combine(FileSystem.DataFolder, (sharedName ?? "preferences") + ".json");
    }
}
