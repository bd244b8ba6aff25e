// Stand-in for the engine's JsonUtility: the engine's field rules for JSON, over System.Text.Json.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    // What is written and read:
    // - instance fields that are public or marked [SerializeField], base class fields first; not
    //   [NonSerialized], readonly or static fields, and never properties;
    // - of these types: bool, the integer types, float, double, string, enums (as numbers), the
    //   project's own [Serializable] classes and structs (the engine's value types among them), and
    //   List<T> or T[] of any of those. Fields of other types (UnityEngine.Object references,
    //   dictionaries, interfaces, object, .NET types such as DateTime) are left out.
    // After reading, no such field is null: strings become "", lists and arrays empty, nested
    // objects fresh instances. Writing does the same for nulls. Nesting stops at depth 10.
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        static readonly ConcurrentDictionary<Type, Dictionary<string, FieldInfo>> s_FieldsByName = new ConcurrentDictionary<Type, Dictionary<string, FieldInfo>>();
        static readonly ConcurrentDictionary<Type, bool> s_Serializable = new ConcurrentDictionary<Type, bool>();

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type type = obj.GetType();
            if (!IsObjectType(type)) return "{}";

            var options = new JsonWriterOptions
            {
                Indented = prettyPrint,
                IndentSize = 4,
                NewLine = "\n",
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            };
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, options))
                {
                    WriteObject(writer, obj, type, 0);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            object obj = FromJson(json, typeof(T));
            return obj == null ? default(T) : (T)obj;
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException("type");
            if (!IsObjectType(type) || type.IsAbstract || IsEngineObject(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");

            using (JsonDocument doc = ParseObject(json))
            {
                object obj = CreateInstance(type);
                Populate(doc.RootElement, obj, type, 0);
                FillNulls(obj, type, 0);
                return obj;
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException("objectToOverwrite");
            if (string.IsNullOrEmpty(json)) return;
            // Unity throws an ArgumentException here for engine objects other than MonoBehaviour
            // and ScriptableObject; this stub has no such check and fills the fields of any
            // object.
            Type type = objectToOverwrite.GetType();

            using (JsonDocument doc = ParseObject(json))
            {
                Populate(doc.RootElement, objectToOverwrite, type, 0);
                FillNulls(objectToOverwrite, type, 0);
            }
        }

        // ---- the field rules

        static bool IsObjectType(Type type)
        {
            return !type.IsPrimitive && !type.IsEnum && !type.IsArray && !type.IsInterface && !type.IsPointer
                && type != typeof(string) && type != typeof(object) && type != typeof(decimal)
                && !typeof(IEnumerable).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type);
        }

        static bool IsEngineObject(Type type)
        {
            return typeof(UnityEngine.Object).IsAssignableFrom(type);
        }

        static bool IsSystemType(Type type)
        {
            if (type.Assembly == typeof(object).Assembly) return true;
            string ns = type.Namespace ?? "";
            return ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal)
                || ns == "Microsoft" || ns.StartsWith("Microsoft.", StringComparison.Ordinal);
        }

        static bool IsSimple(Type type)
        {
            return type == typeof(string) || type.IsEnum || (type.IsPrimitive && type != typeof(IntPtr) && type != typeof(UIntPtr));
        }

        // A class or struct of the project (or the engine's value types) marked [Serializable].
        static bool IsCustom(Type type)
        {
            return type.IsDefined(typeof(SerializableAttribute), false)
                && (type.IsClass || (type.IsValueType && !type.IsPrimitive && !type.IsEnum))
                && !type.IsAbstract && !type.IsInterface && !type.IsArray && !type.ContainsGenericParameters
                && !typeof(Delegate).IsAssignableFrom(type) && !IsEngineObject(type) && !IsSystemType(type);
        }

        // List<T> or a one-dimensional T[] whose T is simple or custom (no lists of lists).
        static bool IsSequence(Type type, out Type element)
        {
            element = null;
            if (type.IsArray && type.IsSZArray) element = type.GetElementType();
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) element = type.GetGenericArguments()[0];
            return element != null && (IsSimple(element) || IsCustom(element));
        }

        static bool IsSerializable(Type type)
        {
            return s_Serializable.GetOrAdd(type, t =>
            {
                Type element;
                return IsSimple(t) || IsCustom(t) || IsSequence(t, out element);
            });
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            return s_Fields.GetOrAdd(type, t =>
            {
                var chain = new List<Type>();
                for (Type level = t; level != null && level != typeof(object) && level != typeof(ValueType); level = level.BaseType)
                {
                    // The engine's own component classes hold nothing that is serialised.
                    if (IsEngineObject(level) && level.Assembly == typeof(JsonUtility).Assembly) break;
                    chain.Add(level);
                }
                chain.Reverse();

                var result = new List<FieldInfo>();
                foreach (Type level in chain)
                {
                    foreach (FieldInfo f in level.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                        if (!IsSerializable(f.FieldType)) continue;
                        result.Add(f);
                    }
                }
                return result.ToArray();
            });
        }

        static Dictionary<string, FieldInfo> FieldsByName(Type type)
        {
            return s_FieldsByName.GetOrAdd(type, t =>
            {
                var map = new Dictionary<string, FieldInfo>(StringComparer.Ordinal);
                foreach (FieldInfo f in SerializedFields(t)) map[f.Name] = f;
                return map;
            });
        }

        // With the parameterless constructor where there is one (public or not), otherwise without a constructor.
        static object CreateInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null) return RuntimeHelpers.GetUninitializedObject(type);
            try
            {
                return ctor.Invoke(null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                throw;
            }
        }

        static IList CreateSequence(Type type, Type element, int count)
        {
            if (type.IsArray) return Array.CreateInstance(element, count);
            return (IList)Activator.CreateInstance(type);
        }

        // ---- writing

        static void WriteObject(Utf8JsonWriter writer, object obj, Type type, int depth)
        {
            writer.WriteStartObject();
            if (depth <= MaxDepth)
            {
                foreach (FieldInfo f in SerializedFields(type))
                {
                    writer.WritePropertyName(f.Name);
                    WriteValue(writer, f.GetValue(obj), f.FieldType, depth);
                }
            }
            writer.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            Type element;
            if (type == typeof(string)) writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) writer.WriteBooleanValue((bool)value);
            else if (type.IsEnum) WriteInteger(writer, value);
            else if (type == typeof(float)) WriteFloat(writer, (float)value);
            else if (type == typeof(double)) WriteDouble(writer, (double)value);
            else if (type == typeof(char)) writer.WriteNumberValue((int)(char)value);
            else if (type.IsPrimitive) WriteInteger(writer, value);
            else if (IsSequence(type, out element))
            {
                writer.WriteStartArray();
                if (value != null)
                {
                    foreach (object item in (IList)value) WriteValue(writer, item, element, depth);
                }
                writer.WriteEndArray();
            }
            else
            {
                if (value == null) value = CreateInstance(type);
                WriteObject(writer, value, type, depth + 1);
            }
        }

        static void WriteInteger(Utf8JsonWriter writer, object value)
        {
            TypeCode code = Convert.GetTypeCode(value);
            if (code == TypeCode.UInt64) writer.WriteNumberValue(Convert.ToUInt64(value));
            else writer.WriteNumberValue(Convert.ToInt64(value));
        }

        // NaN and the infinities have no JSON number form; they are written as strings and read back.
        static void WriteFloat(Utf8JsonWriter writer, float f)
        {
            if (float.IsFinite(f)) writer.WriteNumberValue(f);
            else writer.WriteStringValue(f.ToString(CultureInfo.InvariantCulture));
        }

        static void WriteDouble(Utf8JsonWriter writer, double d)
        {
            if (double.IsFinite(d)) writer.WriteNumberValue(d);
            else writer.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
        }

        // ---- reading

        static JsonDocument ParseObject(string json)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions
                {
                    AllowTrailingCommas = true,
                    CommentHandling = JsonCommentHandling.Skip,
                });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
            {
                doc.Dispose();
                throw new ArgumentException("JSON must represent an object type.");
            }
            return doc;
        }

        // Sets the fields named in the JSON object; unknown keys and values of the wrong kind are skipped.
        static void Populate(JsonElement json, object target, Type type, int depth)
        {
            Dictionary<string, FieldInfo> fields = FieldsByName(type);
            foreach (JsonProperty property in json.EnumerateObject())
            {
                FieldInfo field;
                if (!fields.TryGetValue(property.Name, out field)) continue;
                object value;
                if (TryRead(property.Value, field.FieldType, field.GetValue(target), depth, out value))
                    field.SetValue(target, value);
            }
        }

        static bool TryRead(JsonElement json, Type type, object current, int depth, out object result)
        {
            result = null;
            JsonValueKind kind = json.ValueKind;
            Type element;

            if (type == typeof(string))
            {
                if (kind == JsonValueKind.String) result = json.GetString();
                else if (kind == JsonValueKind.Null) result = "";
                else if (kind == JsonValueKind.Number || kind == JsonValueKind.True || kind == JsonValueKind.False) result = json.GetRawText();
                else return false;
                return true;
            }
            if (type == typeof(bool))
            {
                if (kind == JsonValueKind.True || kind == JsonValueKind.False) result = kind == JsonValueKind.True;
                else if (kind == JsonValueKind.Number) result = json.GetDouble() != 0.0;
                else
                {
                    bool b;
                    if (kind != JsonValueKind.String || !bool.TryParse(json.GetString(), out b)) return false;
                    result = b;
                }
                return true;
            }
            if (type == typeof(float) || type == typeof(double))
            {
                double d;
                if (kind == JsonValueKind.Number) d = json.GetDouble();
                else if (kind != JsonValueKind.String || !double.TryParse(json.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return false;
                result = type == typeof(float) ? (object)(float)d : d;
                return true;
            }
            if (type.IsEnum || type.IsPrimitive)
            {
                Type underlying = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
                object number;
                if (!TryReadInteger(json, underlying, out number)) return false;
                result = type.IsEnum ? Enum.ToObject(type, number) : number;
                return true;
            }
            if (IsSequence(type, out element))
            {
                if (kind == JsonValueKind.Null)
                {
                    result = CreateSequence(type, element, 0);
                    return true;
                }
                if (kind != JsonValueKind.Array) return false;
                var items = new List<object>();
                foreach (JsonElement item in json.EnumerateArray())
                {
                    object value;
                    if (!TryRead(item, element, null, depth, out value)) value = BlankValue(element);
                    items.Add(value);
                }
                IList list = CreateSequence(type, element, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    if (type.IsArray) list[i] = items[i];
                    else list.Add(items[i]);
                }
                result = list;
                return true;
            }

            // A nested object: filled in place when there is one already (a struct is filled in its box).
            if (kind == JsonValueKind.Null)
            {
                result = CreateInstance(type);
                return true;
            }
            if (kind != JsonValueKind.Object || depth >= MaxDepth) return false;
            object target = current ?? CreateInstance(type);
            Populate(json, target, type, depth + 1);
            result = target;
            return true;
        }

        static bool TryReadInteger(JsonElement json, Type type, out object result)
        {
            result = null;
            long l;
            ulong ul = 0;
            bool isUnsignedBig = false;

            if (json.ValueKind == JsonValueKind.Number)
            {
                if (json.TryGetInt64(out l)) { }
                else if (json.TryGetUInt64(out ul)) { l = unchecked((long)ul); isUnsignedBig = true; }
                else
                {
                    double d = json.GetDouble();
                    l = double.IsNaN(d) ? 0 : (long)Math.Truncate(Math.Max(long.MinValue, Math.Min(long.MaxValue, d)));
                }
            }
            else if (json.ValueKind == JsonValueKind.String)
            {
                if (!long.TryParse(json.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return false;
            }
            else if (json.ValueKind == JsonValueKind.True || json.ValueKind == JsonValueKind.False)
            {
                l = json.ValueKind == JsonValueKind.True ? 1 : 0;
            }
            else return false;

            unchecked
            {
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.SByte: result = (sbyte)l; break;
                    case TypeCode.Byte: result = (byte)l; break;
                    case TypeCode.Int16: result = (short)l; break;
                    case TypeCode.UInt16: result = (ushort)l; break;
                    case TypeCode.Char: result = (char)l; break;
                    case TypeCode.Int32: result = (int)l; break;
                    case TypeCode.UInt32: result = (uint)l; break;
                    case TypeCode.Int64: result = l; break;
                    case TypeCode.UInt64: result = isUnsignedBig ? ul : (ulong)l; break;
                    default: return false;
                }
            }
            return true;
        }

        static object BlankValue(Type type)
        {
            if (type == typeof(string)) return "";
            if (type.IsValueType) return Activator.CreateInstance(type);
            object obj = CreateInstance(type);
            FillNulls(obj, type, 1);
            return obj;
        }

        // No serialised field stays null: strings become "", lists and arrays empty, objects fresh instances.
        static void FillNulls(object target, Type type, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (FieldInfo field in SerializedFields(type))
            {
                Type fieldType = field.FieldType;
                if (fieldType.IsPrimitive || fieldType.IsEnum) continue;
                object value = field.GetValue(target);
                object filled = FillValue(value, fieldType, depth);
                if (!ReferenceEquals(filled, value) || fieldType.IsValueType) field.SetValue(target, filled);
            }
        }

        static object FillValue(object value, Type type, int depth)
        {
            Type element;
            if (type == typeof(string)) return value ?? "";
            if (IsSequence(type, out element))
            {
                if (value == null) return CreateSequence(type, element, 0);
                if (element == typeof(string) || IsCustom(element))
                {
                    IList list = (IList)value;
                    for (int i = 0; i < list.Count; i++)
                    {
                        object item = list[i];
                        object filled = FillValue(item, element, depth + 1);
                        if (!ReferenceEquals(filled, item) || element.IsValueType) list[i] = filled;
                    }
                }
                return value;
            }
            if (depth >= MaxDepth) return value;
            if (value == null) value = CreateInstance(type);
            FillNulls(value, type, depth + 1);
            return value;
        }
    }
}
