// Stand-in for LitJson's JsonMapper and JsonWriter (LitJson is not served here); hands on to Newtonsoft.Json, mapping
// public fields and properties as LitJson does, and applying the registered exporters and importers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace LitJson
{
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

    // What an exporter writes through.
    public class JsonWriter
    {
        private readonly Newtonsoft.Json.JsonWriter m_writer;

        /// <summary>
        /// Internal here, so only an exporter gets one; LitJson's JsonWriter can be built directly
        /// and has Write overloads for more types than double and string.
        /// </summary>
        internal JsonWriter(Newtonsoft.Json.JsonWriter writer)
        {
            m_writer = writer;
        }

        public void Write(double number) { m_writer.WriteValue(number); }
        public void Write(string str) { m_writer.WriteValue(str); }
    }

    public static class JsonMapper
    {
        private static readonly Dictionary<Type, Action<object, JsonWriter>> s_exporters = new Dictionary<Type, Action<object, JsonWriter>>();
        private static readonly Dictionary<Type, Dictionary<Type, Func<object, object>>> s_importers = new Dictionary<Type, Dictionary<Type, Func<object, object>>>();

        public static void RegisterExporter<T>(ExporterFunc<T> exporter)
        {
            s_exporters[typeof(T)] = (obj, writer) => exporter((T)obj, writer);
        }

        public static void RegisterImporter<TJson, TValue>(ImporterFunc<TJson, TValue> importer)
        {
            Dictionary<Type, Func<object, object>> byJson;
            if (!s_importers.TryGetValue(typeof(TValue), out byJson))
            {
                s_importers[typeof(TValue)] = byJson = new Dictionary<Type, Func<object, object>>();
            }
            byJson[typeof(TJson)] = input => importer((TJson)input);
        }

        private static JsonSerializerSettings Settings()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Culture = CultureInfo.InvariantCulture;
            settings.DateParseHandling = DateParseHandling.None;
            settings.Converters.Add(new RegisteredConverter());
            return settings;
        }

        public static string ToJson(object obj)
        {
            JsonData data = obj as JsonData;
            return data != null ? data.ToJson() : JsonConvert.SerializeObject(obj, Settings());
        }

        public static JsonData ToObject(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                if (!reader.Read())
                {
                    return null;
                }
                return JsonData.Read(reader);
            }
        }

        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings());
        }

        private class RegisteredConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return s_exporters.ContainsKey(objectType) || s_importers.ContainsKey(objectType);
            }

            public override bool CanWrite { get { return s_exporters.Count > 0; } }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
            {
                Action<object, JsonWriter> exporter;
                if (value != null && s_exporters.TryGetValue(value.GetType(), out exporter))
                {
                    exporter(value, new JsonWriter(writer));
                }
                else
                {
                    writer.WriteValue(value);
                }
            }

            // As LitJson: the value read (int, long, double, string or bool) goes through the importer registered for it.
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                object input = reader.Value;
                if (input is long && (long)input >= int.MinValue && (long)input <= int.MaxValue)
                {
                    input = (int)(long)input;
                }
                Dictionary<Type, Func<object, object>> byJson;
                Func<object, object> importer;
                if (input != null && s_importers.TryGetValue(objectType, out byJson) && byJson.TryGetValue(input.GetType(), out importer))
                {
                    return importer(input);
                }
                if (input == null)
                {
                    return existingValue;
                }
                // With no matching importer, Convert.ChangeType converts the value, so a double
                // 2.7 read for an int becomes 3; LitJson throws a JsonException when no importer
                // fits.
                return Convert.ChangeType(input, Nullable.GetUnderlyingType(objectType) ?? objectType, CultureInfo.InvariantCulture);
            }
        }
    }
}
