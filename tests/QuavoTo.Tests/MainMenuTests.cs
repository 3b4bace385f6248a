using System.Linq;
using QuavoTo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainMenuTests
{
    static bool InGame()
    {
        return GlobalSceneManager.Instance.IsCurrentScene("GameScene") && GameManager.Instance.LoadedSaveData != null
            && GameManager.Instance.LoadedSaveData.EpisodeId == 1;
    }

    static bool HasSave()
    {
        return GameManager.Instance.ExistsSaveData(1, 1, 1);
    }

    [Fact]
    public void MenuPlayStartsTheFirstEpisode()
    {
        Game.ToMenu();
        Assert.True(Game.Shows("BtnNewGame [Button] \"New Game\"") && Game.Shows("Label [Text] \"Ruby\""));
        Game.Click("BtnPlay");
        Game.Until(InGame, "the first episode from the menu");
    }

    [Fact]
    public void NewGameResetsOnlyWhenConfirmedThenPlays()
    {
        Game.ToMenu();
        Game.Click("BtnNewGame");
        Assert.True(Game.Shows("Reset this episode's progress?"));
        Game.Click("cancel");
        Assert.False(Game.Shows("Reset this episode's progress?"));
        Assert.True(HasSave() && GlobalSceneManager.Instance.IsMainScene());

        Game.Click("BtnNewGame");
        Assert.True(StandInConsole.Click("ok"));
        Game.Until(() => !HasSave(), "the reset of the save");
        Game.Until(InGame, "the first episode after the reset");
    }

    [Fact]
    public void NewGameWithoutASavePlaysOnceConfirmed()
    {
        Game.ToMenu();
        GameManager.Instance.DeleteSaveData(1, 1);
        Game.Click("BtnNewGame");
        Game.Click("ok");
        Game.Until(InGame, "the first episode");
    }

    [Fact]
    public void SettingsSubScreenSavesNameAndTextSizeAndMenuButtonsAct()
    {
        Game.ToMenu();
        Game.Click("BtnGoSettings");
        Assert.False(Game.Shows("Label [Text] \"Ruby\""));
        Assert.True(StandInConsole.Type("InpNickName", "Mika"));
        Game.Click("BtnTextBig");
        Assert.True(GameTextUI.useBigFont);
        Assert.Equal(GameTextUI.bigFontSize, Object.FindObjectsOfType<Text>().First(t => t.name == "context").fontSize);
        Game.Click("BtnSaveSettings");
        Assert.Equal("Mika", UserDataManager.Instance.UserLocal.DefaultName);
        Assert.True(Game.Shows("BtnPlay") && Game.Shows("Label [Text] \"Ruby\""));
        Game.Click("BtnGoSettings");
        Assert.True(StandInConsole.Type("InpNickName", ""));
        Game.Click("BtnSaveSettings");
        Assert.Equal("Mika", UserDataManager.Instance.UserLocal.DefaultName);

        Game.Click("TglBgm");
        Game.Click("TglBgm");
        Assert.Equal(0f, AudioManager.GetVolume("MainMenuBGM", AudioGroup.GroupType.BGM));

        Game.Click("BtnAddTicket");
        Game.Until(() => Game.Shows("ticketsToggle [Toggle] on"), "the shop on its ticket tab");
        Game.Click("BtnClose");
        Assert.True(Game.Shows("BtnPlay [Button] \"Play\"") && !Game.Shows("ticketsToggle"));
    }

    [Fact]
    public void MenuOpensTheTopSearchDramaAndEpisodePagesAndComesBack()
    {
        Game.ToMenu();
        Game.Click("BtnOpenTop");
        Game.Until(() => Game.Shows("Title [Text] \"QuavoTo\"") && Game.Shows("BtnonClick"), "the top page's dramas");
        Game.Click("BtnOnBack");
        Game.Until(() => Game.Shows("BtnOpenSearch"), "the menu");

        Game.Click("BtnOpenSearch");
        Game.Until(() => Game.Shows("No results"), "the empty search");
        Assert.True(StandInConsole.Type("InpKeyword", "sea"));
        Game.Until(() => Game.Shows("A Morning by the Sea"), "the drama found");
        Game.Click("A Morning by the Sea");
        Game.Until(() => Game.Shows("Title [Text] \"A Morning by the Sea\"") && Game.Shows("BtnOnEpisode"), "the drama page");
        Assert.True(StandInConsole.Swipe("ProductPageWindow(Clone)", 300));
        Game.Until(() => Game.Shows("InpKeyword") && !Game.Shows("BtnOnEpisode"), "the search again");
        Assert.True(StandInConsole.Type("InpKeyword", "winter"));
        Game.Until(() => Game.Shows("No results") && !Game.Shows("A Morning by the Sea"), "no results");
        Game.Click("BtnOnBack");
        Game.Until(() => Game.Shows("BtnOpenDramaPage [Button] \"Drama\"") && !Game.Shows("InpKeyword"), "the menu");

        Game.Click("BtnOpenDramaPage");
        Game.Click("BtnOnEpisode");
        Game.Until(() => Game.Shows("Title [Text] \"Episode 1 : Chapter 1\""), "the episode page");
        Assert.True(StandInConsole.Swipe("EpisodePageWindow(Clone)", 300));
        Game.Until(() => Game.Shows("BtnOnEpisode"), "the drama page again");
        Assert.True(StandInConsole.Swipe("ProductPageWindow(Clone)", 300));
        Game.Until(() => !Game.Shows("BtnOnEpisode") && Game.Shows("BtnPlay [Button] \"Play\""), "the menu");
        Game.Click("BtnOpenDramaPage");
        Game.Click("BtnOnEpisode");
        Game.Click("BtnOnPlay");
        Game.Until(InGame, "the episode from its page");
    }

    [Fact]
    public void EpisodePageResetClearsTheSaveAndDeleteRemovesTheData()
    {
        Game.ToMenu();
        Game.Click("BtnOpenDramaPage");
        Game.Click("BtnOnEpisode");
        Game.Click("BtnOnSetting");
        Game.Until(() => Game.Shows("\"Reset episode\"") && Game.Shows("\"Delete data\""), "the episode settings");

        Game.Click("Reset episode");
        Game.Click("cancel");
        Assert.True(HasSave());
        Game.Click("Reset episode");
        Game.Click("ok");
        Game.Until(() => !HasSave(), "the reset");
        Game.Until(() => Game.Shows("BtnHide") && !Game.Shows("\"Reset episode\""), "the episode settings without a reset");

        Game.Click("Delete data");
        Game.Click("ok");
        Game.Until(() => !GameManager.ExistAssets("jp.quavoto.drama"), "the data deleted");
        Game.Until(() => Game.Shows("BtnHide") && !Game.Shows("\"Delete data\""), "the episode settings without a delete");
    }

    [Fact]
    public void SettingModalChangesTheLanguageOfTheMenu()
    {
        Game.ToMenu();
        Game.Click("BtnOpenSetting");
        Game.Until(() => Game.Shows("\"Contact\""), "the setting modal");
        Assert.False(Game.Shows("Debug Options"));
        Game.Click("User settings");
        Game.Until(() => Game.Shows("\"ID : "), "the user id");
        Game.Click("BtnHide");
        Game.Until(() => Game.Shows("\"Language\""), "the setting modal again");
        Game.Click("Language");
        Game.Until(() => Game.Shows("日本語"), "the language list");
        Game.Click("日本語");
        Game.Until(() => GlobalSceneManager.Instance.IsCurrentScene("LoginScene"), "the login scene");
        Game.Until(() => GlobalSceneManager.Instance.IsCurrentScene("GameScene") && Game.Shows("A quiet morning."), "the login done and the episode again");
        Assert.Equal("ja", MasterDataManager.Instance.CurrentLanguage.isoName);
        Game.Click("BtnOnHome");
        Game.Until(() => Game.Shows("BtnOpenTop"), "the menu");
        Game.Click("BtnOpenTop");
        Game.Click("BtnOnBack");
        Game.Until(() => Game.Shows("BtnPlay [Button] \"プレイ\"") && Game.Shows("BtnOpenSetting [Button] \"オプション\""), "the menu in Japanese");
    }
}
