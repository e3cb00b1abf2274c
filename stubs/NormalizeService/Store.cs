// Stand-in for the Normalize service's storage: each kind of data the service keeps is one JSON file
// in the data folder, read and written whole.
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace NormalizeService
{
    public class Store
    {
        /// <summary>The store the running program uses (set at start).</summary>
        public static Store Data;

        private readonly object _lock = new object();
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            DateParseHandling = DateParseHandling.None
        };

        public string Dir { get; private set; }

        public Store(string dir)
        {
            Dir = dir;
            Directory.CreateDirectory(dir);
        }

        /// <summary>The full path of a file in the data folder.</summary>
        public string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        public bool Exists(string name)
        {
            return File.Exists(PathOf(name));
        }

        /// <summary>The stored object, or a new T when nothing is stored.</summary>
        public T Load<T>(string name) where T : new()
        {
            lock (_lock)
            {
                string path = PathOf(name);
                if (!File.Exists(path)) return new T();
                string json = File.ReadAllText(path, Encoding.UTF8);
                if (string.IsNullOrWhiteSpace(json)) return new T();
                T value = JsonConvert.DeserializeObject<T>(json, Settings);
                return value == null ? new T() : value;
            }
        }

        /// <summary>Replaces the stored object (written to a temp file, then moved in place).</summary>
        public void Save(string name, object obj)
        {
            lock (_lock)
            {
                string path = PathOf(name);
                string tmp = path + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(obj, Settings), new UTF8Encoding(false));
                if (File.Exists(path)) File.Delete(path);
                File.Move(tmp, path);
            }
        }

        /// <summary>Runs a read-modify-write on one stored object under the store's lock.</summary>
        public T Update<T>(string name, System.Func<T, T> change) where T : new()
        {
            lock (_lock)
            {
                T value = change(Load<T>(name));
                Save(name, value);
                return value;
            }
        }
    }
}
