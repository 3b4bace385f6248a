using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuavoTo;
using UnityEngine;
using Xunit;

public class ServicesTests : IDisposable
{
    // The game-server stand-in prints what it receives: keep it to read back.
    readonly Printed m_out = new Printed();
    /// <summary>
    /// Unity log lines, filled only after a start helper adds its handler; the OpenURL calls are
    /// asserted from here.
    /// </summary>
    readonly List<string> m_log = new List<string>();

    public void Dispose()
    {
        m_out.Dispose();
        Game.Server.Analytics = true;
    }

    string Received
    {
        get { return m_out.ToString(); }
    }

    // A first start up to the first episode, with the game's log kept.
    void StartInGame()
    {
        Game.Login();
        // The handler is added after Game.Login, so only messages logged from then on are kept.
        Application.logMessageReceived += (text, trace, type) => m_log.Add(text);
        Game.Until(() => GameManager.Instance.IsInGame, "the episode under way");
        StandIn.RunFor(2);
    }

    // Then out of the episode, to the main menu (nothing of the story shows over the modals).
    void StartInMain()
    {
        Game.ToMenu();
        Application.logMessageReceived += (text, trace, type) => m_log.Add(text);
    }

    static List<string> Events(string type)
    {
        // Matches an event on the type field in its JSON text, for example "type":"review".
        return UserDataManager.Instance.Analytics.Events.Where(e => e.Contains("\"type\":\"" + type + "\"")).ToList();
    }

    static void Pause(bool pause)
    {
        // SendMessage calls AppManager's OnApplicationPause the way Unity does on pause or resume;
        // the half second after it lets what the call starts go on running.
        AppManager.Instance.SendMessage("OnApplicationPause", pause);
        StandIn.RunFor(0.5f);
    }

    [Fact]
    public void HouseAdIsPickedByWeightForItsPlacementAndOpensItsAddress()
    {
        StartInMain();
        // once played, pausing shows the login's "back" ad (once: resuming over it shows no other); its button opens the ad's address
        UserDataManager.Instance.UserLocal.IsPlayed = true;
        Pause(true);
        Pause(false);
        Game.Until(() => UnityEngine.Object.FindObjectsOfType<ModalAd>().Length > 0, "the back ad");
        StandIn.RunFor(0.5f);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<ModalAd>());
        Game.Click("BtnLink");
        Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=jp.quavoto.other", m_log);
        // The value of the last event holds the package, the action and the placement, separated
        // by semicolons.
        Assert.EndsWith("\"value\":\"jp.quavoto.other;jump;back\"}}", UserDataManager.Instance.Analytics.Events.Last());
        Game.Click("BtnClose");
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<ModalAd>());

        var ads = UserDataManager.Instance.AdDataList;
        string image = ads[0].Image;
        ads.Clear();
        // Every ad is built on the first ad's image. For back, only b (weight 1), c (weight 3) and
        // d (weight 0) have the placement, and a has start alone.
        ads.Add(new AdData { PackageName = "a", Url = "https://a", Image = image, Weight = 50, AtList = { "start" } });
        ads.Add(new AdData { PackageName = "b", Url = "https://b", Image = image, Weight = 1, AtList = { "back" } });
        ads.Add(new AdData { PackageName = "c", Url = "https://c", Image = image, Weight = 3, AtList = { "start", "back" } });
        ads.Add(new AdData { PackageName = "d", Url = "https://d", Image = image, Weight = 0, AtList = { "back" } });
        var shown = new List<char>();
        for (int i = 0; i < 100; i++)
        {
            bool closed = false;
            AdManager.Instance.ShowAdData("back", () => closed = true);
            string shownEvent = UserDataManager.Instance.Analytics.Events.Last();
            Assert.Contains(";disp;back", shownEvent);
            // The value's first character is the package name of the ad shown, a to d.
            shown.Add(shownEvent.Split("\"value\":\"")[1][0]);
            // Hide runs the close callback that the test asserts, and a frame passes before the
            // next show.
            UnityEngine.Object.FindObjectsOfType<ModalAd>().Single().Hide();
            Assert.True(closed);
            StandIn.Frame();
        }
        int b = shown.Count(p => p == 'b'), c = shown.Count(p => p == 'c');
        Assert.Equal(100, b + c);
        // Neither a nor d is ever chosen for back, so b and c account for all 100 shows. With
        // weights 1 and 3, c is expected about 75 times, and 60 to 92 leaves room for chance.
        Assert.InRange(c, 60, 92);

        // a placement no ad has calls back at once
        bool none = false;
        AdManager.Instance.ShowAdData("launch", () => none = true);
        Assert.True(none);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<ModalAd>());
    }

    [Fact]
    public void ReviewWithFiveStarsOpensTheStoreAndFewerThanks()
    {
        StartInMain();
        UIManager.ShowModal(ModalName.MODAL_REVIEW, null, null, true);
        Assert.False(ModalReview.IsOpenPopup());
        Game.Click("Star5");
        Game.Click("BtnOnSubmit");
        // Five stars opens the store page and marks the user as reviewed; the second, three-star
        // submission only thanks.
        Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=jp.quavoto.drama", m_log);
        Assert.True(UserDataManager.Instance.UserLocal.IsReviewed);

        UIManager.ShowModal(ModalName.MODAL_REVIEW, null, null, true);
        Game.Click("Star3");
        Game.Click("BtnOnSubmit");
        Assert.True(Game.Shows("Thank you for your review!"));
        var stars = Events("review");
        // Both submissions are kept as review events, in the order they were given.
        Assert.Equal(2, stars.Count);
        Assert.Contains("\"star\":5", stars[0]);
        Assert.Contains("\"star\":3", stars[1]);

    }

    [Fact]
    public void AnalyticsGoWithTheNextCallUntilTheServerSwitchesThemOff()
    {
        StartInGame();
        var common = SingletonMonoBehaviour<CommonModule>.Instance;
        // The list is cleared so that the single metrics command is the only metrics event held.
        UserDataManager.Instance.Analytics.Events.Clear();
        common.ApplyCommandToState("metrics", new List<string> { "chapter", "seen" }, null, null);
        Assert.Single(Events("metrics"));
        ApiManager.Instance.RequestUserStatus();
        Game.Until(() => Events("metrics").Count == 0 && Received.Contains("\\\"name\\\":\\\"chapter\\\",\\\"value\\\":\\\"seen\\\""), "the metrics sent");
        Assert.Contains("{\"id\":\"011002\",\"json\":\"[{\\\"type\\\":\\\"metrics\\\"", Received);

        Game.Server.Analytics = false;
        common.ApplyCommandToState("metrics", new List<string> { "chapter", "again" }, null, null);
        ApiManager.Instance.RequestUserStatus();
        // The answer to this request switches Analytics.Active off, and from then on commands add
        // no events; the list ends empty, holding neither the event sent with that request nor the
        // later one.
        Game.Until(() => !UserDataManager.Instance.Analytics.Active, "analytics switched off");
        common.ApplyCommandToState("metrics", new List<string> { "chapter", "later" }, null, null);
        Assert.Empty(UserDataManager.Instance.Analytics.Events);
    }

    [Fact]
    public void LoggedErrorsAndServerErrorsAreReported()
    {
        StartInMain();
        Debug.LogError("something broke");
        Game.Until(() => Received.Contains("{\"id\":\"011005\",\"condition\":\"something broke\",\"type\":\"error\""), "the error report");

        // an error answer (an episode the server does not have) sends the request and the answer
        ApiManager.Instance.RequestEpisodeStart(1, 99, 1, 1, null, null);
        Func<string> report = () =>
        {
            int error = Received.IndexOf("X-Status 2: no episode 99");
            int sent = error < 0 ? -1 : Received.IndexOf("\"id\":\"011004\"", error);
            return sent < 0 ? null : Received.Substring(sent);
        };
        Game.Until(() => report() != null, "the server error report");
        Assert.Contains("\\\"050008\\\"", report());
    }

    [Fact]
    public void ResumeAfterAnHourLogsInAgain()
    {
        StartInGame();
        // The local user data is kept so that its LastLoginAt can be moved back later.
        var local = UserDataManager.Instance.UserLocal;
        Pause(true);
        Game.Until(() => Received.Contains("[050004"), "the game saved on pause");
        Pause(false);
        StandIn.RunFor(1);
        // Only output after the last [050004 line is checked, so a short pause must bring no
        // [010001.
        Assert.DoesNotContain("[010001", Received.Substring(Received.LastIndexOf("[050004")));

        // The current length marks where the second pause's output begins.
        int second = Received.Length;
        Pause(true);
        Game.Until(() => Received.Substring(second).Contains("[050004"), "the game saved on the second pause");
        // Moving LastLoginAt back 3601 seconds puts the last login just over an hour ago. The wait
        // ends once a new login sets it within 60 seconds of now.
        local.LastLoginAt -= 3601;
        Pause(false);
        Game.Until(() => TimeUtil.SecondsSinceEpoch - local.LastLoginAt < 60, "the login again");
        Assert.Contains("[010001", Received.Substring(second));
        Assert.True(GameManager.Instance.IsInGame);
    }
}
