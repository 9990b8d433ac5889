// Part of the Xamarin.Essentials stand-in: a string map kept in a JSON file under FileSystem.AppDataDirectory
// (backs Preferences and SecureStorage).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    internal class KeyValueFile
    {
        private readonly string _name;
        private readonly object _lock = new object();

        public KeyValueFile(string name)
        {
            _name = name;
        }

        private string FilePath => Path.Combine(FileSystem.AppDataDirectory, _name);

        private Dictionary<string, string> Read()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        public string Get(string key)
        {
            lock (_lock)
                return Read().TryGetValue(key, out var value) ? value : null;
        }

        public void Set(string key, string value)
        {
            lock (_lock)
            {
                var map = Read();
                if (value == null)
                    map.Remove(key);
                else
                    map[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(map));
            }
        }

        public bool Remove(string key)
        {
            lock (_lock)
            {
                var map = Read();
                var removed = map.Remove(key);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(map));
                return removed;
            }
        }

        public void Clear()
        {
            lock (_lock)
                File.Delete(FilePath);
        }
    }
}
