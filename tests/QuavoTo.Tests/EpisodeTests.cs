/*
 * Plays the served drama's first episode through the UI as a new player would: tapping through
 * lines, picking a choice, crossing chapter ends and the episode end, and restarting the game on
 * the same data folder to resume. Progress is read from GameManager's loaded save,
 * UserDataManager's status and the scene state, while TapUntil keeps tapping until a wanted line
 * is on screen. Every test starts from a fresh data folder through Game.Login or Game.Begin, so
 * saves written in one test never reach another.
 */
using System.Linq;
using QuavoTo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Playing the stand-in drama's episode: lines, a choice, branches, chapter and episode end, resume.</summary>
public class EpisodeTests
{
    // Taps (a tap may only finish the typewriter) until the text shows.
    static void TapUntil(string text)
    {
        // At most 20 taps, stopping as soon as the text shows; Game.Until then waits up to its 30
        // seconds of frames and fails with the screen if the text never appears.
        for (int i = 0; i < 20 && !Game.Shows(text); i++)
        {
            Game.Tap();
        }
        Game.Until(() => Game.Shows(text), text);
    }

    [Fact]
    public void ChapterOnePlaysThroughTapsAndAChoiceToTheChapterEndAndGoesOnToChapterTwo()
    {
        Game.Login();
        Game.Until(() => Game.Shows("A quiet morning."), "the first line");
        TapUntil("Good morning, Kai! You are up early today.");
        // Only the start of the speaker label is matched, since the console prints the name inside
        // quotes.
        Assert.True(Game.Shows("SpeakerName [Text] \"Aoi"));
        TapUntil("Choice2");
        Assert.True(Game.Shows("Choice1 [Button] \"Let's go to the sea!\""));
        Game.Click("Choice1");
        Game.Until(() => Game.Shows("Really? Then let's hurry!"), "the chosen block");
        // Picking Choice1 sets courage to 1 in the save's variables, and chapter 2 then opens on
        // the sea branch.
        Assert.Equal(1, GameManager.Instance.LoadedSaveData.Data.Variables["courage"]);
        TapUntil("I heard that. Count me in!");
        string scene = SceneStateManager.GetState().ToJson();
        // The whole scene JSON is the failure message, so a miss shows which nodes and sounds were
        // there.
        Assert.True(scene.Contains("\"Key\":\"Room\"") && scene.Contains("\"Key\":\"Aoi\"") && scene.Contains("chime.ogg"), scene);
        TapUntil("Chapter complete");
        Game.Click("BtnOnOK");
        Game.Until(() => Game.Shows("BtnContinue"), "the chapter end");
        Game.Click("BtnContinue");
        Game.Until(() => Game.Shows("The sea was wonderful, wasn't it?"), "chapter 2 on the sea branch");
        Assert.Equal(2, GameManager.Instance.LoadedSaveData.ChapterId);
        // The new chapter starts with an empty text history.
        Assert.Empty(GameManager.Instance.LoadedSaveData.HistoryTextIDs);
        Assert.Equal(4, UserDataManager.Instance.UserStatus.TicketNum);
    }

    [Fact]
    public void TheChapterModalsRestartAndOpenTheNextChapterWithoutALocalSave()
    {
        Game.Login();
        Game.Until(() => Game.Shows("A quiet morning."), "the first line");
        // The chapter modals take the drama and episode master data in one dictionary, reused by
        // all three modals below.
        var data = new System.Collections.Generic.Dictionary<string, object>
        {
            { "DramaMasterData", GameManager.Instance.LoadedDramaData },
            { "EpisodeMasterData", MasterDataManager.Instance.GetEpisodeMasterData(1) },
        };
        // Deleting the slot before each modal makes every path run without a local save of the
        // chapter.
        GameManager.Instance.DeleteSaveData(1, 1);
        GlobalSceneManager.ShowModal<ModalChapterEnd>(ModalName.MODAL_CHAPTER_END, data);
        Game.Click("BtnContinue");
        // No choice was made, so chapter 2 opens on the branch without courage.
        Game.Until(() => GameManager.Instance.LoadedSaveData.ChapterId == 2 && Game.Shows("Maybe next time"), "chapter 2 from the chapter end");

        GameManager.Instance.DeleteSaveData(1, 1);
        GlobalSceneManager.ShowModal<ModalChapterStart>(ModalName.MODAL_CHAPTER_START, data);
        Game.Click("BtnRestartChapter");
        // The restart asks for confirmation, answered through the ok control.
        Game.Click("ok");
        Game.Until(() => GameManager.Instance.LoadedSaveData.ChapterId == 1 && Game.Shows("A quiet morning."), "chapter 1 restarted");

        GameManager.Instance.DeleteSaveData(1, 1);
        GlobalSceneManager.ShowModal<ModalChapterStart>(ModalName.MODAL_CHAPTER_START, data);
        Game.Click("BtnContinue");
        Game.Until(() => GameManager.Instance.LoadedSaveData.ChapterId == 2 && Game.Shows("Maybe next time"), "chapter 2 from the chapter start");
    }

    [Fact]
    public void QuittingInAChoiceBlockResumesAtTheSavedLineWithTheSceneAndVariablesRebuilt()
    {
        Game.Login();
        Game.Until(() => Game.Shows("A quiet morning."), "the first line");
        TapUntil("Choice2");
        Game.Click("Choice2");
        Game.Until(() => Game.Shows("Oh... all right."), "the second block");
        // The save written inside the chosen block stores command 16, the line the restart must
        // resume at.
        Assert.Equal(16, GameManager.Instance.LoadSaveData(1, 1).CommandId);

        // quit and start again on the same data folder
        string data = StandIn.DataFolder;
        // Reset drops the player's objects; RealTime and DataFolder are then set as Game.Begin
        // sets them, but with the old folder, so Program.Start finds the save.
        StandIn.Reset();
        StandIn.RealTime = false;
        StandIn.DataFolder = data;
        Program.Start();
        Game.Until(() => Game.Shows("Oh... all right."), "the saved line");
        // The resumed line lies inside the chosen block, so the choice buttons are not offered
        // again.
        Assert.False(Game.Shows("Choice1"));
        // The Aoi node is back at x -200, so the character placement before the saved line was
        // rebuilt.
        Assert.Equal(-200f, CanvasManager.GetObjectPosScale("Aoi").Pos.x);
        // The history holds text ids 4, 8 and 9, the lines seen before the save.
        Assert.Equal(new[] { 4, 8, 9 }, GameManager.Instance.LoadedSaveData.HistoryTextIDs);
        TapUntil("Aoi looks out of the window for a long while.");
    }

    [Fact]
    public void TheLastChapterWaitsForItsSurveyToBeSentThenEndsTheEpisode()
    {
        // a saved start of chapter 2 before the first login
        Game.Begin();
        Game.Until(() => Game.Shows("BtnSelect"), "the language choice");
        // The chapter 2 save is written to the default slot before the language is chosen, so the
        // episode's first start plays chapter 2 instead of chapter 1.
        var save = new UserSaveData(GameManager.ToSaveDataPath(1, 1, GameManager.DEFAULT_SAVE_SLOT))
        {
            DramaId = 1, EpisodeId = 1, StoryId = 1, ChapterId = 2, CommandId = 1, SaveSlot = GameManager.DEFAULT_SAVE_SLOT,
        };
        GameManager.Instance.WriteData(save);
        Game.Click("BtnSelect");
        Game.Until(() => Game.Shows("m_inputField"), "the nickname");
        StandInConsole.Type("m_inputField", "Kai");
        Game.Click("BtnOnOk");
        Game.Until(() => Game.Shows("Maybe next time we can go to the sea together."), "chapter 2 without courage");
        TapUntil("That is the end of our little story. Thank you, Kai!");
        // A Printed of its own captures only what is printed while the survey is shown and sent,
        // and restores the output when disposed.
        using (var sent = new Printed())
        {
            TapUntil("How was the story?");
            StandIn.RunFor(3);
            // Three seconds on the unanswered survey must not bring the chapter end.
            Assert.False(Game.Shows("Chapter complete"));
            Game.Click("music");
            Game.Click("BtnOk");
            Game.Until(() => sent.ToString().Contains("\"id\":\"011003\""), "the survey sent");
            // Only the music answer was picked, so the sent survey has music 1 and story and
            // characters 0.
            Assert.Contains("\"chapter_id\":\"2\",\"story\":\"0\",\"characters\":\"0\",\"music\":\"1\",\"desc\":\"Tell us what you liked most\"", sent.ToString());
        }
        TapUntil("Chapter complete");
        Game.Click("BtnOnOK");
        // A further modal may follow the chapter-end OK, so it is cancelled only when it is shown.
        if (Game.Shows("BtnOnCancel"))
        {
            Game.Click("BtnOnCancel");
        }
        Game.Until(() => Game.Shows("BtnRestartAll"), "the episode end");
        // With no chapter after the last one, the episode end offers a full restart and no
        // Continue.
        Assert.False(Game.Shows("BtnContinue"));
    }
}
