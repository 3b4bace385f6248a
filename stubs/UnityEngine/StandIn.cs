// Stand-in for Unity's player: settings, the scene table, the frame loop and the text console (Unity is not on this machine).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class StandIn
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static double s_NextFrame;
        private static bool s_InFrame;
        private static bool s_Quit;

        static StandIn()
        {
            string data = Environment.GetEnvironmentVariable("QUAVOTO_DATA");
            DataFolder = string.IsNullOrEmpty(data) ? Path.Combine(AppContext.BaseDirectory, "data") : data;
            string id = Environment.GetEnvironmentVariable("QUAVOTO_APP_ID");
            Identifier = string.IsNullOrEmpty(id) ? "jp.quavoto.drama" : id;
            string user = Environment.GetEnvironmentVariable("QUAVOTO_USER");
            UserId = string.IsNullOrEmpty(user) ? "local-user" : user;
            IsDebugBuild = Environment.GetEnvironmentVariable("QUAVOTO_DEBUG") == "1";
            Player.BecomeMainThread();
        }

        public static string DataFolder { get; set; }
        public static string Identifier { get; set; }
        public static string UserId { get; set; }
        public static bool IsDebugBuild { get; set; }

        // Where Resources.Load looks: Resources/ beside the program.
        public static string ResourcesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        // true: frames paced about 60 a second, Time from the clock; false (tests): no sleeping, 1/60 s a frame.
        public static bool RealTime { get; set; } = true;

        // Scene name -> builder creating the scene's root objects (run by SceneManager.LoadScene*).
        public static Dictionary<string, Action> Scenes { get; } = new Dictionary<string, Action>();

        // Live root objects in creation order (every scene, DontDestroyOnLoad ones included).
        public static IEnumerable<GameObject> Roots
        {
            get
            {
                foreach (GameObject go in Player.s_Objects.ToArray())
                {
                    if (!go.m_Destroyed && go.transform.m_Parent == null)
                    {
                        yield return go;
                    }
                }
            }
        }

        // One pass of the player loop on the calling thread, which becomes the main thread.
        public static void Frame()
        {
            if (s_InFrame)
            {
                throw new InvalidOperationException("StandIn.Frame called from inside a frame");
            }
            if (RealTime)
            {
                double wait = s_NextFrame - s_Clock.Elapsed.TotalSeconds;
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                // Pacing never goes above 60 frames a second, even when
                // Application.targetFrameRate asks for more, and with no target set it aims at 60;
                // Unity's standalone player can run faster than 60 in both cases.
                int fps = Application.targetFrameRate > 0 ? Math.Min(Application.targetFrameRate, 60) : 60;
                s_NextFrame = Math.Max(s_NextFrame + 1.0 / fps, s_Clock.Elapsed.TotalSeconds);
            }
            s_InFrame = true;
            try
            {
                Player.Frame();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        // Frames until cond holds (true) or the real-time timeout passes (false).
        public static bool RunUntil(Func<bool> cond, double realSecondsTimeout = 30)
        {
            var clock = Stopwatch.StartNew();
            while (!cond())
            {
                if (clock.Elapsed.TotalSeconds > realSecondsTimeout)
                {
                    return false;
                }
                Frame();
            }
            return true;
        }

        // Frames for that many seconds of (unscaled) game time.
        public static void RunFor(float gameSeconds)
        {
            float end = Time.unscaledTime + gameSeconds;
            do
            {
                Frame();
            }
            while (Time.unscaledTime < end - 1e-4f && !s_Quit);
        }

        // OnApplicationQuit to every behaviour (once), PlayerPrefs saved; the console then ends.
        internal static void Quit()
        {
            if (s_Quit)
            {
                return;
            }
            s_Quit = true;
            Player.SendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        // Runs action on the player loop in the next frame, as a service's answer arrives; at once off the main thread.
        internal static void Later(Action action)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }

        // Tests: every object destroyed, scene table and queues cleared, Time, Input, Screen, PlayerPrefs cache reset.
        public static void Reset()
        {
            Player.Reset();
            SceneManagement.SceneManager.Reset();
            Scenes.Clear();
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            PlayerPrefs.ResetCache();
            Resources.Reset();
            Application.ResetHandlers();
            s_Quit = false;
            s_NextFrame = 0;
        }

        // Reads commands (one a line) while frames run; ends on `quit` or at the end of the input.
        public static void RunConsole(TextReader input)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                try
                {
                    while ((line = input.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                }
                finally
                {
                    lines.CompleteAdding();
                }
            });
            reader.IsBackground = true;
            reader.Start();
            while (!s_Quit)
            {
                string line;
                if (lines.TryTake(out line))
                {
                    if (Execute(line.Trim()))
                    {
                        RunFor(0.5f);
                    }
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
                else
                {
                    Frame();
                }
            }
            Quit();
        }

        private static string Rest(string s, out string first)
        {
            s = s.Trim();
            int sp = s.IndexOf(' ');
            first = sp < 0 ? s : s.Substring(0, sp);
            return sp < 0 ? "" : s.Substring(sp + 1).Trim();
        }

        // Runs one console command; true when half a second of frames should follow.
        private static bool Execute(string line)
        {
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return false;
            }
            string cmd;
            string args = Rest(line, out cmd);
            string target;
            string rest = Rest(args, out target);
            switch (cmd.ToLowerInvariant())
            {
                case "screen":
                    Console.Out.Write(UI.StandInConsole.Screen());
                    break;
                case "click":
                    if (!UI.StandInConsole.Click(args))
                    {
                        Console.Out.WriteLine("no active button or toggle '" + args + "'");
                    }
                    break;
                case "swipe":
                    float dx;
                    if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out dx) || !UI.StandInConsole.Swipe(target, dx))
                    {
                        Console.Out.WriteLine("no active object '" + target + "' to swipe by " + rest);
                    }
                    break;
                case "type":
                    if (!UI.StandInConsole.Type(target, rest))
                    {
                        Console.Out.WriteLine("no active input field '" + target + "'");
                    }
                    break;
                case "select":
                    int index;
                    if (!int.TryParse(rest, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) || !UI.StandInConsole.Select(target, index))
                    {
                        Console.Out.WriteLine("no active dropdown '" + target + "' with option " + rest);
                    }
                    break;
                case "tap":
                    Input.Tap(new Vector2(Screen.width / 2f, Screen.height / 2f));
                    break;
                case "wait":
                    float seconds;
                    if (float.TryParse(args, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                    {
                        RunFor(seconds);
                    }
                    else
                    {
                        Console.Out.WriteLine("wait SECONDS");
                    }
                    return false;
                case "send":
                    string method;
                    string arg = Rest(rest, out method);
                    Send(target, method, rest.Contains(" ") ? arg : null);
                    break;
                case "pause":
                case "resume":
                    Player.SendToAll("OnApplicationPause", cmd.ToLowerInvariant() == "pause");
                    break;
                case "quit":
                    Quit();
                    return false;
                default:
                    Console.Out.WriteLine("commands: screen, click NAME [N], swipe NAME DX, type NAME TEXT, select NAME INDEX, tap, wait SECONDS, send OBJECT METHOD [ARG], pause, resume, quit");
                    return false;
            }
            return true;
        }

        // Calls METHOD on a component of the named object, as a plug-in or the story editor would (Unity's SendMessage),
        // with the string ARG (converted if the method takes a number or bool) or no argument; prints what it returns.
        private static void Send(string objectName, string methodName, string arg)
        {
            GameObject go = GameObject.Find(objectName);
            if (go == null)
            {
                foreach (GameObject o in Player.s_Objects.ToArray())
                {
                    if (!o.m_Destroyed && (o.name == objectName || Transform.PathOf(o.transform) == objectName))
                    {
                        go = o;
                        break;
                    }
                }
            }
            if (go == null)
            {
                Console.Out.WriteLine("no object '" + objectName + "'");
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed)
                {
                    continue;
                }
                for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        object[] call = m.Name == methodName ? Arguments(m.GetParameters(), arg) : null;
                        if (call == null)
                        {
                            continue;
                        }
                        try
                        {
                            object result = m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, call, null);
                            if (m.ReturnType != typeof(void))
                            {
                                Console.Out.WriteLine(result == null ? "null" : result.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e, c);
                        }
                        // Stops after the first component method whose name and parameters fit,
                        // unlike Unity's SendMessage, which calls the method on every
                        // MonoBehaviour of the object that has it.
                        return;
                    }
                }
            }
            Console.Out.WriteLine("no method '" + methodName + "' on '" + objectName + "'");
        }

        private static object[] Arguments(ParameterInfo[] ps, string arg)
        {
            if (ps.Length == 0)
            {
                return arg == null ? new object[0] : null;
            }
            if (ps.Length != 1 || arg == null)
            {
                return null;
            }
            Type t = Nullable.GetUnderlyingType(ps[0].ParameterType) ?? ps[0].ParameterType;
            try
            {
                // Unity's SendMessage hands its one argument over as it is, but here the console
                // string is parsed into the parameter's type. A method with two or more
                // parameters, or a value that does not parse, is skipped as if its name did not
                // match.
                return new[] { t == typeof(string) || t == typeof(object) ? arg
                    : t.IsEnum ? Enum.Parse(t, arg, true) : Convert.ChangeType(arg, t, CultureInfo.InvariantCulture) };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
