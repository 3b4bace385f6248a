// Stand-in for MiniJSON's Json (MiniJSON is not served here); parsing and writing hand on to Newtonsoft.Json, with
// MiniJSON's shapes: Dictionary<string, object>, List<object>, long, double, bool, string and null.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace MiniJSON
{
    public static class Json
    {
        // Null when the text is not JSON, as MiniJSON.
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    return reader.Read() ? Read(reader) : null;
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object Read(JsonTextReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    {
                        Dictionary<string, object> table = new Dictionary<string, object>();
                        while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                        {
                            string name = (string)reader.Value;
                            reader.Read();
                            table[name] = Read(reader);
                        }
                        return table;
                    }
                case JsonToken.StartArray:
                    {
                        List<object> array = new List<object>();
                        while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                        {
                            array.Add(Read(reader));
                        }
                        return array;
                    }
                case JsonToken.Integer:
                    // An integer too big for long comes out as a double here, whereas MiniJSON's
                    // long.TryParse gives 0 for it.
                    return reader.Value is long ? reader.Value : (object)double.Parse(reader.Value.ToString(), CultureInfo.InvariantCulture);
                default:
                    return reader.Value;
            }
        }

        public static string Serialize(object obj)
        {
            // An object that is not a dictionary, list, string, number or bool is written with its
            // public members here; MiniJSON writes its ToString() as a string.
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture });
        }
    }
}
