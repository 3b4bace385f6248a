/*
 * Drives the game's start-up through the Game helper and the StandIn runtime in three ways: a
 * first start, a restart after a first login, and a start whose server address cannot be reached.
 * Each test waits with Game.Until on a condition and a label for what it waits for, then asserts
 * on manager state or on text that Printed kept.
 */
using System;
using QuavoTo;
using UnityEngine;
using Xunit;

public class LoginTests
{
    [Fact]
    public void FirstStartChoosesALanguageLogsInAndStartsTheFirstEpisode()
    {
        Game.Login();
        Assert.Equal(1, GameManager.Instance.LoadedSaveData.EpisodeId);
        Assert.Equal("jp.quavoto.drama", GameManager.Instance.LoadedDramaData.PackageName);
        Assert.Equal("Choose your language", MasterDataManager.Instance.I18N("CHOOSE_LANGUAGE"));
    }

    [Fact]
    public void SecondStartSkipsTheLanguageChoiceAndReadsTextsFromTheCache()
    {
        Game.Login();
        // Output is kept only from here, so the checks below see the restart alone and none of the
        // first login's text.
        using (var log = new Printed())
        {
            StandIn.Reset();
            StandIn.RealTime = false;
            Program.Start();
            Game.Until(() => GameManager.Instance.LoadedSaveData != null && GlobalSceneManager.Instance.IsCurrentScene("GameScene"), "the first episode");
            Assert.DoesNotContain("Choose your language", log.ToString());
            Assert.Contains("010001", log.ToString());
            Assert.DoesNotContain("070002", log.ToString());
        }
    }

    [Fact]
    public void WithTheServerDownTheGameShowsItsErrorAndTriesAgain()
    {
        Game.Begin(start: false);
        var server = Environment.GetEnvironmentVariable("QUAVOTO_SERVER");
        // The login's first requests go to an address that cannot answer, which makes the game
        // show its error with an ok button.
        Environment.SetEnvironmentVariable("QUAVOTO_SERVER", "http://127.0.0.1:9");
        Program.Start();
        Game.Until(() => Game.Shows("ok [Button]"), "the error message");
        // The address is put back before ok is clicked, so the retry that ok triggers can reach
        // the server and go on to the language choice.
        Environment.SetEnvironmentVariable("QUAVOTO_SERVER", server);
        Game.Click("ok");
        Game.Until(() => Game.Shows("BtnSelect"), "the language choice after the retry");
        UnityEngine.Object.FindObjectOfType<LoginScreen>().HideLoading();
    }
}
