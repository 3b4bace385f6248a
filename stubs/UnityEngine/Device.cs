// Stand-in for Unity's Time, Screen, Input (fed by the console's tap), SystemInfo and the device enums (Unity is not on this machine).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static double s_LastReal;
        private static float s_Time, s_Delta, s_UnscaledTime, s_UnscaledDelta;
        private static int s_Frame;

        public static float time { get { return s_Time; } }
        public static float deltaTime { get { return s_Delta; } }
        public static float unscaledTime { get { return s_UnscaledTime; } }
        public static int frameCount { get { return s_Frame; } }
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        // Real time in real-time mode; in test mode, the frames' own clock.
        public static float realtimeSinceStartup
        {
            get { return StandIn.RealTime ? (float)s_Clock.Elapsed.TotalSeconds : s_UnscaledTime; }
        }

        internal static void Advance()
        {
            // Test mode steps a fixed 1/60 s each frame. Unity measures the real time each frame
            // took.
            float dt = 1f / 60f;
            if (StandIn.RealTime)
            {
                double now = s_Clock.Elapsed.TotalSeconds;
                dt = s_Frame == 0 ? 1f / 60f : (float)Math.Min(now - s_LastReal, maximumDeltaTime);
                s_LastReal = now;
            }
            s_Frame++;
            s_UnscaledDelta = dt;
            s_UnscaledTime += dt;
            s_Delta = dt * timeScale;
            s_Time += s_Delta;
        }

        internal static void Reset()
        {
            s_Time = s_Delta = s_UnscaledTime = s_UnscaledDelta = 0f;
            s_Frame = 0;
            timeScale = 1f;
        }
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    // A portrait phone screen, 1080x1920 unless SetResolution changes it.
    public static class Screen
    {
        private static int s_Width = 1080, s_Height = 1920;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// Only stored. Setting a landscape orientation neither rotates anything nor swaps width
        /// and height here, as it would on a device under Unity.
        /// </summary>
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Rect safeArea { get { return new Rect(0f, 0f, s_Width, s_Height); } }

        public static Resolution currentResolution
        {
            // Always 60 Hz here. Unity reports the display's actual refresh rate.
            get { return new Resolution { width = s_Width, height = s_Height, refreshRate = 60 }; }
        }


        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }

        /// <summary>
        /// The preferred refresh rate is ignored here. Unity passes it on to the display.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }

        internal static void Reset() { SetResolution(1080, 1920, true); }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    // Input as the console gives it: `tap` presses the screen centre for one frame and releases it the next.
    public static class Input
    {
        private struct State
        {
            public bool Down, Held, Up;
            public Vector2 Position;
        }

        private static readonly Queue<State> s_Queue = new Queue<State>();
        private static State s_Now;
        private static Vector3 s_MousePosition;

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static bool anyKeyDown { get { return s_Now.Down; } }
        /// <summary>
        /// Always Portrait here. Unity reports the device's physical orientation.
        /// </summary>
        public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Portrait; } }

        public static bool GetMouseButton(int button) { return button == 0 && (s_Now.Held || s_Now.Down); }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_Now.Down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_Now.Up; }
        /// <summary>
        /// Every key but Mouse0 reads false here, unlike Unity, which reads the keyboard.
        /// </summary>
        public static bool GetKey(KeyCode key) { return key == KeyCode.Mouse0 && GetMouseButton(0); }
        public static bool GetKeyDown(KeyCode key) { return key == KeyCode.Mouse0 && GetMouseButtonDown(0); }
        /// <summary>
        /// Always 0 here, for any name. Unity returns the axis value and throws for an axis that is
        /// not set up.
        /// </summary>
        public static float GetAxis(string axisName) { return 0f; }

        public static int touchCount { get { return s_Now.Down || s_Now.Held || s_Now.Up ? 1 : 0; } }

        public static Touch GetTouch(int index)
        {
            if (index != 0 || touchCount == 0)
            {
                throw new ArgumentException("Index out of bounds.");
            }
            return new Touch
            {
                fingerId = 0,
                position = s_Now.Position,
                phase = s_Now.Down ? TouchPhase.Began : s_Now.Up ? TouchPhase.Ended : TouchPhase.Stationary
            };
        }

        public static Touch[] touches { get { return touchCount == 0 ? new Touch[0] : new[] { GetTouch(0) }; } }

        internal static void Tap(Vector2 position)
        {
            s_Queue.Enqueue(new State { Down = true, Held = true, Position = position });
            s_Queue.Enqueue(new State { Up = true, Position = position });
        }

        internal static void BeginFrame()
        {
            s_Now = s_Queue.Count > 0 ? s_Queue.Dequeue() : new State { Position = s_Now.Position };
            s_MousePosition = s_Now.Position;
        }

        internal static void Reset()
        {
            s_Queue.Clear();
            s_Now = new State();
            s_MousePosition = Vector3.zero;
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always true here. Unity answers for the device's GPU.
        /// </summary>
        public static bool SupportsTextureFormat(TextureFormat format) { return true; }
    }
}
