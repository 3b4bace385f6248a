/*
 * Drives the game through Game's clicks, taps and frame steps and checks one in-game control per
 * test. Each test first logs a new player into chapter 1, through Play or Game.Login. It then
 * clicks named objects and waits with Game.Until for a line, an object or printed output, before
 * asserting on GameUIManager, GameManager, audio or saved data. Text reads the text box directly,
 * so an empty string means the box is hidden. Tests that need the DEBUG menu log in with a debug
 * build.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using QuavoTo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The player's controls around a running episode (chapter 1 of the game-server stand-in's drama): auto, fast-forward,
/// backlog, pause, nickname, the in-game menu and settings, reset, chapter list and command list.
/// </summary>
public class InGameTests
{
    /// <summary>
    /// Chapter 1's first three lines, in order; the second shows the nickname, so it reads this way
    /// only for the name Play logs in with.
    /// </summary>
    const string Line1 = "A quiet morning. Sunlight comes in through the curtains.";
    const string Line2 = "Good morning, Mika! You are up early today.";
    const string Line3 = "I was thinking we could go to the sea. What do you say?";

    // A new player, past the language choice and the nickname input, at chapter 1's first line.
    static void Play(bool debugBuild = false)
    {
        // Logging in with a name answers the nickname input, so the game goes straight on to the
        // episode; the wait covers loading until the first line is on screen.
        Game.Login(debugBuild, name: "Mika");
        Game.Until(() => Text().Contains(Line1), "the first line");
    }

    // The line the text box shows ("" while it is hidden).
    static string Text()
    {
        GameTextUI box = GameUIManager.Instance.GameText;
        // Checks activeInHierarchy and not only the box's own flag, so a box hidden through any
        // parent also reads as empty.
        return box != null && box.gameObject.activeInHierarchy ? box.context.text : "";
    }

    // Runs action, then frames until the game or the server stand-in (it answers on its own thread) prints expected.
    static void Prints(string expected, Action action)
    {
        // The capture opens before the action runs, so output printed at once, or soon after from
        // the server's own thread, is caught; disposing it ends the capture even when the wait
        // throws.
        using (var printed = new Printed())
        {
            action();
            Game.Until(() => printed.ToString().Contains(expected), expected);
        }
    }

    [Fact]
    public void AutoGoesOnWithoutTapsAndStopsOnATapAndAtAChoice()
    {
        Play();
        int accelerate = 0, stops = 0;
        // Counting the events lets the test tell that turning auto on raised exactly one
        // accelerate event and that the tap raised at least one stop.
        GameUIManager.Instance.OnDramaAccelerate.AddListener(() => accelerate++);
        GameUIManager.Instance.OnDramaAccelerateStops.AddListener(() => stops++);
        Game.Click("TogOnAutoMode");
        Assert.Equal(1, accelerate);
        // The menu button is hidden while auto runs.
        Assert.False(Game.Shows("BtnOnMenu"));
        Game.Until(() => Text().Contains(Line2), "auto to go on to the next line");

        // The tap moves to the third line and also stops auto: the toggle reads off, and after
        // eight seconds the text is still the third line.
        Game.Tap();
        Assert.True(stops > 0);
        Assert.Contains("TogOnAutoMode [Toggle] off", StandInConsole.Screen());
        StandIn.RunFor(8f);
        Assert.Contains(Line3, Text());

        // Auto turned on again runs to the choice and switches itself off there; eight more
        // seconds show the choice waits, with the menu button back.
        Game.Click("TogOnAutoMode");
        Game.Until(() => Game.Shows("Choice1"), "the choice");
        StandIn.RunFor(8f);
        Assert.True(Game.Shows("Choice1") && Game.Shows("BtnOnMenu"));
        Assert.Contains("TogOnAutoMode [Toggle] off", StandInConsole.Screen());
    }

    [Fact]
    public void FastForwardSkipsToTheChoiceAndOneClickSkipsOnAfterIt()
    {
        Play();
        // Fast-forward runs without taps until the choice, where its toggle turns itself off.
        Game.Click("TogOnFastFoward");
        Game.Until(() => Game.Shows("Choice1"), "the choice");
        Assert.Contains("TogOnFastFoward [Toggle] off", StandInConsole.Screen());

        Game.Click("Choice1");
        Game.Until(() => Text().Contains("Really? Then let's hurry!"), "the chosen branch");
        // One click after the choice is enough to reach the chapter end; the wait passes 5 as its
        // limit, and a fade image at full alpha shows the screen faded out.
        Game.Click("TogOnFastFoward");
        Game.Until(() => Game.Shows("Chapter complete"), "the lines after the choice to the chapter end", 5);
        Assert.Equal(1f, UnityEngine.Object.FindObjectOfType<FadeScreenUI>().fimage.color.a);
    }

    [Fact]
    public void BacklogListsTheLinesReadWithSpeakersAndTheNickname()
    {
        Play();
        // Two taps reach the third line; the backlog holds only lines already passed, so the third
        // line on screen is not in it.
        Game.Tap();
        Game.Until(() => Text().Contains(Line2), "the second line");
        Game.Tap();
        Game.Until(() => Text().Contains(Line3), "the third line");

        Game.Click("BtnOnStory");
        // Only texts whose parent is a Line row are read, with double spaces collapsed and ends
        // trimmed, so speaker and line compare as one string; the narration line has no speaker.
        var lines = UnityEngine.Object.FindObjectOfType<ModalScrolledText>().GetComponentsInChildren<Text>()
            .Where(t => t.transform.parent.name.StartsWith("Line")).Select(t => t.text.Replace("  ", " ").Trim()).ToList();
        Assert.Equal(new[] { Line1, "Aoi: " + Line2 }, lines);

        // Closing the backlog returns to the same line, so the next tap reaches the choice.
        Game.Click("BtnClose");
        Game.Tap();
        Game.Until(() => Game.Shows("Choice1"), "the choice after the third line");
    }

    [Fact]
    public void PauseHidesTheTextBoxUntilATapThatDoesNotAdvance()
    {
        Play();
        Game.Click("BtnOnPause");
        Assert.True(GameUIManager.Instance.Paused);
        Assert.False(Game.Shows(Line1));

        // The first tap only unpauses and leaves the first line shown; only the second tap
        // advances.
        Game.Tap();
        Assert.False(GameUIManager.Instance.Paused);
        Assert.Contains(Line1, Text());
        Game.Tap();
        Game.Until(() => Text().Contains(Line2), "the next line");
    }

    [Fact]
    public void NicknameInputRefusesABadNameWithTheGameMessageAndSavesAGoodOne()
    {
        // Without a name, the login stops at the nickname input.
        Game.Login(name: null);
        // An empty name is refused with the game's message, and no story line is shown yet.
        Assert.True(StandInConsole.Type("m_inputField", ""));
        Game.Click("BtnOnOk");
        Game.Until(() => Game.Shows("Please enter a valid name."), "the game's message");
        Assert.Equal("", Text());
        Game.Click("ok");

        Game.Until(() => Game.Shows("m_inputField"), "the nickname input again");
        Assert.True(StandInConsole.Type("m_inputField", "Mika"));
        // Saving a good name makes this code appear in the output; Prints waits for it before the
        // story begins.
        Prints("050015", () => Game.Click("BtnOnOk"));
        Game.Until(() => Text().Contains(Line1), "the first line");
        Game.Tap();
        Game.Until(() => Text().Contains(Line2), "the line with the nickname");

        // The rename through the menu must change the nickname line; it is looked for in the
        // history and the shown text together, since the line may be in either once the menus
        // close.
        Game.Click("BtnOnMenu");
        Game.Click("User settings");
        Game.Click("Name");
        Assert.True(StandInConsole.Type("m_inputField", "Ren"));
        Game.Click("BtnOnOk");
        Game.Click("BtnHide");
        Assert.Contains("Good morning, Ren!", GameManager.Instance.GetHistoryLog() + Text());
    }

    [Fact]
    public void SettingsChangeAndKeepVolumesOpacityAndAutoSpeedAndHomeLeavesTheEpisode()
    {
        Play();
        Game.Click("BtnOnMenu");
        Game.Click("Settings");
        // Finds a slider of the settings modal by its object name.
        Slider Find(string name) => UnityEngine.Object.FindObjectOfType<InGameSettingsModal>().GetComponentsInChildren<Slider>().First(s => s.name == name);
        Find("BGMVolume").value = 0.3f;
        Find("VoiceVolume").value = 0.8f;
        Find("TextBackgroundAlpha").value = 0.2f;
        Find("AutoModeSpeed").value = 1f;
        // Each slider applies at once: the voice slider's 0.8 reads back as a volume of 2, while
        // the music, text background and auto speed keep the values set.
        Assert.Equal(0.3f, AudioManager.GetVolume(AudioGroup.GroupType.BGM), 3);
        Assert.Equal(2f, AudioManager.GetVolume(AudioGroup.GroupType.VOICE), 3);
        Assert.Equal(0.2f, GameUIManager.Instance.GameText.textbg.color.a, 3);
        Assert.Equal(1f, GameManager.Instance.AutoModeWaitMin, 3);
        Game.Click("BtnClose");

        // Reloading the local data from storage shows the values were saved, not only applied.
        UserDataManager.Instance.LoadUserLocalData();
        UserLocalData kept = UserDataManager.Instance.UserLocal;
        Assert.Equal(new[] { 0.3f, 2f, 0.2f, 1f }, new[] { kept.BGMVolume, kept.VoiceVolume, kept.DialogBoxAlpha, kept.AutoDialogSpeed });

        // The music, turned down, fades out from where it is when its whole group stops with a fade.
        AudioSource music = AudioManager.getChannel(AudioGroup.GroupType.BGM, "music").source;
        // Setting the channel to 0.5 first gives a known level, so one frame into the one-second
        // fade the volume must be below it while the music still plays.
        AudioManager.SetVolume("music", AudioGroup.GroupType.BGM, 0.5f);
        AudioManager.Stop(AudioGroup.GroupType.BGM, 1f);
        StandIn.Frame();
        Assert.True(music.isPlaying && music.volume < 0.5f, "volume " + music.volume);
        Game.Until(() => !music.isPlaying, "the music faded out");

        Game.Click("BtnOnMenu");
        // Instagram's icon tries the app, then after the server's app_open_timeout (1.5 s) the page, whatever the culture
        Game.CommaDecimals(() =>
        {
            using (var printed = new Printed())
            {
                Game.Click("OptIco(Clone) 3");
                StandIn.RunFor(1.5f);
                // The pattern needs the app URL opened before the web page, with any lines between
                // them.
                Assert.Matches("OpenURL instagram://.*\n(.*\n)*OpenURL https://www.instagram.com/", printed.ToString());
            }
        });
        Game.Click("Settings");
        // Home from the settings leaves the episode; the wait needs both the main scene and
        // GameManager no longer in game.
        Game.Click("BtnHome");
        Game.Until(() => GlobalSceneManager.Instance.IsCurrentScene("MainScene") && !GameManager.Instance.IsInGame, "the main menu");
    }

    [Fact]
    public void ALanguageChangeWhoseSaveFailsEndsItsLoadingWithTheNetworkError()
    {
        // A server of the test's own, with no added rules, lets the test shut it down partway
        // through.
        var server = Game.ServerWith(rules => { });
        Game.Login(server: server, name: "Mika");
        Game.Until(() => Text().Contains(Line1), "the first line");
        Game.Click("BtnOnMenu");
        Game.Click("User settings");
        Game.Click("Language");
        Game.Until(() => Game.Shows("m_dropdown"), "the language list");
        Assert.True(StandInConsole.Select("m_dropdown", 1));
        GameManager.Instance.LoadedSaveData.IsDirty = true; // as a pause leaves it
        // With the server gone before the select, the save that the dirty flag calls for has to
        // fail.
        server.Dispose();
        Game.Click("BtnSelect");
        Game.Until(() => Game.Shows("A network error occurred."), "the network error");
        // The failure must end the loading overlay and leave the language as it was.
        Assert.False(Game.Shows("Loading..."));
        Assert.Equal("en", MasterDataManager.Instance.CurrentLanguage.isoName);
    }

    [Fact]
    public void ResetEpisodeAsksThenRestartsAtTheFirstLine()
    {
        Play();
        // Three taps pass the three lines to reach the choice.
        Game.Tap();
        Game.Tap();
        Game.Tap();
        Game.Until(() => Game.Shows("Choice1"), "the choice");
        Game.Click("Choice1");
        Game.Until(() => Text().Contains("Really?"), "the chosen branch");

        Game.Click("BtnOnMenu");
        Game.Click("Reset episode");
        Assert.True(Game.Shows("Reset this episode's progress?"));
        // Confirming makes this code appear in the output before the episode restarts.
        Prints("050006", () => Game.Click("ok"));
        Game.Until(() => Text().Contains(Line1), "the first line again");
        // After the reset, the thread is at command 4, the history is empty and the nickname is
        // not asked for again.
        Assert.Equal(4, GameManager.Instance.ActiveThread.CommandId);
        Assert.Equal("", GameManager.Instance.GetHistoryLog());
        Assert.False(Game.Shows("m_inputField"));
    }

    [Fact]
    public void ChapterListJumpsToTheChosenChapter()
    {
        // The debug build gives the menu its DEBUG entry.
        Play(true);
        Game.Click("BtnOnMenu");
        Game.Click("DEBUG");
        Game.Click("CHAPTER CHANGE");
        Game.Click("Chapter 2");
        Game.Until(() => Text().Contains("Maybe next time we can go to the sea together."), "chapter 2's first line");
        Assert.Equal(2, GameManager.Instance.LoadedSaveData.ChapterId);
    }

    [Fact]
    public void CommandListResumesAtTheChosenCommand()
    {
        Play(true);
        Game.Click("BtnOnMenu");
        Game.Click("DEBUG");
        Game.Click("COMMAND LIST");
        // Jumping to command 9 shows the third line directly, and the skipped greeting never
        // enters the history.
        Game.Click("BtnonClick 9");
        Game.Until(() => Text().Contains(Line3), "the chosen command's line");
        Assert.Equal(9, GameManager.Instance.ActiveThread.CommandId);
        Assert.DoesNotContain("Good morning", GameManager.Instance.GetHistoryLog());
    }
}
