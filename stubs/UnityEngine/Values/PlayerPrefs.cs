// Stand-in for the engine's PlayerPrefs: int and string values by key, kept in PlayerPrefs.json in the persistent data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    // The file is one JSON object: a number value is an int, a string value a string. It is read on first
    // use and written again after every change, so nothing is lost when the program stops. The folder
    // is the one Application.persistentDataPath names: $UNITY_PERSISTENT_DATA_PATH, or ./persistent.
    public static class PlayerPrefs
    {
        const string FolderVariable = "UNITY_PERSISTENT_DATA_PATH";
        const string DefaultFolder = "./persistent";
        const string FileName = "PlayerPrefs.json";

        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values;
        static string s_Path;

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock)
            {
                object value;
                return Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
            }
        }

        public static void SetInt(string key, int value) { Set(key, value); }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock)
            {
                object value;
                return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
            }
        }

        // A null value is kept as "".
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static bool HasKey(string key)
        {
            lock (s_Lock) return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                if (Values.Remove(key)) Write();
            }
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                Values.Clear();
                Write();
            }
        }

        public static void Save()
        {
            lock (s_Lock) Write();
        }

        // Forgets what was read, so the next call reads the file again (from the folder the variable names then).
        internal static void Reload()
        {
            lock (s_Lock)
            {
                s_Values = null;
                s_Path = null;
            }
        }

        static void Set(string key, object value)
        {
            if (key == null) throw new ArgumentNullException("key");
            lock (s_Lock)
            {
                Values[key] = value;
                Write();
            }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null) Load();
                return s_Values;
            }
        }

        static void Load()
        {
            string folder = Environment.GetEnvironmentVariable(FolderVariable);
            if (string.IsNullOrEmpty(folder)) folder = DefaultFolder;
            s_Path = Path.GetFullPath(Path.Combine(folder, FileName));
            var values = new Dictionary<string, object>(StringComparer.Ordinal);

            if (File.Exists(s_Path))
            {
                try
                {
                    using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(s_Path)))
                    {
                        if (doc.RootElement.ValueKind == JsonValueKind.Object)
                        {
                            foreach (JsonProperty property in doc.RootElement.EnumerateObject())
                            {
                                int i;
                                if (property.Value.ValueKind == JsonValueKind.String) values[property.Name] = property.Value.GetString();
                                else if (property.Value.ValueKind == JsonValueKind.Number && property.Value.TryGetInt32(out i)) values[property.Name] = i;
                            }
                        }
                    }
                }
                catch (JsonException e)
                {
                    Debug.LogWarning("PlayerPrefs: " + s_Path + " is not valid JSON, starting empty: " + e.Message);
                }
            }
            s_Values = values;
        }

        // Written to a side file first and then moved over, so a stop half way leaves the old file whole.
        static void Write()
        {
            Dictionary<string, object> values = Values;
            Directory.CreateDirectory(Path.GetDirectoryName(s_Path));
            string temp = s_Path + ".tmp";
            using (var stream = new FileStream(temp, FileMode.Create, FileAccess.Write))
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions
            {
                Indented = true,
                NewLine = "\n",
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            }))
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, object> pair in values)
                {
                    if (pair.Value is int) writer.WriteNumber(pair.Key, (int)pair.Value);
                    else writer.WriteString(pair.Key, (string)pair.Value);
                }
                writer.WriteEndObject();
            }
            File.Move(temp, s_Path, true);
        }
    }
}
