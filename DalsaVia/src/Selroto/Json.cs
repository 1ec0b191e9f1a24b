/*
 * Reads a whole file into an object, and writes an object as indented JSON, replacing the file's
 * contents.
 */
using System.IO;
using Newtonsoft.Json;

namespace Selroto {
    public class Json {
        public static T DeserializeFromFile<T>(string path) {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        public static void SerializeToFile(string path, object value) {
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
