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

        Game.Click("TglBgm");
        Game.Click("TglBgm");
        Assert.Equal(0f, AudioManager.GetVolume("MainMenuBGM", AudioGroup.GroupType.BGM));

        Game.Click("BtnAddTicket");
        Game.Until(() => Game.Shows("ticketsToggle [Toggle] on"), "the shop on its ticket tab");
        Game.Click("BtnClose");
        Assert.True(Game.Shows("BtnPlay [Button] \"Play\"") && !Game.Shows("ticketsToggle"));
    }

    [Fact]
    public void SearchShowsMatchesOrNoResults()
    {
        Game.ToMenu();
        UIManager.ChangeScreen("Prefabs/Screens/SearchScreen");
        Game.Until(() => Game.Shows("No results"), "the empty search");
        Assert.True(StandInConsole.Type("InpKeyword", "morning"));
        Game.Until(() => GameObject.Find("SearchProductItem(Clone)") != null, "the drama found");
        Assert.False(Game.Shows("No results"));
        Assert.Equal("jp.quavoto.drama", MasterDataManager.Instance.DramaSearchResponseData.DramaList.Single().PackageName);

        Assert.True(StandInConsole.Type("InpKeyword", "winter"));
        Game.Until(() => Game.Shows("No results") && GameObject.Find("SearchProductItem(Clone)") == null, "no results");
    }

    [Fact]
    public void EpisodePageResetClearsTheSave()
    {
        Game.ToMenu();
        UIManager.OpenDramaPage(1);
        Game.Click("BtnOnEpisode");
        Game.Until(() => GameObject.Find("EpisodeDetailItem(Clone)") != null, "the episode page");
        Game.Click("BtnOnSetting");
        Game.Until(() => Game.Shows("\"Reset episode\""), "the episode settings");

        Game.Click("Reset episode");
        Game.Click("cancel");
        Assert.True(HasSave());
        Game.Click("Reset episode");
        Game.Click("ok");
        Game.Until(() => !HasSave(), "the reset");
        Game.Until(() => Game.Shows("BtnHide") && !Game.Shows("\"Reset episode\""), "the episode settings without a reset");
    }

    [Fact]
    public void SettingModalChangesTheLanguageAndReloadsLogin()
    {
        Game.ToMenu();
        UIManager.ShowModal(ModalName.MODAL_SETTING);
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
        Game.Until(() => GlobalSceneManager.Instance.IsCurrentScene("GameScene"), "the login done");
        Assert.Equal(2, UserDataManager.Instance.UserStatus.LanguageId);
        Assert.Equal("ja", MasterDataManager.Instance.CurrentLanguage.isoName);
        Assert.Equal("言語", MasterDataManager.Instance.I18N("SETTING_LANGUAGE"));
    }
}
