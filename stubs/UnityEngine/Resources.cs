// Stand-in for Unity's Resources and TextAsset: assets from the Resources folder beside the program (Unity is not on this machine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public byte[] bytes { get { return m_Bytes; } }

        // UTF-8 (a byte-order mark is dropped), as Unity reads text assets.
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public override string ToString() { return text; }
    }

    // Load(path): a view (<path>.prefab) as an inert GameObject template, text (.txt .xml .json .bytes) as TextAsset,
    // a settings asset (<path>.json) when a ScriptableObject type is asked, images and sounds as Texture2D/Sprite/AudioClip.
    // A missing view or text gives null; missing art or sound asked by type gives a blank placeholder.
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml" };
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            string key = type.FullName + "|" + path;
            Object cached;
            if (s_Cache.TryGetValue(key, out cached) && cached)
            {
                return cached;
            }
            Object asset = LoadUncached(path, type);
            if (asset != null)
            {
                s_Cache[key] = asset;
            }
            return asset;
        }

        private static Object LoadUncached(string path, Type type)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject view = LoadView(path);
                return view == null || type == typeof(GameObject) ? view : view.GetComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                string json = FindFile(path, ".json");
                return json == null ? null : LoadSettings(json, name, type);
            }
            string file = FindFile(path, null);
            string ext = file == null ? "" : Path.GetExtension(file).ToLowerInvariant();
            bool isText = Array.IndexOf(TextExtensions, ext) >= 0;
            if (type == typeof(TextAsset))
            {
                return isText ? new TextAsset(File.ReadAllBytes(file)) { name = name } : null;
            }
            if (type == typeof(Object))
            {
                if (ext == ".prefab")
                {
                    return LoadView(path);
                }
                if (isText)
                {
                    return new TextAsset(File.ReadAllBytes(file)) { name = name };
                }
                return file == null ? null : MediaAssets.FromFile(file, name, null);
            }
            Object media = file == null || isText || ext == ".prefab" ? null : MediaAssets.FromFile(file, name, type);
            if (media == null)
            {
                // When the file is missing, or is not art or sound of the asked type, this stub
                // gives a new Material or a blank placeholder, unlike Unity, which returns null
                // for a missing asset.
                media = type == typeof(Material) ? new Material(Shader.Find("Standard")) { name = path } : MediaAssets.Placeholder(path, type);
            }
            return media;
        }

        internal static string Folder { get { return StandIn.ResourcesFolder; } }

        // <Resources>/<path>.<ext> (ext given, or any but .meta/.cs); exact case first, then any case.
        internal static string FindFile(string path, string ext)
        {
            string full = Path.Combine(Folder, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            string baseName = Path.GetFileName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string loose = null;
            foreach (string f in Directory.GetFiles(dir))
            {
                string e = Path.GetExtension(f).ToLowerInvariant();
                if (e == ".meta" || e == ".cs" || (ext != null && e != ext))
                {
                    continue;
                }
                string n = Path.GetFileNameWithoutExtension(f);
                if (n == baseName)
                {
                    return f;
                }
                if (loose == null && string.Equals(n, baseName, StringComparison.OrdinalIgnoreCase))
                {
                    loose = f;
                }
            }
            return loose;
        }

        private static GameObject LoadView(string path)
        {
            string file = FindFile(path, ".prefab");
            return file == null ? null : View.Parse(file, path.Substring(path.LastIndexOf('/') + 1));
        }

        // Only fields (public or [SerializeField]) take part, as in Unity's serializer.
        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false))
                        {
                            list.Add(f);
                        }
                    }
                }
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }
        }

        private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        private static ScriptableObject LoadSettings(string file, string name, Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            JsonConvert.PopulateObject(File.ReadAllText(file), so, s_Settings);
            so.name = name;
            Player.SendMessageTo(so, "Awake");
            Player.SendMessageTo(so, "OnEnable");
            return so;
        }

        /// <summary>
        /// This stub drops every cached asset, used or not, and returns an operation that is
        /// already complete, unlike Unity, where the unload runs asynchronously and frees only
        /// unused assets.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            s_Cache.Clear();
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void Reset() { s_Cache.Clear(); }
    }
}
