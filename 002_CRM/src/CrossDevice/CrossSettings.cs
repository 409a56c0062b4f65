using System;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CRM.CrossDevice
{
    /// <summary>
    /// The app's settings: named values kept in a file in the app's data folder (one file per
    /// fileName, the default one when none is given), so they outlive the app.
    /// </summary>
    public sealed class CrossSettings
    {
        public static CrossSettings Current { get; } = new CrossSettings();

        /// <summary>
        /// One lock for every file. Each call reads the whole file and may write it back, and the
        /// lock keeps calls in this process from interleaving.
        /// </summary>
        readonly object gate = new object();

        /// <summary>
        /// A null fileName means Settings.json. Each name is a separate file in the Personal
        /// folder.
        /// </summary>
        static string FilePath(string fileName) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), (fileName ?? "Settings") + ".json");

        /// <summary>
        /// A missing file reads as empty. The file is reloaded on every call; nothing is cached.
        /// </summary>
        static Dictionary<string, JToken> Load(string fileName) =>
            File.Exists(FilePath(fileName)) ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath(fileName))) : new Dictionary<string, JToken>();

        static void Save(string fileName, Dictionary<string, JToken> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath(fileName)));
            File.WriteAllText(FilePath(fileName), JsonConvert.SerializeObject(values));
        }

        public T GetValueOrDefault<T>(string key, T defaultValue, string fileName = null)
        {
            // A missing key gives defaultValue. A stored value is converted to T on every read.
            lock (gate)
                return Load(fileName).TryGetValue(key, out var value) ? value.ToObject<T>() : defaultValue;
        }

        public bool AddOrUpdateValue<T>(string key, T value, string fileName = null)
        {
            lock (gate)
            {
                var values = Load(fileName);
                // Null is stored as a JSON null, so the key still exists afterwards.
                values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Save(fileName, values);
                // Always true; failures come out as exceptions.
                return true;
            }
        }

        public void Remove(string key, string fileName = null)
        {
            lock (gate)
            {
                var values = Load(fileName);
                // The file is rewritten only when the key was there.
                if (values.Remove(key)) Save(fileName, values);
            }
        }
    }
}
