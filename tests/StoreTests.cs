/*
 * Tests exercise the store screen by sending press, wait, pause, resume and install lines through
 * Game, then reading UI text, controller flags and saved data. openFreeTab starts a game and opens
 * the free tab. offerTitles reads each offer's title in child order, so a button path such as
 * "Offers/1" picks an offer by its current position in that list. Some tests set static switches
 * such as GoogleIAB.approvePurchases or ApplicationController.inventoryReady to choose which
 * branch a purchase takes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class StoreTests
{
    const string pack3 = "Store/Window/PaidTab/Pack3";
    const string offers = "Store/Window/FreeTab/Offers";

    /// <summary>
    /// Uses the default menu scene and a fresh folder, then opens the store and switches to the
    /// free tab.
    /// </summary>
    static void openFreeTab()
    {
        Game.start();
        Game.run("press Store display", "press Store tabFreeClicked");
    }

    static string[] offerTitles()
    {
        Transform container = Host.path(offers).transform;
        // Titles come back in child order, so the array's indexes match the positions used in
        // button paths.
        return Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i).GetComponent<FreeOffer>().titleLabel.text).ToArray();
    }

    [Fact]
    public void openingTheStoreHidesTheScreenAndFillsThePackLabels()
    {
        Game.start();
        Game.run("press Menu buttonBonusGameClicked");
        Assert.True(MiniGameController.isOpen);
        Game.run("press Store display");
        Assert.False(MiniGameController.isOpen);
        Assert.False(Game.active("Menu/CarSelect"));
        Assert.True(StoreController.isOpen);
        Assert.False(Game.active("SharedMenus/StoreButton"));
        Assert.Equal(new[] { "80,000", "$9.99", "BEST VALUE", "40% off" },
            new[] { "Coins", "Price", "Extra/Label", "Discount/Label" }.Select(l => Game.text(pack3 + "/" + l)));
        Assert.True(Game.active(pack3 + "/AdFree"));
        Assert.False(Game.active("Store/Window/PaidTab/Pack1/Extra"));
    }

    [Fact]
    public void aBusyMiniGameKeepsTheStoreClosed()
    {
        Game.start();
        Game.run("press Menu buttonBonusGameClicked");
        // With isBusy set, the display press is refused, so the mini game stays open and the store
        // stays closed.
        MiniGameController.instance.isBusy = true;
        Game.run("press Store display");
        Assert.False(StoreController.isOpen);
        Assert.True(MiniGameController.isOpen);
    }

    [Fact]
    public void theTabsSwapAndTheFreeTabRecordsTheVisit()
    {
        openFreeTab();
        StoreController store = StoreController.instance;
        Assert.True(Game.active(offers));
        Assert.False(store.paidTabGO.activeSelf);
        Assert.Equal((false, true), (store.paidTabButtonHighlight.enabled, store.freeTabButtonHighlight.enabled));
        Assert.Equal(Color.white, store.freeTabButtonLabel.color);
        // The visit time must fall within the last five seconds, which allows for time passing
        // during the run.
        Assert.InRange(DataController.instance.lastFreeStoreVisitTime, Utilities.currentTimestamp - 5, Utilities.currentTimestamp);

        Game.run("press Store tabPaidClicked");
        Assert.True(store.paidTabGO.activeSelf);
        Assert.Equal(Color.white, store.paidTabButtonLabel.color);
    }

    [Fact]
    public void buyingACoinPackAsksTheStoreAndPaysOnlyWhenApproved()
    {
        Game.start();
        // The first press hits the not-ready message. After "wait 1" the second press gets past
        // that check and is declined, because approvals are off.
        ApplicationController.inventoryReady = false;
        Game.run("press Store buttonCoinPackClicked " + pack3);
        Assert.Equal("The store is not ready yet. Please try again in a moment.", Game.text("Popup/Window/Message"));

        Game.run("wait 1", "press Store buttonCoinPackClicked " + pack3, "wait 1");
        Assert.Equal("The payment failed: Payment declined", Game.text("Popup/Window/Message"));
        Assert.Equal(0, DataController.instance.coins);

        // Once purchases are approved, Pack3 credits 80,000 coins, records a purchase transaction,
        // sets ad-free and consumes the product.
        GoogleIAB.approvePurchases = true;
        Game.run("press Store buttonCoinPackClicked " + pack3, "wait 1");
        Assert.Equal(80000, DataController.instance.coins);
        Assert.Contains("PURCHASE", DataController.instance.latestCointransactions);
        Assert.True(DataController.instance.adFree);
        Assert.True(Game.logged("[Audio] play purchase"));
        Assert.True(Game.logged("[Billing] consumed coins_3"));
        Assert.False(Game.active("Loading/Window"));
    }

    [Fact]
    public void closingOffersFreeCoinsFirstUntilTheFreeStoreWasVisited()
    {
        Game.start();
        Game.run("press Store display", "press Store hide");
        Assert.Equal("Would you like to earn free coins?", Game.text("Popup/Window/Message"));
        // Button 1 accepts the free-coins prompt, which switches to the free tab instead of
        // closing.
        Game.run("press Popup buttonClicked Popup/Window/Buttons/1");
        Assert.True(StoreController.instance.freeTabGO.activeSelf);

        Game.run("press Store tabPaidClicked");
        // Resetting the visit time to zero makes the prompt appear again on the next close. Button
        // 0 declines it, so the store closes, the menu and store button come back, and a new visit
        // time is stored.
        DataController.instance.lastFreeStoreVisitTime = 0;
        Game.run("press Store hide", "press Popup buttonClicked Popup/Window/Buttons/0");
        Assert.False(StoreController.isOpen);
        Assert.True(Game.active("Menu/CarSelect"));
        Assert.True(Game.active("SharedMenus/StoreButton"));
        Assert.True(DataController.instance.lastFreeStoreVisitTime > 0);
    }

    [Fact]
    public void theOfferListHoldsTheOffersNotCompleted()
    {
        Game.start();
        int changed = 0;
        // Counts offersChanged events, and a single display must raise the event exactly once.
        StoreController.offersChanged += () => changed++;
        Game.run("press Store display");
        Assert.Equal(new[] { "Sign in with Google", "Like us on Facebook", "Invite your friends by mail", "Rate the game", "+1 the game", "Highway Rally", "Watch a video" }, offerTitles());
        Assert.Equal(1, changed);

        // After installing the app, completing rate and removing every other offer type from the
        // synced list, no offer is left, so the empty-list object shows.
        Game.run("install com.example.rally");
        DataController.instance.offerRateCompleted = true;
        ApplicationController.instance.syncedData.freeOffers.RemoveAll(o => o.offerType != FreeOfferType.RATE && o.offerType != FreeOfferType.APP);
        Game.run("press Store display");
        Assert.Empty(offerTitles());
        Assert.True(StoreController.instance.noOffersLeftGO.activeSelf);
    }

    [Fact]
    public void offersThatSendThePlayerAwayPayWhenTheGameResumesAfterFiveSeconds()
    {
        openFreeTab();
        // Positions shift as offers complete: at first "/1" is the Facebook offer, since index 0
        // is Google sign-in. A 3-second pause pays nothing, while a 6-second pause pays 300. With
        // Facebook gone, "/3" becomes "+1 the game", which pays 250 after about 3 seconds with no
        // pause at all.
        Game.run("press Store buttonOfferClicked " + offers + "/1", "wait 1.1", "pause", "wait 3", "resume");
        Assert.Equal(0, DataController.instance.coins);
        Assert.True(Game.logged("[Application] OpenURL https://www.facebook.com/examplegamepage"));
        Game.run("press Store buttonOfferClicked " + offers + "/1", "pause", "wait 6", "resume");
        Assert.Equal(300, DataController.instance.coins);
        Assert.True(DataController.instance.offerFacebookCompleted);
        Assert.DoesNotContain("Like us on Facebook", offerTitles());

        Game.run("press Store buttonOfferClicked " + offers + "/3", "wait 3.1");
        Assert.Equal(550, DataController.instance.coins);
        Assert.False(Game.active("Loading/Window"));
        Assert.DoesNotContain("+1 the game", offerTitles());
    }

    [Fact]
    public void theAppOfferPaysOnceTheAppIsInstalledAndTheVideoOfferWhenWatched()
    {
        openFreeTab();
        string app = offers + "/5";
        // Two presses before the app is installed end on the download-first popup. Once it is
        // installed, one press launches the app and pays 1000.
        Game.run("press Store buttonOfferClicked " + app, "press Store buttonOfferClicked " + app);
        Assert.Equal("Please make sure you have downloaded the app first.", Game.text("Popup/Window/Message"));
        Game.run("install com.example.rally", "press Store buttonOfferClicked " + app);
        Assert.Equal(1000, DataController.instance.coins);
        Assert.True(Game.logged("[Sharing] launch com.example.rally"));
        Assert.True(DataController.instance.isOfferAppCompleted("com.example.rally"));

        // With the app offer completed, "/5" now points at the video offer, which pays 100 after a
        // second.
        Game.run("press Store buttonOfferClicked " + offers + "/5", "wait 1");
        Assert.Equal(1100, DataController.instance.coins);
        Assert.DoesNotContain("Watch a video", offerTitles());
    }

    [Fact]
    public void aPoolRotatesItsSourcesAndKeepsItsMinimumInterval()
    {
        Game.start();
        AudioPool click = MenuSoundController.instance.pools[0];
        Host.lines.Clear();
        // Only two click sounds are logged for these presses, with rising source numbers. That is
        // how the test checks both the minimum interval and the rotation between sources.
        Game.run("press Store display", "wait 0.1", "press Store tabFreeClicked", "press Store tabPaidClicked", "wait 0.1", "press Store tabFreeClicked");
        Assert.Equal(new[] { "[Audio] play click_1", "[Audio] play click_2" }, Host.lines.Where(l => l.StartsWith("[Audio]")));
        // setVolume must reach every source in the pool, not only the one that played last.
        click.setVolume(0.3f);
        Assert.All(click.sources, s => Assert.Equal(0.3f, s.volume));
    }
}
