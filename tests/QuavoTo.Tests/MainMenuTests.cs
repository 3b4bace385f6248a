/*
 * Each test starts from the main menu through Game.ToMenu and then clicks its way through the
 * menu's screens: play, new game with its confirmation, the settings sub-screen, the top, search,
 * drama and episode pages, the episode settings and the language choice. InGame and HasSave are
 * the conditions that most tests wait on, and both are tied to episode 1. One test builds a
 * soft-mask scroll on its own without starting the game. Private fields of ScrollSlider are read
 * by reflection, so that banner positions can be checked by number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuavoTo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainMenuTests
{
    /// <summary>
    /// The null check comes first because &amp;&amp; stops there, and LoadedSaveData is only read
    /// for its EpisodeId once a save is loaded.
    /// </summary>
    static bool InGame()
    {
        return GlobalSceneManager.Instance.IsCurrentScene("GameScene") && GameManager.Instance.LoadedSaveData != null
            && GameManager.Instance.LoadedSaveData.EpisodeId == 1;
    }

    static bool HasSave()
    {
        // Asks GameManager about the save with the arguments 1, 1, 1 as they stand; the tests
        // expect one to exist after ToMenu and none after a confirmed reset.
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
        // Cancel closes the question without touching the save and without leaving the main scene.
        Game.Click("cancel");
        Assert.False(Game.Shows("Reset this episode's progress?"));
        Assert.True(HasSave() && GlobalSceneManager.Instance.IsMainScene());

        Game.Click("BtnNewGame");
        // StandInConsole.Click returns whether it found the button, so a missing ok fails right
        // here instead of turning into a wait that times out.
        Assert.True(StandInConsole.Click("ok"));
        // The reset is awaited before InGame, and InGame in turn needs a loaded save again.
        Game.Until(() => !HasSave(), "the reset of the save");
        Game.Until(InGame, "the first episode after the reset");
    }

    [Fact]
    public void NewGameWithoutASavePlaysOnceConfirmed()
    {
        Game.ToMenu();
        // With no save left, New Game has nothing to reset, but ok must still start the episode.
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
        // The big-text choice sets a static flag, and the story's context Text already has
        // bigFontSize before anything is saved.
        Assert.True(GameTextUI.useBigFont);
        Assert.Equal(GameTextUI.bigFontSize, Object.FindObjectsOfType<Text>().First(t => t.name == "context").fontSize);
        Game.Click("BtnSaveSettings");
        Assert.Equal("Mika", UserDataManager.Instance.UserLocal.DefaultName);
        Assert.True(Game.Shows("BtnPlay") && Game.Shows("Label [Text] \"Ruby\""));
        Game.Click("BtnGoSettings");
        // Saving an empty nickname leaves the earlier Mika in place instead of clearing it.
        Assert.True(StandInConsole.Type("InpNickName", ""));
        Game.Click("BtnSaveSettings");
        Assert.Equal("Mika", UserDataManager.Instance.UserLocal.DefaultName);

        Game.Click("TglBgm");
        Game.Click("TglBgm");
        Assert.Equal(0f, AudioManager.GetVolume("MainMenuBGM", AudioGroup.GroupType.BGM));

        // Add ticket opens the shop on its ticket tab; closing it returns to the menu with no shop
        // toggle left on screen.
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
        // Banners 100 wide: five sit in order around the current one; of two, a swipe keeps the shown one and brings its neighbour.
        var slider = Object.FindObjectOfType<ScrollSlider>();
        // ScrollItem and m_itemList are private. The template's width is set to 100 before any
        // load so that positions come out in hundreds, and the list object is read after each
        // load.
        var field = BindingFlags.NonPublic | BindingFlags.Instance;
        ((GameObject)typeof(ScrollSlider).GetField("ScrollItem", field).GetValue(slider)).GetComponent<RectTransform>().sizeDelta = new Vector2(100, 50);
        var banners = (List<GameObject>)typeof(ScrollSlider).GetField("m_itemList", field).GetValue(slider);
        // One real banner from a top group with DisplayType 1 is reused to build lists of any
        // length.
        var banner = MasterDataManager.Instance.TopDramaList.First(g => g.DisplayType == 1).BannerList[0];
        // Loads count copies of that banner and returns each item's local x in list order.
        float[] Load(int count)
        {
            slider.LoadBanners(new DramaGroupData { Name = "QUAVOTO_TITLE", DisplayType = 1, BannerList = Enumerable.Repeat(banner, count).ToList() });
            return banners.Select(b => b.transform.localPosition.x).ToArray();
        }
        // Positions are read right after the swipe and before the half second that lets the motion
        // run, so they show where each item was sent.
        float[] Swipe(float dx)
        {
            Assert.True(StandInConsole.Swipe("Slider", dx));
            float[] xs = banners.Select(b => b.transform.localPosition.x).ToArray();
            StandIn.RunFor(0.5f);
            return xs;
        }
        // Of five items, items 1 and 2 sit to the right at 100 and 200, and items 3 and 4 wrap to
        // the left at -200 and -100.
        Assert.Equal(new[] { 0f, 100f, 200f, -200f, -100f }, Load(5));
        Assert.Equal(new[] { 0f, 100f }, Load(2));
        Assert.Equal(new[] { 0f, 100f }, Swipe(-300));
        Assert.Equal(new[] { -100f, 0f }, Swipe(300));
        // This swipe only sets up the state that the next one is checked from; its positions are
        // not asserted.
        Swipe(-300);
        Assert.Equal(new[] { 100f, 0f }, Swipe(-300));
        Game.Click("BtnOnBack");
        Game.Until(() => Game.Shows("BtnOpenSearch"), "the menu");

        Game.Click("BtnOpenSearch");
        Game.Until(() => Game.Shows("No results"), "the empty search");
        lock (System.Console.Out)
        {
            // The server stand-in prints each request before it answers: the search for winter stays under way while sea is typed.
            Assert.True(StandInConsole.Type("InpKeyword", "winter"));
            StandIn.RunFor(0.5f);
            Assert.True(StandInConsole.Type("InpKeyword", "sea"));
            StandIn.RunFor(0.5f);
        }
        // Only the sea results are expected, so when both searches are answered, the earlier
        // winter answer must not replace them.
        Game.Until(() => Game.Shows("A Morning by the Sea"), "the drama found");
        Game.Click("A Morning by the Sea");
        Game.Until(() => Game.Shows("Title [Text] \"A Morning by the Sea\"") && Game.Shows("BtnOnEpisode"), "the drama page");
        // A 300 swipe on the drama page returns to the page it was opened from, here the search
        // with its keyword field.
        Assert.True(StandInConsole.Swipe("ProductPageWindow(Clone)", 300));
        Game.Until(() => Game.Shows("InpKeyword") && !Game.Shows("BtnOnEpisode"), "the search again");
        Assert.True(StandInConsole.Type("InpKeyword", "winter"));
        // Typing winter now gives no results and also clears the earlier hit.
        Game.Until(() => Game.Shows("No results") && !Game.Shows("A Morning by the Sea"), "no results");
        Game.Click("BtnOnBack");
        Game.Until(() => Game.Shows("BtnOpenDramaPage [Button] \"Drama\"") && !Game.Shows("InpKeyword"), "the menu");

        Game.Click("BtnOpenDramaPage");
        Game.Click("BtnOnEpisode");
        Game.Until(() => Game.Shows("Title [Text] \"Episode 1 : Chapter 1\""), "the episode page");
        // Each 300 swipe goes back one page: episode to drama, then drama to the menu.
        Assert.True(StandInConsole.Swipe("EpisodePageWindow(Clone)", 300));
        Game.Until(() => Game.Shows("BtnOnEpisode"), "the drama page again");
        Assert.True(StandInConsole.Swipe("ProductPageWindow(Clone)", 300));
        Game.Until(() => !Game.Shows("BtnOnEpisode") && Game.Shows("BtnPlay [Button] \"Play\""), "the menu");
        Game.Click("BtnOpenDramaPage");
        Game.Click("BtnOnEpisode");
        // Play on the episode page starts the same episode that the menu's Play starts.
        Game.Click("BtnOnPlay");
        Game.Until(InGame, "the episode from its page");
    }

    [Fact]
    public void SoftMaskScrollFadesEveryGraphicOfItsContent()
    {
        // The scroll is built by hand with Content, an Image item and a Text under it, without the
        // game being started.
        Game.Begin(start: false);
        var scroll = new GameObject("Scroll").AddComponent<ScrollRect>();
        scroll.content = scroll.transform.AddChildGameObjectComponent<RectTransform>("Content");
        Image item = scroll.content.AddChildGameObjectComponent<Image>("Item");
        Text label = item.transform.AddChildGameObjectComponent<Text>("Label");
        VerticalSoftMaskScrollRect.Create(scroll);
        Assert.NotNull(label.material);
        // After Create, the Text nested in the item has the same material instance as its parent
        // Image, not one of its own.
        Assert.Same(label.material, item.material);
    }

    [Fact]
    public void EpisodePageResetClearsTheSaveAndDeleteRemovesTheData()
    {
        Game.ToMenu();
        Game.Click("BtnOpenDramaPage");
        Game.Click("BtnOnEpisode");
        Game.Click("BtnOnSetting");
        Game.Until(() => Game.Shows("\"Reset episode\"") && Game.Shows("\"Delete data\""), "the episode settings");

        // Each action is first cancelled, which must leave the save in place, and then confirmed.
        Game.Click("Reset episode");
        Game.Click("cancel");
        Assert.True(HasSave());
        Game.Click("Reset episode");
        Game.Click("ok");
        Game.Until(() => !HasSave(), "the reset");
        // After a reset, the panel (BtnHide) stays open but no longer offers Reset episode.
        Game.Until(() => Game.Shows("BtnHide") && !Game.Shows("\"Reset episode\""), "the episode settings without a reset");

        Game.Click("Delete data");
        Game.Click("ok");
        // ExistAssets for the package name turns false once the data is deleted, and the Delete
        // entry then leaves the panel.
        Game.Until(() => !GameManager.ExistAssets("jp.quavoto.drama"), "the data deleted");
        Game.Until(() => Game.Shows("BtnHide") && !Game.Shows("\"Delete data\""), "the episode settings without a delete");
    }

    [Fact]
    public void SettingModalChangesTheLanguageOfTheMenu()
    {
        Game.ToMenu();
        Game.Click("BtnOpenSetting");
        Game.Until(() => Game.Shows("\"Contact\""), "the setting modal");
        // The setting modal offers no Debug Options here.
        Assert.False(Game.Shows("Debug Options"));
        Game.Click("User settings");
        Game.Until(() => Game.Shows("\"ID : "), "the user id");
        Game.Click("BtnHide");
        Game.Until(() => Game.Shows("\"Language\""), "the setting modal again");
        Game.Click("Language");
        Game.Until(() => Game.Shows("日本語"), "the language list");
        Game.Click("日本語");
        // Choosing a language sends the game back through the login scene, which logs in again and
        // returns to the episode in the new language.
        Game.Until(() => GlobalSceneManager.Instance.IsCurrentScene("LoginScene"), "the login scene");
        Game.Until(() => GlobalSceneManager.Instance.IsCurrentScene("GameScene") && Game.Shows("A quiet morning."), "the login done and the episode again");
        Assert.Equal("ja", MasterDataManager.Instance.CurrentLanguage.isoName);
        Game.Click("BtnOnHome");
        Game.Until(() => Game.Shows("BtnOpenTop"), "the menu");
        Game.Click("BtnOpenTop");
        Game.Click("BtnOnBack");
        // The menu's labels are checked after a round trip through the top page, and they must
        // read in Japanese.
        Game.Until(() => Game.Shows("BtnPlay [Button] \"プレイ\"") && Game.Shows("BtnOpenSetting [Button] \"オプション\""), "the menu in Japanese");
    }
}
