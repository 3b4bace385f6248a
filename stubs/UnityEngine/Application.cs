// Stand-in for Unity's Application, Debug, PlayerPrefs and UnityEngine.Assertions (Unity is not on this machine).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        private static string Folder(string sub)
        {
            string dir = Path.Combine(StandIn.DataFolder, sub);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string temporaryCachePath { get { return Folder("cache"); } }
        public static string identifier { get { return StandIn.Identifier; } }
        /// <summary>
        /// A fixed "1.0.0", unlike Unity, which returns the version set in the project's player
        /// settings.
        /// </summary>
        public static string version { get { return "1.0.0"; } }
        /// <summary>
        /// Always Android, unlike Unity, which reports the platform the player actually runs on, so
        /// any platform check in the game takes its Android branch here.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// Always true, whereas Unity gives true only on mobile platforms such as Android and iOS.
        /// </summary>
        public static bool isMobilePlatform { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;

        // The machine's language when it is one the game knows, else English.
        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only these six cultures map to their own value, and any other, such as Italian
                // or Korean, falls to English, whereas Unity reports the matching SystemLanguage
                // value for those too.
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "ja": return SystemLanguage.Japanese;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "es": return SystemLanguage.Spanish;
                    case "pt": return SystemLanguage.Portuguese;
                    case "ru": return SystemLanguage.Russian;
                    default: return SystemLanguage.English;
                }
            }
        }

        /// <summary>
        /// Nothing is opened and the URL is only written to the log, whereas Unity hands it to the
        /// system's browser or app.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

        public static void Quit() { StandIn.Quit(); }

        public static bool CanStreamedLevelBeLoaded(string levelName) { return StandIn.Scenes.ContainsKey(levelName); }
        public static bool CanStreamedLevelBeLoaded(int levelIndex) { return levelIndex >= 0 && levelIndex < StandIn.Scenes.Count; }

        // No advertising id on this machine: not supported, no call back (as on Unity's unsupported platforms).
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) { return false; }

        [ThreadStatic] private static bool t_InHandler;

        internal static void Dispatch(string condition, string stackTrace, LogType type)
        {
            if (t_InHandler)
            {
                return;
            }
            t_InHandler = true;
            try
            {
                LogCallback threaded = logMessageReceivedThreaded;
                if (threaded != null)
                {
                    threaded(condition, stackTrace, type);
                }
                LogCallback main = logMessageReceived;
                if (main != null && Thread.CurrentThread.ManagedThreadId == Player.s_MainThread)
                {
                    main(condition, stackTrace, type);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Exception in a log handler: " + e);
            }
            finally
            {
                t_InHandler = false;
            }
        }

        internal static void ResetHandlers()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
        }
    }

    // Printed as it comes (to standard output) and handed to Application.logMessageReceived.
    public static class Debug
    {
        private static readonly object s_Lock = new object();

        public static bool isDebugBuild { get { return StandIn.IsDebugBuild; } }

        private static void Write(LogType type, string message, string stack)
        {
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
            lock (s_Lock)
            {
                Console.Out.WriteLine(prefix + message);
                if (type == LogType.Exception && !string.IsNullOrEmpty(stack))
                {
                    Console.Out.WriteLine(stack);
                }
                Console.Out.Flush();
            }
            Application.Dispatch(message, stack ?? "", type);
        }

        private static string Text(object message) { return message == null ? "Null" : message.ToString(); }
        private static string Trace() { return new System.Diagnostics.StackTrace(2, false).ToString(); }

        public static void Log(object message) { Write(LogType.Log, Text(message), ""); }
        /// <summary>
        /// The context is ignored, which loses little, since in Unity it only links the console
        /// entry to an object in the Editor.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), ""); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), Trace()); }
        public static void LogError(object message, Object context) { Write(LogType.Error, Text(message), Trace()); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), Trace()); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args), Trace()); }

        public static void LogException(Exception exception) { LogException(exception, null); }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, GameFrames(exception.StackTrace));
        }

        // The game's frames only: the stand-in's reflection call into the game is cut off.
        private static string GameFrames(string stack)
        {
            if (stack == null)
            {
                return "";
            }
            int cut = stack.IndexOf("   at InvokeStub_", StringComparison.Ordinal);
            if (cut < 0)
            {
                cut = stack.IndexOf("   at System.Reflection.", StringComparison.Ordinal);
            }
            return (cut > 0 ? stack.Substring(0, cut) : stack).TrimEnd();
        }

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", Trace()); }
    }

    // Kept in <data folder>/playerprefs.json; written by Save() (and when the player quits).
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_Prefs;
        private static readonly object s_Lock = new object();

        private static string PrefsFile { get { return Path.Combine(StandIn.DataFolder, "playerprefs.json"); } }

        private static Dictionary<string, object> Prefs
        {
            get
            {
                if (s_Prefs == null)
                {
                    s_Prefs = new Dictionary<string, object>();
                    if (File.Exists(PrefsFile))
                    {
                        try
                        {
                            foreach (KeyValuePair<string, JToken> p in JObject.Parse(File.ReadAllText(PrefsFile)))
                            {
                                s_Prefs[p.Key] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>()
                                    : p.Value.Type == JTokenType.Float ? (object)p.Value.Value<float>() : p.Value.ToString();
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("PlayerPrefs: could not read " + PrefsFile + ": " + e.Message);
                        }
                    }
                }
                return s_Prefs;
            }
        }

        private static T Get<T>(string key, T defaultValue)
        {
            lock (s_Lock)
            {
                object v;
                return Prefs.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
            }
        }

        private static void Set(string key, object value)
        {
            lock (s_Lock)
            {
                Prefs[key] = value;
            }
        }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static bool HasKey(string key) { lock (s_Lock) return Prefs.ContainsKey(key); }

        public static void Save()
        {
            lock (s_Lock)
            {
                Directory.CreateDirectory(StandIn.DataFolder);
                File.WriteAllText(PrefsFile, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
            }
        }

        internal static void ResetCache() { lock (s_Lock) s_Prefs = null; }
    }
}

namespace UnityEngine.Assertions
{
    // Imported by the game's files, which call nothing in it.
    public static class Assert
    {
    }
}
