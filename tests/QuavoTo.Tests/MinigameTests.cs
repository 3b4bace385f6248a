/*
 * Each test logs in on a server that Game.ServerWith builds with a chosen win rate, opens the slot
 * machine from the in-game menu through Begin, and then plays it with clicks and taps. The outcome
 * is checked three ways: against the points balance, against what each reel shows (read from
 * private fields by Shown), and against the win effect and the ad offer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuavoTo;
using QuavoTo.Minigames;
using UnityEngine;
using Xunit;

/// <summary>The slot machine of MiniGamesScene against the game-server stand-in, whose rules decide wins and losses.</summary>
public class MinigameTests
{
    // Points per prize 1..3, as in the server data's rules (minigame_points).
    static readonly int[] PrizePoints = { 10, 30, 100 };

    // A fresh game on a game-server stand-in whose data lets the slot machine win winPercent % of the plays,
    // logged in, and then in MiniGamesScene through the in-game menu's minigame entry.
    static SlotMachine Begin(int winPercent)
    {
        Game.Login(server: Game.ServerWith(rules => rules["minigame_win_percent"] = winPercent));
        Game.Until(() => Game.Shows("BtnOnMenu"), "the first episode's controls");
        // The minigame badge is on before the menu is opened and off once the slot machine shows,
        // so opening the entry clears it.
        Assert.True(UserDataManager.Instance.MiniGameStatus.Badge);
        Assert.Equal("slot", UserDataManager.Instance.MiniGameStatus.Game);
        Game.Click("BtnOnMenu");
        Game.Click("Mini games");
        Game.Until(() => Game.Shows("BtnBack") && Game.Shows("btnPlay"), "the slot machine");
        Assert.False(UserDataManager.Instance.MiniGameStatus.Badge);
        return SlotMachine.Instance;
    }

    static SlotMachineSlider[] Reels(SlotMachine machine)
    {
        return machine.GetComponentsInChildren<SlotMachineSlider>();
    }

    // The icon each reel shows in its middle row: the strip's icon below the top row.
    static string[] Shown(SlotMachine machine)
    {
        // m_pos is stored as a float and truncated before 1 is added; with m_pos 3.0 the middle
        // row shows m_icons[4].
        const BindingFlags own = BindingFlags.Instance | BindingFlags.NonPublic;
        return Reels(machine).Select(r => ((List<Texture2D>)typeof(SlotMachineSlider).GetField("m_icons", own).GetValue(r))
            [(int)(float)typeof(SlotMachineSlider).GetField("m_pos", own).GetValue(r) + 1].name).ToArray();
    }

    [Fact]
    public void AWinShowsThePrizeIconsAndTheAdDoublesThePoints()
    {
        var machine = Begin(100);
        int before = UserDataManager.Instance.UserStatus.Point;
        Game.Click("btnPlay");
        Game.Until(() => Reels(machine).Any(r => r.running), "the reels to spin");
        // A tap while the reels spin stops only the first one: pushed reads true, false, false.
        Game.Tap();
        Assert.Equal(new[] { true, false, false }, Reels(machine).Select(r => r.pushed));
        Game.Until(() => machine.vfxWin.gameObject.activeSelf, "the win effect");
        int won = UserDataManager.Instance.UserStatus.Point - before;
        // The gain is looked up in PrizePoints. A gain of 30 is index 1, so prize 2; a gain not in
        // the table gives -1 + 1 = 0 and fails with the amount in the message.
        int prize = Array.IndexOf(PrizePoints, won) + 1;
        Assert.True(prize > 0, "won " + won);
        Assert.True(Game.Shows("txtGainedPoints [Text] \"" + won + " pts\""));
        // Every reel must show the prize's first icon, for example icon_2_1 for prize 2.
        Assert.All(Shown(machine), name => Assert.Equal("icon_" + prize + "_1", name));
        // Each check taps once more, moving the win sequence on until the ad offer appears.
        Game.Until(() => { Game.Tap(); return Game.Shows("Watch a video to get x2 points?"); }, "the ad bonus offer");
        Game.Click("ok");
        // Watching the ad doubles the prize: after a 30-point win the balance ends at before + 60.
        Game.Until(() => Game.Shows("You got " + 2 * won + " points!"), "the points gained");
        Assert.Equal(before + 2 * won, UserDataManager.Instance.UserStatus.Point);
        Game.Click("ok");
        Game.Until(() => Game.Shows("BtnBack") && machine.readyToPlay, "the slot machine ready again");
    }

    [Fact]
    public void ALossStopsOnIconsThatAreNotATripleAndOffersNoAd()
    {
        var machine = Begin(0);
        int before = UserDataManager.Instance.UserStatus.Point;
        Game.Click("btnPlay");
        Game.Until(() => Reels(machine).Any(r => r.running), "the reels to spin");
        Game.Until(() => machine.readyToPlay && !Reels(machine).Any(r => r.running), "the reels to stop");
        // A distinct count of 1 would be a triple, so on three reels a loss must show 2 or 3
        // different icons.
        Assert.NotEqual(1, Shown(machine).Distinct().Count());
        Assert.False(machine.vfxWin.gameObject.activeSelf);
        Assert.False(Game.Shows("Watch a video"));
        Assert.Equal(before, UserDataManager.Instance.UserStatus.Point);
    }

    [Fact]
    public void AfterThreeTriesTheServerSaysNoneAreLeftButALocalResultStillPlays()
    {
        var machine = Begin(0);
        // Three losing plays use up the tries, so the fourth click gets the server's refusal and
        // the reels do not start.
        for (int i = 0; i < 3; i++)
        {
            Game.Click("btnPlay");
            Game.Until(() => Reels(machine).Any(r => r.running), "the reels to spin");
            Game.Until(() => machine.readyToPlay && !Reels(machine).Any(r => r.running), "the reels to stop");
        }
        Game.Click("btnPlay");
        Game.Until(() => Game.Shows("No more tries today. Come back tomorrow!"), "no tries left");
        Assert.False(Reels(machine).Any(r => r.running));
        Game.Click("ok");
        Assert.True(machine.readyToPlay);

        // A result passed to Play still runs on the client after the refusal: the reels end on one
        // icon and no refusal shows.
        machine.Play(SlotMachine.ResultType.WIN);
        Game.Until(() => machine.vfxWin.gameObject.activeSelf, "the local win");
        Assert.Single(Shown(machine).Distinct());
        Assert.False(Game.Shows("No more tries"));
    }
}
