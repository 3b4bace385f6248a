using System;
using System.IO;
using QuavoTo;
using UnityEngine;
using Xunit;

public class LoginTests
{
    static void FirstLogin()
    {
        Game.Begin();
        Game.Until(() => Game.Shows("BtnSelect"), "the language choice");
        Game.Click("BtnSelect");
        Game.Until(() => GameManager.Instance.LoadedSaveData != null && GlobalSceneManager.Instance.IsCurrentScene("GameScene"), "the first episode");
    }

    [Fact]
    public void FirstStartChoosesALanguageLogsInAndStartsTheFirstEpisode()
    {
        FirstLogin();
        Assert.Equal(1, GameManager.Instance.LoadedSaveData.EpisodeId);
        Assert.Equal("jp.quavoto.drama", GameManager.Instance.LoadedDramaData.PackageName);
        Assert.Equal("Choose your language", MasterDataManager.Instance.I18N("CHOOSE_LANGUAGE"));
    }

    [Fact]
    public void SecondStartSkipsTheLanguageChoiceAndReadsTextsFromTheCache()
    {
        FirstLogin();
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            StandIn.Reset();
            StandIn.RealTime = false;
            Program.Start();
            Game.Until(() => GameManager.Instance.LoadedSaveData != null && GlobalSceneManager.Instance.IsCurrentScene("GameScene"), "the first episode");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.DoesNotContain("Choose your language", log.ToString());
        Assert.Contains("010001", log.ToString());
        Assert.DoesNotContain("070002", log.ToString());
    }

    [Fact]
    public void WithTheServerDownTheGameShowsItsErrorAndTriesAgain()
    {
        Game.Begin(start: false);
        var server = Environment.GetEnvironmentVariable("QUAVOTO_SERVER");
        Environment.SetEnvironmentVariable("QUAVOTO_SERVER", "http://127.0.0.1:9");
        try
        {
            Program.Start();
            Game.Until(() => Game.Shows("ok [Button]"), "the error message");
        }
        finally
        {
            Environment.SetEnvironmentVariable("QUAVOTO_SERVER", server);
        }
        Game.Click("ok");
        Game.Until(() => Game.Shows("BtnSelect"), "the language choice after the retry");
    }
}
