// Stand-in for the GameSparks SDK core (GS, GSData, GSRequestData): data wrappers and the SDK's static state, answered by the in-process server in Server.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using GameSparks.Api.Messages;

namespace GameSparks.Core
{
    /// <summary>
    /// A JSON object. Values read from JSON are string, double, bool, null, GSData (objects) or
    /// List&lt;object&gt; (arrays).
    /// </summary>
    public class GSData
    {
        readonly IDictionary<string, object> _data;

        public GSData() : this(new Dictionary<string, object>()) { }

        public GSData(IDictionary<string, object> data)
        {
            _data = data ?? new Dictionary<string, object>();
        }

        public IDictionary<string, object> BaseData => _data;

        public string JSON => GSJson.ToNode(this).ToJsonString(GSJson.Options);

        public override string ToString() => JSON;

        public string GetString(string key) => _data.TryGetValue(key, out var v) ? v as string : null;

        public int? GetInt(string key)
        {
            var d = GetDouble(key);
            return d == null ? null : (int?)(int)d.Value;
        }

        internal double? GetDouble(string key) =>
            _data.TryGetValue(key, out var v) && v != null && !(v is string) && !(v is bool) && v is IConvertible c
                ? c.ToDouble(CultureInfo.InvariantCulture) : (double?)null;

        internal bool? GetBoolean(string key) => _data.TryGetValue(key, out var v) && v is bool b ? b : (bool?)null;

        internal GSData GetGSData(string key) => _data.TryGetValue(key, out var v) ? v as GSData : null;

        internal List<GSData> GetGSDataList(string key)
        {
            var list = new List<GSData>();
            if (_data.TryGetValue(key, out var v) && v is IEnumerable items)
                foreach (var item in items)
                    if (item is GSData d) list.Add(d);
            return list;
        }
    }

    /// <summary>Request data: a GSData built from a JSON object string, a GSData or a dictionary.</summary>
    public class GSRequestData : GSData
    {
        public GSRequestData() { }

        public GSRequestData(IDictionary<string, object> data) : base(data) { }

        public GSRequestData(GSData data) : base(data?.BaseData) { }

        public GSRequestData(string json) : base(ParseObject(json)) { }

        static IDictionary<string, object> ParseObject(string json)
        {
            if (GSJson.FromNode(JsonNode.Parse(json)) is GSData d)
                return d.BaseData;
            throw new ArgumentException("GSRequestData needs a JSON object: " + json);
        }
    }

    /// <summary>
    /// The SDK's static side. Nothing in the scripts starts it: the host calls GS.Initialise()
    /// once the scene's Start methods have run (NetworkManager and SyncManager subscribe there),
    /// which makes the service available and raises GameSparksAvailable(true).
    /// </summary>
    public static class GS
    {
        public static event Action<bool> GameSparksAvailable;

        public static bool Available => GSServer.Available;

        public static bool Authenticated => GSServer.UserId != null;

        public static string Version => typeof(GS).Assembly.GetName().Version.ToString();

        /// <summary>Starts the service: Available becomes true and GameSparksAvailable(true) is raised.</summary>
        public static void Initialise() => SetAvailable(true);

        /// <summary>Signs the player out, then drops and restores the connection.</summary>
        public static void Reset()
        {
            GSServer.SignOut();
            SetAvailable(false);
            SetAvailable(true);
        }

        public static void Disconnect() => SetAvailable(false);

        public static void Reconnect() => SetAvailable(true);

        public static void ShutDown() => SetAvailable(false);

        static void SetAvailable(bool available)
        {
            GSServer.Available = available;
            GameSparksAvailable?.Invoke(available);
        }

        internal static void ClearListeners() => GameSparksAvailable = null;
    }

    /// <summary>Moves values between the scripts' objects and JSON nodes.</summary>
    internal static class GSJson
    {
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        internal static JsonNode ToNode(object value)
        {
            switch (value)
            {
                case null: return null;
                case JsonNode node: return node.DeepClone();
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case GSData d: return ToNode(d.BaseData);
                case Enum e: return JsonValue.Create(Convert.ToDouble(e, CultureInfo.InvariantCulture));
                case IDictionary<string, object> dict:
                    var obj = new JsonObject();
                    foreach (var pair in dict) obj[pair.Key] = ToNode(pair.Value);
                    return obj;
                case IEnumerable items:
                    var arr = new JsonArray();
                    foreach (var item in items) arr.Add(ToNode(item));
                    return arr;
                case IConvertible c: return JsonValue.Create(c.ToDouble(CultureInfo.InvariantCulture));
                default: return JsonValue.Create(value.ToString());
            }
        }

        /// <summary>Objects become GSData, arrays List&lt;object&gt;, numbers double.</summary>
        internal static object FromNode(JsonNode node)
        {
            switch (node)
            {
                case null: return null;
                case JsonObject obj:
                    var dict = new Dictionary<string, object>();
                    foreach (var pair in obj) dict[pair.Key] = FromNode(pair.Value);
                    return new GSData(dict);
                case JsonArray arr:
                    var list = new List<object>();
                    foreach (var item in arr) list.Add(FromNode(item));
                    return list;
            }
            switch (node.GetValueKind())
            {
                case JsonValueKind.String: return node.GetValue<string>();
                case JsonValueKind.Number: return double.Parse(node.ToJsonString(), CultureInfo.InvariantCulture);
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
