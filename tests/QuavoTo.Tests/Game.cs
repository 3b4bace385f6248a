using System;
using System.IO;
using QuavoTo;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game as the start builds it, on the stand-in's player without the console, against the game-server
/// stand-in run in-process; each test begins with an empty data folder.
/// </summary>
public static class Game
{
    static QuavoTo.GameServer.Server s_server;

    public static QuavoTo.GameServer.Server Server
    {
        get
        {
            if (s_server == null)
            {
                s_server = new QuavoTo.GameServer.Server(0, Path.Combine(AppContext.BaseDirectory, "data"));
                s_server.Start();
                Environment.SetEnvironmentVariable("QUAVOTO_SERVER", s_server.BaseAddress.TrimEnd('/'));
            }
            return s_server;
        }
    }

    /// <summary>A fresh player and data folder, the server started; with start, Program.Start as the game begins.</summary>
    public static void Begin(bool start = true, bool debugBuild = false)
    {
        Server.ToString();
        StandIn.Reset();
        // The game's statics outlive the player's objects (a real process would start anew): the scenes being loaded,
        // the scene responders (destroyed without OnDestroy) and the modal-hiding override an open shop sets.
        var statics = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        ((System.Collections.IDictionary)typeof(GlobalSceneManager).GetField("m_loadingScenes", statics).GetValue(null)).Clear();
        typeof(GlobalSceneManager).GetField("m_responders", statics).SetValue(null, null);
        GlobalSceneManager.overrideBackHidingModals = GlobalSceneManager.HidingModalsOverride.DISABLED;
        StandIn.RealTime = false;
        StandIn.IsDebugBuild = debugBuild;
        StandIn.DataFolder = Path.Combine(Path.GetTempPath(), "quavoto-tests", Guid.NewGuid().ToString("N"));
        if (start)
        {
            Program.Start();
        }
    }

    /// <summary>Runs frames until cond holds; fails the test when it does not within the time.</summary>
    public static void Until(Func<bool> cond, string what, double seconds = 30)
    {
        Assert.True(StandIn.RunUntil(cond, seconds), "timed out waiting for " + what + " on\n" + UnityEngine.UI.StandInConsole.Screen());
    }

    public static bool Shows(string text)
    {
        return UnityEngine.UI.StandInConsole.Screen().Contains(text);
    }

    public static void Click(string name)
    {
        StandIn.RunFor(0.5f);
        Assert.True(UnityEngine.UI.StandInConsole.Click(name), "no button " + name + " on\n" + UnityEngine.UI.StandInConsole.Screen());
        StandIn.RunFor(0.5f);
    }
}
