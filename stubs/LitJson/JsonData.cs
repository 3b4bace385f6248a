// Stand-in for LitJson's JsonData (LitJson is not served here); parsing and writing hand on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace LitJson
{
    public enum JsonType
    {
        None,
        Object,
        Array,
        String,
        Int,
        Long,
        Double,
        Boolean
    }

    // A JSON value; a JSON null inside an object or array is held as a null JsonData, as in LitJson.
    public class JsonData
    {
        private JsonType m_type;
        private object m_value;
        private Dictionary<string, JsonData> m_object;
        private List<JsonData> m_array;

        public JsonData()
        {
        }

        public JsonData(bool value) { m_type = JsonType.Boolean; m_value = value; }
        public JsonData(int value) { m_type = JsonType.Int; m_value = value; }
        public JsonData(long value) { m_type = JsonType.Long; m_value = value; }
        public JsonData(double value) { m_type = JsonType.Double; m_value = value; }
        public JsonData(string value) { m_type = JsonType.String; m_value = value; }

        public static implicit operator JsonData(bool value) { return new JsonData(value); }
        public static implicit operator JsonData(int value) { return new JsonData(value); }
        /// <summary>
        /// A long given where a JsonData is wanted converts through this double operator and
        /// becomes a Double, whereas LitJson's own long operator keeps it a Long.
        /// </summary>
        public static implicit operator JsonData(double value) { return new JsonData(value); }
        public static implicit operator JsonData(string value) { return new JsonData(value); }

        public static explicit operator bool(JsonData data) { return (bool)data.Get(JsonType.Boolean); }
        public static explicit operator int(JsonData data) { return (int)data.Get(JsonType.Int); }
        public static explicit operator double(JsonData data) { return (double)data.Get(JsonType.Double); }
        public static explicit operator string(JsonData data) { return (string)data.Get(JsonType.String); }

        private object Get(JsonType type)
        {
            if (m_type != type)
            {
                throw new InvalidCastException("Instance of JsonData doesn't hold a " + type.ToString().ToLowerInvariant());
            }
            return m_value;
        }

        public bool IsString { get { return m_type == JsonType.String; } }
        public bool IsInt { get { return m_type == JsonType.Int; } }
        public bool IsDouble { get { return m_type == JsonType.Double; } }
        public bool IsBoolean { get { return m_type == JsonType.Boolean; } }

        private Dictionary<string, JsonData> EnsureObject()
        {
            if (m_type == JsonType.None)
            {
                m_type = JsonType.Object;
                m_object = new Dictionary<string, JsonData>();
            }
            if (m_type != JsonType.Object)
            {
                throw new InvalidOperationException("Instance of JsonData is not a dictionary");
            }
            return m_object;
        }

        private List<JsonData> EnsureArray()
        {
            if (m_type == JsonType.None)
            {
                m_type = JsonType.Array;
                m_array = new List<JsonData>();
            }
            if (m_type != JsonType.Array)
            {
                throw new InvalidOperationException("Instance of JsonData is not a list");
            }
            return m_array;
        }

        public ICollection<string> Keys { get { return EnsureObject().Keys; } }

        public JsonData this[string name]
        {
            get { return EnsureObject()[name]; }
            set { EnsureObject()[name] = value; }
        }

        public string ToJson()
        {
            StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
            using (JsonTextWriter writer = new JsonTextWriter(sw))
            {
                Write(this, writer);
            }
            return sw.ToString();
        }

        // As LitJson: a scalar shows its value; containers show their kind.
        public override string ToString()
        {
            switch (m_type)
            {
                case JsonType.Object: return "JsonData object";
                case JsonType.Array: return "JsonData array";
                case JsonType.None: return "Uninitialized JsonData";
                case JsonType.Double: return ((double)m_value).ToString(CultureInfo.InvariantCulture);
                default: return m_value.ToString();
            }
        }

        internal static void Write(JsonData data, Newtonsoft.Json.JsonWriter writer)
        {
            if (data == null)
            {
                writer.WriteNull();
                return;
            }
            switch (data.m_type)
            {
                case JsonType.Object:
                    writer.WriteStartObject();
                    foreach (KeyValuePair<string, JsonData> pair in data.m_object)
                    {
                        writer.WritePropertyName(pair.Key);
                        Write(pair.Value, writer);
                    }
                    writer.WriteEndObject();
                    break;
                case JsonType.Array:
                    writer.WriteStartArray();
                    foreach (JsonData item in data.m_array)
                    {
                        Write(item, writer);
                    }
                    writer.WriteEndArray();
                    break;
                case JsonType.None:
                    writer.WriteNull();
                    break;
                default:
                    writer.WriteValue(data.m_value);
                    break;
            }
        }

        // Reads the value at the reader's current token (the reader has been advanced onto it).
        internal static JsonData Read(JsonTextReader reader)
        {
            JsonData data = new JsonData();
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    data.EnsureObject();
                    while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                    {
                        string name = (string)reader.Value;
                        reader.Read();
                        data.m_object[name] = Read(reader);
                    }
                    return data;
                case JsonToken.StartArray:
                    data.EnsureArray();
                    while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                    {
                        data.m_array.Add(Read(reader));
                    }
                    return data;
                case JsonToken.Integer:
                    {
                        long l = Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
                        return l >= int.MinValue && l <= int.MaxValue ? new JsonData((int)l) : new JsonData(l);
                    }
                case JsonToken.Float: return new JsonData(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
                case JsonToken.String: return new JsonData((string)reader.Value);
                case JsonToken.Boolean: return new JsonData((bool)reader.Value);
                case JsonToken.Null: return null;
                // A comment in the text arrives as a Comment token and lands here, throwing,
                // whereas LitJson's reader skips comments by default.
                default: throw new JsonException("Unexpected JSON token " + reader.TokenType);
            }
        }
    }
}
