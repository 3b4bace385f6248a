using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using LitJson;

namespace QuavoTo
{
    public static class XmlUtil
    {
        public static T DeserializeXml<T>(string xml)
        {
            // Throws when xml is not well formed or does not match T.
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// JSON through LitJson's JsonMapper (public fields and properties).
    /// </summary>
    public static class JsonHelper
    {
        public static string ToJson(object obj)
        {
            return JsonMapper.ToJson(obj);
        }

        public static JsonData FromJson(string json)
        {
            return JsonMapper.ToObject(json);
        }

        public static T FromJson<T>(string json)
        {
            return JsonMapper.ToObject<T>(json);
        }
    }

    public static class TimeUtil
    {
        // Seconds since 1970-01-01 UTC, with fractions.
        public static double SecondsSinceEpoch
        {
            // Dividing by 1000.0 rather than 1000 keeps the fraction: 1500 ms gives 1.5, not 1.
            get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0; }
        }
    }

    public static class StringUtil
    {
        // A nickname is valid when, trimmed, it is not empty, holds at most maxLength characters (as the user sees
        // them: a surrogate pair or an emoji with modifiers counts once) and no control characters (line breaks, tabs).
        public static bool NickNameValidate(string name, int maxLength)
        {
            if (name == null)
            {
                return false;
            }
            var trimmed = name.Trim();
            // The length is checked after trimming, so "  ab  " passes with maxLength 2; maxLength
            // 0 rejects every name.
            if (trimmed.Length == 0 || new StringInfo(trimmed).LengthInTextElements > maxLength)
            {
                return false;
            }
            // Trim already removed outer whitespace, so this catches inner line breaks and tabs.
            // Surrogate halves are not control characters, so emoji pass.
            foreach (var c in trimmed)
            {
                if (char.IsControl(c))
                {
                    return false;
                }
            }
            return true;
        }
    }

    public static class EnumerableExtensions
    {
        // Runs action on each item (arrays, queries, dictionaries, zip files; List<T> has its own ForEach).
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            // Enumerates at once and only once; a null items throws before any action runs.
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
