/*
 * Checks the game's services against their in-process counterparts: settings sync, the cached
 * settings blob, localization, billing inventory, sign-in, purchase verification, quests, pushes,
 * the referrer and ads. Each test starts the game, mostly with Game.start or with Program.start on
 * a fresh data folder. It then acts through Game.run commands or direct calls. Results are read
 * from DataController, popup labels, the server's knownUsers records and the log lines in
 * Host.lines, which some tests clear first so that only new lines count.
 */
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class ServicesTests
{
    [Fact]
    public void aSyncRaisesChangeEventsOnlyForWhatChangedAndAUserSyncLeavesSettingsAlone()
    {
        Game.start();
        SyncedData synced = ApplicationController.instance.syncedData;
        // One counter per event, so each sync can be checked for exactly which events it raised.
        int skus = 0, offers = 0, videos = 0, ready = 0;
        SyncedData.skusChanged += () => skus++;
        SyncedData.offersChanged += () => offers++;
        SyncedData.videoSettingsChanged += () => videos++;
        SyncedData.settingsReady += () => ready++;
        // Local changes that a full sync should undo: an SKU the server doesn't list and videos
        // turned off.
        synced.skus.Add("retired_sku");
        synced.videosEnabled = false;

        // A USER sync must keep the local SKU and raise neither skusChanged nor settingsReady.
        synced.SyncWithWeb(SyncType.USER);
        Game.run("wait 1");
        Assert.Contains("retired_sku", synced.skus);
        Assert.Equal(0, skus + ready);

        // A full sync drops the SKU and raises skusChanged, videoSettingsChanged and settingsReady
        // once each. offersChanged is not raised, since the offers were not touched.
        synced.SyncWithWeb(SyncType.ALL);
        Game.run("wait 1");
        Assert.DoesNotContain("retired_sku", synced.skus);
        Assert.Equal((1, 0, 1, 1), (skus, offers, videos, ready));
    }

    [Fact]
    public void aCachedBlobOfAnOlderVersionIsDropped()
    {
        string dir = Game.newDataFolder();
        // The "settings" pref holds JSON text inside a JSON string, with versionCode 10 and one
        // SKU "old". Starting the game must delete it as too old, so "old" never reaches the
        // synced SKUs.
        File.WriteAllText(Path.Combine(dir, "prefs.json"), "{\"settings\":\"{\\\"versionCode\\\":10,\\\"skus\\\":[\\\"old\\\"]}\"}");
        Program.start("menu", dir);
        Assert.True(Game.logged("[Prefs] settings deleted"));
        Assert.DoesNotContain("old", ApplicationController.instance.syncedData.skus);
    }

    [Fact]
    public void theServersLocalizationReplacesTheTermsAndKeepsTheLanguage()
    {
        Game.start();
        Assert.Equal(2, DataController.instance.localizationVersion);
        Assert.Equal("en", LocalizationManager.CurrentLanguageCode);
        // The popup wording checked here comes from the server's terms.
        Game.run("push {\"freeCoin\":500}");
        Assert.Equal("Your coins are in your account. Enjoy the ride!", Game.text("Popup/Window/Message"));
        Assert.Equal(500, DataController.instance.coins);
    }

    [Fact]
    public void theInventoryFillsThePricesAndIsAskedAgainWhileNotReady()
    {
        // Program.start is used here, and the handler is added after it. The single pricesChanged
        // event during the wait is the inventory filling the prices.
        Program.start("menu", Game.newDataFolder());
        int changed = 0;
        ApplicationController.pricesChanged += () => changed++;
        Game.run("wait 1");
        Assert.Equal(1, changed);
        // The price of coins_1 is compared to 3 decimals, and an SKU missing from the inventory
        // gives null.
        Assert.Equal(0.99, ApplicationController.getSKUInfo("coins_1").price, 3);
        Assert.Null(ApplicationController.getSKUInfo("unknown"));

        // With the flag cleared, the check fails and asks for the inventory again. The log is
        // cleared so the queryInventory line must be new.
        ApplicationController.inventoryReady = false;
        Host.lines.Clear();
        Assert.False(ApplicationController.instance.checkIfInventoryReady());
        Assert.True(Game.logged("[Billing] queryInventory"));
    }

    [Fact]
    public void signingInThroughTheOfferFetchesThePictureAndTheNextStartSignsInSilently()
    {
        string dir = Game.newDataFolder();
        Game.start("menu", dir);
        // Opens the Store, goes to the free tab and presses the first offer, which signs in.
        Game.run("press Store display", "press Store tabFreeClicked", "press Store buttonOfferClicked Store/Window/FreeTab/Offers/0", "wait 1");
        Assert.True(ApplicationController.isLoggedIn);
        Assert.Equal(ApplicationController.playerName, DataController.instance.username);
        Assert.False(DataController.instance.rejectedSignIn);
        // A width above 8 means a real picture arrived rather than the 8x8 texture that
        // Texture2D.fromBytes gives for non-PNG data.
        Assert.True(ApplicationController.playerImageTexture.width > 8);
        Assert.Equal(500, DataController.instance.coins);
        Assert.Contains(Server.GameServer.knownUsers[DataController.instance.user_id], f => f.Key == "name" && f.Value == ApplicationController.playerName);

        // Restarting on the same folder must sign in without any prompt. Signing out then marks
        // the sign-in as rejected.
        Game.start("menu", dir);
        Assert.True(ApplicationController.isLoggedIn);
        Game.run("signout");
        Assert.False(ApplicationController.isLoggedIn);
        Assert.True(DataController.instance.rejectedSignIn);

        ApplicationController.loginWithTestUser();
        Game.run("wait 1");
        Assert.Equal("Test Driver", DataController.instance.username);
        Assert.True(ApplicationController.isLoggedIn);
    }

    [Fact]
    public void aVerifiedPurchaseIsTrackedAndAFailedOneLogged()
    {
        Game.start();
        // Declined purchases raise only an analytics failure event with the decline reason.
        Game.run("press Store buttonCoinPackClicked Store/Window/PaidTab/Pack1", "wait 1");
        Assert.True(Game.logged("[Analytics] event Paid Store / Purchase Failed / Payment declined"));

        GoogleIAB.approvePurchases = true;
        Game.run("press Store buttonCoinPackClicked Store/Window/PaidTab/Pack1", "wait 1");
        Assert.Equal("coins_1", DataController.instance.purchasedSKUS);
        Assert.True(Game.logged("[Server] verifypurchase: OK"));
        // The item line starts with the order id's "GPA." prefix and ends with the item name, SKU,
        // price and currency.
        Assert.Contains(Host.lines, l => l.StartsWith("[Analytics] item GPA.") && l.EndsWith(" IAP Pile of Coins coins_1 0.99 USD"));
    }

    [Fact]
    public void questRewardsAreGivenWithTheirPopups()
    {
        Game.start();
        // Quest values arrive as strings, which are parsed into amounts, car models and durations.
        Game.run("quest {\"coins\":\"50000\"}");
        Assert.Equal(50000, DataController.instance.coins);
        Assert.Contains("QUEST", DataController.instance.latestCointransactions);
        Assert.Equal("50000 coins have been added for completing the quest.", Game.text("Popup/Window/Message"));

        Game.run("quest {\"freeCar\":\"rmodena_polo\",\"freeDuration\":\"86400\"}");
        // carFreeUntil is a timestamp 86400 s ahead, with 10 s allowed for elapsed time. 86400 /
        // 3600 gives the "24 hours" label.
        Assert.InRange(ObscuredPrefs.GetInt("carFreeUntil_rmodena_polo") - Utilities.currentTimestamp, 86390, 86400);
        Assert.Equal("This car is yours for 24 hours!", Game.text("FreeCarPopup/Window/Duration"));

        Game.run("quest {\"unlockCar\":\"audi_r8\"}");
        Assert.True(ApplicationController.getCarWithModel("audi_r8").isPurchased);
        Assert.Equal("audi_r8", DataController.instance.lastSelectedCarModel);

        Game.run("quest {\"ticket\":\"20\"}");
        Assert.Equal(20, DataController.instance.tickets);
        Assert.Equal("20 tickets have been added for completing the quest.", Game.text("Popup/Window/Message"));
    }

    [Fact]
    public void pushesAndTheReferrerAreAppliedAndSynced()
    {
        Game.start();
        // Button 1 of the free-ticket popup opens the mini game.
        Game.run("push {\"freeTicket\":3}", "press Popup buttonClicked Popup/Window/Buttons/1");
        Assert.Equal(3, DataController.instance.tickets);
        Assert.True(MiniGameController.isOpen);

        // Here freeDuration is a number rather than a string, and 7200 s reads as 2 hours.
        Game.run("push {\"freeCar\":\"viper_gts\",\"freeDuration\":7200}");
        Assert.Equal("This car is yours for 2 hours!", Game.text("FreeCarPopup/Window/Duration"));

        // The referrer is stored locally and sent to the server's user record.
        Game.run("referrer utm_source=friend", "wait 1");
        Assert.Equal("utm_source=friend", DataController.instance.referrer);
        Assert.Contains(Server.GameServer.knownUsers[DataController.instance.user_id], f => f.Key == "referrer" && f.Value == "utm_source=friend");
    }

    [Fact]
    public void adsPauseTheGameWhileShownAndCountClicks()
    {
        Game.start();
        Assert.True(HZIncentivizedAd.isAvailable("default"));
        ApplicationController.displayBanner();
        Assert.True(Game.logged("[Ads] banner shown"));

        // The interstitial pauses time and audio on the first frame and restores both on the next,
        // counting one impression.
        ApplicationController.displayInterstitial();
        Game.run("frames 1");
        Assert.Equal((0f, true), (Time.timeScale, AudioListener.pause));
        Game.run("frames 1");
        Assert.Equal((1f, false), (Time.timeScale, AudioListener.pause));
        Assert.Equal(1, DataController.instance.adImpressions);

        // One click on each ad kind adds 2 to the click count.
        Game.run("adclick banner", "adclick interstitial");
        Assert.Equal(2, DataController.instance.adClicks);

        // With adFree set, no banner is shown, and the cleared log proves no new banner line was
        // written.
        DataController.instance.adFree = true;
        Host.lines.Clear();
        ApplicationController.displayBanner();
        Assert.False(Game.logged("[Ads] banner shown"));
    }
}
