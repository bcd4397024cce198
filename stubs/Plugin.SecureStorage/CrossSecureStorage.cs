// Stand-in for the Plugin.SecureStorage library (not served by NuGet here): a synchronous
// key/value store kept in $PHONE_DATA/securestorage.json (PHONE_DATA defaults to ./data). The
// file is re-read on each call, so values survive app restarts. Setting a null value removes the
// key.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.SecureStorage
{
    public interface ISecureStorage
    {
        string GetValue(string key, string defaultValue = null);

        bool SetValue(string key, string value);

        bool HasKey(string key);

        bool DeleteKey(string key);
    }

    public static class CrossSecureStorage
    {
        public static ISecureStorage Current { get; set; } = new FileSecureStorage();

        /// <summary>
        /// Unlike the library, which keeps values in the platform's keychain or keystore, this stub
        /// writes every value as readable JSON text in one file.
        /// </summary>
        class FileSecureStorage : ISecureStorage
        {
            static readonly object FileLock = new object();

            public string GetValue(string key, string defaultValue = null)
            {
                CheckKey(key);
                lock (FileLock)
                    return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }

            public bool SetValue(string key, string value)
            {
                CheckKey(key);
                if (value == null)
                {
                    DeleteKey(key);
                    return true;
                }
                lock (FileLock)
                {
                    var values = Load();
                    values[key] = value;
                    Save(values);
                }
                return true;
            }

            public bool HasKey(string key)
            {
                CheckKey(key);
                lock (FileLock)
                    return Load().ContainsKey(key);
            }

            public bool DeleteKey(string key)
            {
                CheckKey(key);
                lock (FileLock)
                {
                    var values = Load();
                    if (!values.Remove(key))
                        return false;
                    Save(values);
                    return true;
                }
            }

            static void CheckKey(string key)
            {
                if (string.IsNullOrWhiteSpace(key))
                    throw new ArgumentNullException(nameof(key));
            }

            static string FilePath()
            {
                var folder = Environment.GetEnvironmentVariable("PHONE_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Directory.GetCurrentDirectory(), "data");
                return Path.Combine(folder, "securestorage.json");
            }

            static Dictionary<string, string> Load()
            {
                var path = FilePath();
                if (!File.Exists(path))
                    return new Dictionary<string, string>();
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                    ?? new Dictionary<string, string>();
            }

            // Written to a temporary file first, so a crash never leaves a half-written store.
            static void Save(Dictionary<string, string> values)
            {
                var path = FilePath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var temp = path + ".tmp";
                File.WriteAllText(temp, JsonConvert.SerializeObject(values, Formatting.Indented));
                if (File.Exists(path))
                    File.Replace(temp, path, null);
                else
                    File.Move(temp, path);
            }
        }
    }
}
