using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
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
    /// <summary>
    /// Made on first use and shared by all tests; port 0 is passed, and the game's address is read
    /// back from BaseAddress.
    /// </summary>
    static QuavoTo.GameServer.Server s_server;

    public static QuavoTo.GameServer.Server Server
    {
        get
        {
            if (s_server == null)
            {
                s_server = new QuavoTo.GameServer.Server(0, Path.Combine(AppContext.BaseDirectory, "data"));
                s_server.Start();
            }
            return s_server;
        }
    }

    /// <summary>A game-server stand-in of its own on a copy of the data whose rules (game.json "rules") edit changes.</summary>
    public static QuavoTo.GameServer.Server ServerWith(Action<JObject> edit)
    {
        string from = Path.Combine(AppContext.BaseDirectory, "data");
        // A new folder per call, so the edit never reaches the shared server's data and File.Copy
        // never meets an existing file.
        string data = Path.Combine(Path.GetTempPath(), "quavoto-tests", "server-" + Guid.NewGuid().ToString("N"));
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(data, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        JObject game = JObject.Parse(File.ReadAllText(Path.Combine(data, "game.json")));
        // The rules object is edited in place; game.json has to contain "rules".
        edit((JObject)game["rules"]);
        File.WriteAllText(Path.Combine(data, "game.json"), game.ToString());
        // The caller owns this server and stops it.
        var server = new QuavoTo.GameServer.Server(0, data);
        server.Start();
        return server;
    }

    /// <summary>A fresh player and data folder, the server (the shared one unless given) started; with start, Program.Start as the game begins.</summary>
    public static void Begin(bool start = true, bool debugBuild = false, QuavoTo.GameServer.Server server = null)
    {
        // Set before Reset and Start so that the new game reads this server's address.
        Environment.SetEnvironmentVariable("QUAVOTO_SERVER", (server ?? Server).BaseAddress.TrimEnd('/'));
        StandIn.Reset();
        // The game's statics outlive the player's objects (a real process would start anew): the scenes being loaded,
        // the scene responders (destroyed without OnDestroy), the modal-hiding override an open shop sets, the store and the shop header.
        var statics = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        ((System.Collections.IDictionary)typeof(GlobalSceneManager).GetField("m_loadingScenes", statics).GetValue(null)).Clear();
        typeof(GlobalSceneManager).GetField("m_responders", statics).SetValue(null, null);
        GlobalSceneManager.overrideBackHidingModals = GlobalSceneManager.HidingModalsOverride.DISABLED;
        foreach (string name in new[] { "m_StoreController", "m_StoreExtensionProvider" })
        {
            typeof(PurchaseManager).GetField(name, statics).SetValue(null, null);
        }
        ShopHeader.instance = null;
        ShopHeader.ParentTree.Clear();
        // Set after Reset on every Begin.
        StandIn.RealTime = false;
        StandIn.IsDebugBuild = debugBuild;
        // A new, empty data folder on every call, so no test sees another's saves.
        StandIn.DataFolder = Path.Combine(Path.GetTempPath(), "quavoto-tests", Guid.NewGuid().ToString("N"));
        if (start)
        {
            Program.Start();
        }
    }

    /// <summary>A new player's first start: the language chosen, logged in, the first episode started at its nickname
    /// prompt, which is answered with name unless it is null.</summary>
    public static void Login(bool debugBuild = false, QuavoTo.GameServer.Server server = null, string name = "Kai")
    {
        Begin(debugBuild: debugBuild, server: server);
        Until(() => Shows("BtnSelect"), "the language choice");
        Click("BtnSelect");
        Until(() => GlobalSceneManager.Instance.IsCurrentScene("GameScene") && Shows("m_inputField"), "the first episode's nickname prompt");
        if (name != null)
        {
            Assert.True(UnityEngine.UI.StandInConsole.Type("m_inputField", name));
            Click("BtnOnOk");
            Until(() => !Shows("m_inputField"), "the nickname taken");
        }
    }

    /// <summary>Then, the episode running, Home to the main menu, and its login-bonus message closed.</summary>
    public static void ToMenu(bool debugBuild = false, QuavoTo.GameServer.Server server = null)
    {
        Login(debugBuild, server);
        Click("BtnOnHome");
        Until(() => GlobalSceneManager.Instance.IsMainScene() && Shows("BtnPlay") && Shows("\"Login bonus\""), "the main menu and its login bonus");
        Click("BtnOnOK");
    }

    /// <summary>A touch of the screen's centre (the console's `tap`), then half a second of frames.</summary>
    public static void Tap()
    {
        // Input.Tap is private and reached by reflection; if it is renamed, GetMethod returns null
        // and Invoke throws.
        typeof(Input).GetMethod("Tap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .Invoke(null, new object[] { new Vector2(Screen.width / 2f, Screen.height / 2f) });
        StandIn.RunFor(0.5f);
    }

    /// <summary>Runs frames until cond holds; fails the test when it does not within the time.</summary>
    public static void Until(Func<bool> cond, string what, double seconds = 30)
    {
        // The failure message carries the whole screen dump, to show what was there instead.
        Assert.True(StandIn.RunUntil(cond, seconds), "timed out waiting for " + what + " on\n" + UnityEngine.UI.StandInConsole.Screen());
    }

    /// <summary>Runs run on a system whose culture writes decimals with a comma, then restores the culture.</summary>
    public static void CommaDecimals(Action run)
    {
        var was = System.Globalization.CultureInfo.CurrentCulture;
        // de-DE writes 0.5 as "0,5".
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            run();
        }
        finally
        {
            // Restored even when run fails an assert, so later tests keep the usual culture.
            System.Globalization.CultureInfo.CurrentCulture = was;
        }
    }

    public static bool Shows(string text)
    {
        // A plain substring test on the whole dump: "Choice1" would also match a longer name that
        // contains it.
        return UnityEngine.UI.StandInConsole.Screen().Contains(text);
    }

    /// <summary>Clicks as the console's `click` (name, path or label [N]) once the control is there.</summary>
    public static void Click(string name)
    {
        // Half a second of frames before and after, so a control that is still appearing or
        // closing does not decide the click.
        StandIn.RunFor(0.5f);
        Until(() => UnityEngine.UI.StandInConsole.Click(name), "the button " + name);
        StandIn.RunFor(0.5f);
    }
}

/// <summary>
/// What the game and the in-process server (on its own threads) print while it is alive, written and read under one lock.
/// </summary>
public sealed class Printed : TextWriter
{
    readonly StringBuilder m_text = new StringBuilder();
    /// <summary>
    /// The writer replaced at construction; nested instances have to be disposed in reverse order,
    /// or a stale writer is put back.
    /// </summary>
    readonly TextWriter m_was = Console.Out;

    public Printed()
    {
        Console.SetOut(this);
    }

    public override Encoding Encoding
    {
        get { return Encoding.UTF8; }
    }

    public override void Write(char value)
    {
        lock (m_text) m_text.Append(value);
    }

    public override void Write(string value)
    {
        lock (m_text) m_text.Append(value);
    }

    /// <summary>
    /// These overloads plus Write(char) catch what the other TextWriter writes pass down to them.
    /// </summary>
    public override void Write(char[] buffer, int index, int count)
    {
        lock (m_text) m_text.Append(buffer, index, count);
    }

    public override string ToString()
    {
        lock (m_text) return m_text.ToString();
    }

    protected override void Dispose(bool disposing)
    {
        Console.SetOut(m_was);
        base.Dispose(disposing);
    }
}
