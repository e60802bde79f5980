using System.IO;
using Newtonsoft.Json;

namespace ZenroTix.Helpers
{
    /// <summary>
    /// Reads the data the app ships with: the JSON files of src/Data, embedded by file name.
    /// </summary>
    public class JsonHelper
    {
        public static JsonHelper Instance { get; } = new JsonHelper();

        /// <summary>
        /// The file name.json as T, e.g. Populate&lt;List&lt;Category&gt;&gt;("categories").
        /// </summary>
        public T Populate<T>(string name)
        {
            using (var stream = typeof(JsonHelper).Assembly.GetManifestResourceStream(name + ".json"))
            using (var reader = new StreamReader(stream ?? throw new FileNotFoundException("No bundled data named " + name)))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }
    }
}
