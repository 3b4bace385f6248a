/*
 * Drives the debug tools reached from the main menu's settings: a currency grant through the debug
 * modal, the tools' absence on a non-debug start, and cache deletion that makes the episode's
 * files get fetched again. Every test enters the settings through StartInSettings. What the server
 * prints is captured by m_out for the whole test and read back to see which requests arrived.
 */
using System;
using System.IO;
using System.Linq;
using QuavoTo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DebugTests : IDisposable
{
    // The game-server stand-in prints what it receives: keep it to read back.
    readonly Printed m_out = new Printed();

    /// <summary>
    /// xUnit disposes each test's instance after the test, so console output goes back to the
    /// writer that was current before m_out took it.
    /// </summary>
    public void Dispose()
    {
        m_out.Dispose();
    }

    // A first start (debug build or not) through the first episode's start, then the main menu and its settings
    // (the menu's Options button).
    static void StartInSettings(bool debugBuild)
    {
        Game.ToMenu(debugBuild);
        Game.Click("BtnOpenSetting");
        Game.Until(() => Game.Shows("Instagram"), "the settings");
    }

    [Fact]
    public void GrantThroughTheDebugModalUpdatesTheBalance()
    {
        StartInSettings(true);
        Game.Click("Debug Options");
        Game.Until(() => Game.Shows("Ruby付与"), "the debug modal");
        int rubies = UserDataManager.Instance.UserStatus.Ruby;

        // an empty amount cannot be sent
        Game.Click("Ruby付与");
        Assert.False(UnityEngine.UI.StandInConsole.Click("BtnOnOk"));
        Game.Click("BtnOnCancel");

        Game.Click("Ruby付与");
        Assert.True(UnityEngine.UI.StandInConsole.Type("m_inputField", "100"));
        Game.Click("BtnOnOk");
        // rubies was read before any grant, so a balance of 250 must reach exactly 350; the
        // cancelled empty attempt must have added nothing.
        Game.Until(() => UserDataManager.Instance.UserStatus.Ruby == rubies + 100, "the new balance");
        Assert.Contains("[012003 050001", m_out.ToString());
        // Only one printed line may carry that request, so the grant was sent once.
        Assert.Single(m_out.ToString().Split('\n'), l => l.Contains("[012003"));
        Game.Until(() => Game.Shows("NumText [Text] \"" + (rubies + 100) + "\""), "the header's balance");
    }

    [Fact]
    public void DebugOptionsStayHiddenWhenNotADebugBuild()
    {
        StartInSettings(false);
        Assert.False(Game.Shows("Debug Options"));
        Assert.False(DebugManager.Instance.ShowDebugInfo);

        // nor in the episode's menu
        Game.Click("BtnHide");
        Game.Click("BtnContinueGame");
        Game.Until(() => Game.Shows("BtnOnMenu"), "the episode");
        Game.Click("BtnOnMenu");
        Assert.True(Game.Shows("OptBtnIco(Clone)"));
        Assert.False(Game.Shows("\"DEBUG\""));
    }

    [Fact]
    public void DeletingTheCacheMakesTheNextEpisodeDownloadAgain()
    {
        StartInSettings(true);
        string cache = Application.temporaryCachePath;
        Assert.True(Directory.Exists(Path.Combine(cache, "assets")));
        Game.Click("Debug Options");
        Game.Until(() => Game.Shows("Delete Cache Files"), "the debug modal");
        Game.Click("Delete Cache Files");
        Game.Until(() => !Game.Shows("Loading..."), "the loading to close");
        // Passes when the cache folder is gone or left empty.
        Assert.False(Directory.Exists(cache) && Directory.EnumerateFileSystemEntries(cache).Any());

        // Output length before the restart, so the check below searches only what is printed
        // afterwards and not the earlier download.
        int before = m_out.ToString().Length;
        AppManager.Instance.StartLastEpisode();
        Game.Until(() => m_out.ToString().Substring(before).Contains("GET /files/jp.quavoto.drama/ep1/ch1.txt"), "the episode downloaded again");
        Game.Until(() => Directory.Exists(Path.Combine(cache, "assets")), "the cache filled again");
    }
}
