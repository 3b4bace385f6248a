using System;
using QuavoTo;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>The shop and the economy around it: products, purchases behind the store, exchanges, tickets, bonuses.</summary>
public class ShopTests
{
    static UserStatusData Status
    {
        get { return UserDataManager.Instance.UserStatus; }
    }

    [Fact]
    public void TheStoreAnswersUnpaidSoThePlayerSeesTheFailureAndNothingIsGranted()
    {
        Game.ToMenu();
        using (var log = new Printed())
        {
            Game.Click("BtnAddRuby");
            Game.Until(() => Game.Shows("x55") && Game.Shows("x10"), "the ruby tab");
            // The counter reads 11 rubies before anything is bought, the same value asserted after
            // the failure.
            Assert.Contains("rubiesCounter [Text] \"11\"", UnityEngine.UI.StandInConsole.Screen());
            Game.Click("ticketsToggle");
            Game.Until(() => Game.Shows("Five tickets") && !Game.Shows("x55"), "the ticket tab");
            // By default the store answers unpaid, so the failure shows, the balances stay, and no
            // 060006 request goes out.
            Game.Click("Buy");
            Game.Until(() => Game.Shows("The purchase failed."), "the failure message");
            Assert.Equal(11, Status.Ruby);
            Assert.Equal(5, Status.TicketNum);
            Assert.DoesNotContain("060006", log.ToString());
        }
    }

    [Fact]
    public void APaidAnswerSendsTheReceiptWhichTheServerRefusesSoNothingIsConfirmed()
    {
        Game.ToMenu();
        using (var log = new Printed())
        {
            Game.Click("BtnAddRuby");
            Game.Until(() => Game.Shows("x55"), "the ruby tab");
            // Set just before Buy; the purchase uses it up, so it reads false afterwards.
            StandInStore.NextPurchasePaid = true;
            Game.Click("Buy");
            Game.Until(() => Game.Shows("A network error occurred."), "the server's refusal");
            Assert.Matches("\\[060006 050001\\] user \\d+ -> X-Status 2: receipt not validated", log.ToString());
            // The refusal first shows as a network error; after ok the purchase fails and no
            // confirmation is logged.
            Game.Click("ok");
            Game.Until(() => Game.Shows("The purchase failed.") && !Game.Shows("Loading..."), "the purchase's failure");
            Assert.DoesNotContain("Purchasing: confirmed", log.ToString());
            Assert.Equal(11, Status.Ruby);
            Assert.False(StandInStore.NextPurchasePaid);
        }
    }

    [Fact]
    public void ExchangingPointsNeedsEnoughPointsAndTakesTheServersBalance()
    {
        Game.ToMenu();
        Game.Click("BtnAddTicket");
        Game.Click("coinsToggle");
        Game.Until(() => Game.Shows("1 ticket for 50 points"), "the point tab");
        // a product priced in rubies needs rubies, not points
        Game.Click("ShopExchangeCoinItem(Clone)");
        Game.Until(() => Game.Shows("Exchange complete.") && Game.Shows("You got 10 points!"), "the ruby exchange");
        // The exchange takes rubies from 11 to 10 and brings 10 points, which is the balance the
        // next steps start from.
        Assert.Equal(10, Status.Ruby);
        Game.Click("ok");
        Game.Click("ok");
        using (var log = new Printed())
        {
            // With 10 points the 50-point exchange stops on the client, and no 060004 request goes
            // out.
            Game.Click("ShopExchangeTicketItem(Clone)");
            Game.Until(() => Game.Shows("You do not have enough points."), "the not-enough message");
            Assert.DoesNotContain("060004", log.ToString());
        }
        Game.Click("ok");
        Status.Point = 100; // a stale balance (spent elsewhere): the server has the last word
        // The client now allows the exchange, but the server still holds 10 points and refuses it,
        // so tickets stay at 5.
        Game.Click("ShopExchangeTicketItem(Clone)");
        Game.Until(() => Game.Shows("A network error occurred."), "the server's refusal");
        Game.Click("ok");
        Game.Until(() => Game.Shows("The exchange failed.") && !Game.Shows("Loading..."), "the exchange's failure");
        Assert.Equal(5, Status.TicketNum);
        Game.Click("ok");
        bool granted = false;
        // The grant raises the server's balance from 10 to 120, so the 50-point exchange leaves 70
        // and takes tickets from 5 to 6.
        ApiManager.Instance.RequestDebugAssetGrant(ASSET.POINT, 110, () => granted = true);
        Game.Until(() => granted, "the points");
        Game.Click("ShopExchangeTicketItem(Clone)");
        Game.Until(() => Game.Shows("Exchange complete."), "the exchange");
        Assert.Equal(70, Status.Point);
        Assert.Equal(6, Status.TicketNum);
        Game.Until(() => Game.Shows("coinsCounter [Text] \"70\"") && Game.Shows("ticketsCounter [Text] \"6\""), "the new balances");
    }

    [Fact]
    public void ATicketRefillsWhenTheCountdownRunsOutAndTheNotificationCarriesTitleAndBody()
    {
        // A server of its own whose player starts one ticket short and gets it back six seconds later.
        var server = Game.ServerWith(rules => { rules["start_ticket"] = 4; rules["ticket_refill_seconds"] = 6; });
        using (var log = new Printed())
        {
            Game.ToMenu(server: server);
            // With one ticket short at login a notification is scheduled, and its log line carries
            // the id, the delay, then title and body.
            Assert.Contains("schedule #10001 in ", log.ToString());
            Assert.Contains(" ms: Tickets / A free ticket is ready.", log.ToString());
            GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET);
            // The pattern 00:00:0 only matches once the countdown is under ten seconds.
            Game.Until(() => Game.Shows("CoolDownTime [Text] \"00:00:0"), "the countdown");
            StandIn.RunFor(0.5f);
            // Half a second of ticking must leave at most two iTween components on the countdown
            // object.
            Assert.True(GameObject.Find("CoolDownObj").GetComponents<iTween>().Length <= 2);
            // After the six seconds, tickets reach 5, a 050011 request is logged, and refilling
            // stops.
            Game.Until(() => Status.TicketNum == 5, "the refilled ticket");
            Assert.Contains("[050011 050001", log.ToString());
            Assert.False(UserDataManager.Instance.IsRefillingTicket());
            Game.Until(() => !Game.Shows("CoolDownTime"), "the countdown gone");
            // Get more opens the shop on its ticket tab.
            Game.Click("BtnGetMore");
            Game.Until(() => Game.Shows("ticketsToggle [Toggle] on"), "the ticket tab");
        }
    }

    [Fact]
    public void TheTicketThatOpensTheNextChapterRefillsInTheSession()
    {
        // A full start (no countdown at login), chapter 1 played to its end and chapter 2 opened for a ticket.
        var server = Game.ServerWith(rules => rules["ticket_refill_seconds"] = 3);
        using (var log = new Printed())
        {
            Game.Login(server: server);
            // Each check taps once more, moving the story forward until the choice and then the
            // chapter end show.
            Game.Until(() => { Game.Tap(); return Game.Shows("Choice2"); }, "the choice");
            Game.Click("Choice2");
            Game.Until(() => { Game.Tap(); return Game.Shows("Chapter complete"); }, "the chapter end");
            Game.Click("BtnOnOK");
            Game.Until(() => Game.Shows("BtnContinue"), "the chapter end modal");
            Assert.DoesNotContain("schedule #10001", log.ToString());
            Game.Click("BtnContinue");
            // Opening chapter 2 spends one ticket, 5 to 4. The three-second refill that follows
            // must schedule exactly one notification and then bring the count back to 5.
            Game.Until(() => Status.TicketNum == 4, "the ticket spent");
            Game.Until(() => Status.TicketNum == 5, "the refilled ticket");
            Assert.Single(log.ToString().Split('\n'), l => l.Contains("schedule #10001 in ") && l.EndsWith(" ms: Tickets / A free ticket is ready."));
            Assert.Contains("[050011 050001", log.ToString());
        }
    }

    [Fact]
    public void TheVideoBonusGivesPointsAfterTheAdAndWaitsForTheServersNextTime()
    {
        Game.Login();
        Game.Until(() => Game.Shows("BtnOnVideoBonus"), "the first episode");
        Assert.Equal(0, Status.Point);
        Game.Click("BtnOnVideoBonus");
        Game.Until(() => Game.Shows("message [Text]"), "the ad offer");
        Game.Click("ok");
        Game.Until(() => Status.Point == 10, "the bonus points");
        // The bonus gives 10 points after the ad, and the next one is more than 3500 seconds away.
        Assert.True(UserDataManager.Instance.GetTimeTillVideoBonus() > 3500);
        Game.Until(() => Game.Shows("You got 10 points!") && Game.Shows("BtnOnVideoBonus [Button] \"Bonus\" (disabled)"), "the bonus shown and the button off");
        // The timer reads one hour, or 00:59:5x if a few seconds have passed since the answer.
        Assert.Matches("timer \\[Text\\] \"(01:00:00|00:59:5.)\"", UnityEngine.UI.StandInConsole.Screen());
    }

    [Fact]
    public void TheShopHeaderGoesWithTheMenuAndTheNotEnoughTicketModal()
    {
        Game.ToMenu();
        Assert.Contains("BtnOpenShop", UnityEngine.UI.StandInConsole.Screen());
        GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET);
        Game.Until(() => Game.Shows("BtnGetMore"), "the not-enough-ticket modal");
        // The modal brings its own shop header, so while it is over the menu the screen lists
        // BtnOpenShop twice.
        Assert.Equal(2, UnityEngine.UI.StandInConsole.Screen().Split("BtnOpenShop").Length - 1);
        // Clicking the modal's block closes it, so the settings button below can be reached.
        Game.Click("ModalNotEnoughTicket(Clone)/block");
        Game.Click("BtnGoSettings");
        Game.Until(() => Game.Shows("BtnBack"), "the settings");
        // The settings screen shows no shop header; going back brings the menu's header back.
        Assert.DoesNotContain("BtnOpenShop", UnityEngine.UI.StandInConsole.Screen());
        Game.Click("BtnBack");
        Game.Until(() => Game.Shows("BtnOpenShop"), "the menu's header again");
        using (var log = new Printed())
        {
            // Opened straight away with tab set to ticket and no header button in between, the
            // shop still selects the ticket tab and logs no exception.
            GlobalSceneManager.ShowModal<ModalShop>(ModalName.MODAL_SHOP, new System.Collections.Generic.Dictionary<string, object> { { "tab", "ticket" } });
            Game.Until(() => Game.Shows("ticketsToggle [Toggle] on"), "the shop opened without a header entry");
            Assert.DoesNotContain("Exception", log.ToString());
        }
    }
}
