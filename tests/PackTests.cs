/*
 * Drives the paid screens end to end: the ticket store, the starter pack, the exit-app billboard
 * and the synced promotions. Each test starts the game and feeds Game.run commands such as press,
 * wait, frames and click. It then checks labels, controller flags and DataController state.
 * Purchases are declined until GoogleIAB.approvePurchases is set, so the store and starter-pack
 * tests check the declined path before the paid one.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class PackTests
{
    [Fact]
    public void theTicketStoreShowsItsPacksAndSellsOnlyWhenPaid()
    {
        Game.start();
        int purchased = 0;
        // Counts ticketPurchased events. The final check expects exactly one, so the declined
        // attempt must not raise it.
        TicketStoreController.ticketPurchased += () => purchased++;
        // Only tickets_2 gets a store price, so Pack2 shows "5,99 €" as given while Pack1 keeps
        // $1.99.
        DataController.instance.setPriceOf("tickets_2", "5,99 €");
        Game.run("press TicketStore display");
        Assert.Equal(("10", "$1.99", "40", "5,99 €"), (Game.text("TicketStore/Window/Pack1/Count"), Game.text("TicketStore/Window/Pack1/Price"),
            Game.text("TicketStore/Window/Pack2/Count"), Game.text("TicketStore/Window/Pack2/Price")));

        Game.run("press TicketStore buttonTicketPackClicked TicketStore/Window/Pack2", "wait 1");
        Assert.Equal("The payment failed: Payment declined", Game.text("Popup/Window/Message"));
        Assert.True(TicketStoreController.isOpen);

        GoogleIAB.approvePurchases = true;
        // Set to 0 so the last assertion shows that the paid purchase leaves timeScale at 1 again.
        Time.timeScale = 0;
        Game.run("press TicketStore buttonTicketPackClicked TicketStore/Window/Pack2", "frames 2");
        // 40 tickets is the Pack2 count shown above, and this pack also sets adFree.
        Assert.Equal((40, true, 1), (DataController.instance.tickets, DataController.instance.adFree, purchased));
        Assert.False(TicketStoreController.isOpen);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void theStarterPackShowsItsContentAndCountdownThenHidesWhenItRunsOut()
    {
        Game.start();
        StarterPackController.display();
        Assert.False(StarterPackController.isOpen);
        Game.run("frames 1");
        Assert.True(StarterPackController.isOpen);
        Assert.Equal(512, StarterPackController.instance.carImage.texture.width);
        Assert.Equal(("+25,000 coins", "+15 tickets", "$2.99", "$9.99"), (Game.text("StarterPack/Window/Coins"), Game.text("StarterPack/Window/Tickets"),
            Game.text("StarterPack/Window/Price"), Game.text("StarterPack/Window/OldPrice")));
        // The pattern allows 71 or 72 hours left, which matches the 259200 s (72 × 3600) used
        // below to make the offer run out.
        Assert.Matches(new Regex("^7[12]:[0-5][0-9]:[0-5][0-9]$"), Game.text("StarterPack/Window/TimeLeft"));

        // Moving the install time back by those 72 hours leaves no time, so within 1.1 s the
        // window closes and the menu icon is checked active.
        DataController.instance.installTimeStamp = Utilities.currentTimestamp - 259200;
        Game.run("wait 1.1");
        Assert.False(StarterPackController.isOpen);
        Assert.True(Game.active("Menu/StarterPackIcon"));
    }

    [Fact]
    public void buyingTheStarterPackGivesItsContentOnlyWhenPaid()
    {
        Game.start();
        Game.run("press StarterPack display", "press StarterPack buttonBuyClicked", "wait 1");
        Assert.Equal("Payment declined", Game.text("Popup/Window/Message"));
        Assert.True(StarterPackController.isOpen);

        GoogleIAB.approvePurchases = true;
        Game.run("press StarterPack buttonBuyClicked", "wait 1");
        DataController data = DataController.instance;
        // The coins and tickets equal the pack's +25,000 and +15, the polo becomes the selected
        // car, and installTimeStamp is expected to be 1.
        Assert.Equal((25000, 15, "rmodena_polo", 1), (data.coins, data.tickets, data.lastSelectedCarModel, data.installTimeStamp));
        Assert.Contains("STARTERPACK", data.latestCointransactions);
        Assert.True(data.isCarPurchased("rmodena_polo"));
        Assert.False(StarterPackController.isOpen);
    }

    [Fact]
    public void theBillboardShowsTheExitAppFromItsCachedImageAndOpensIt()
    {
        string dir = Game.newDataFolder();
        Program.start("menu", dir);
        Assert.False(Game.active("Billboard/Board"));
        Assert.False(Host.path("Billboard").GetComponent<BoxCollider>().enabled);
        Game.run("wait 1");
        Assert.Equal("Highway Rally Championshi", Host.path("Billboard/Board/Name").GetComponent<TextMesh>().text);
        Assert.True(Host.path("Billboard").GetComponent<BoxCollider>().enabled);
        Assert.Equal(256, Host.path("Billboard/Board").GetComponent<MeshRenderer>().materials[1].mainTexture.width);

        string url = ApplicationController.instance.syncedData.exitApps[0].image;
        // A 64x32 PNG is saved under the md5 of the image URL in the same data folder. After a
        // restart the board shows width 64 instead of the 256 seen before.
        File.WriteAllBytes(Path.Combine(dir, Utilities.md5(url)), new Texture2D(64, 32).EncodeToPNG());
        Game.start("menu", dir);
        Assert.Equal(64, Host.path("Billboard/Board").GetComponent<MeshRenderer>().materials[1].mainTexture.width);

        Game.run("click Billboard");
        Assert.True(Game.logged("[Application] OpenURL market://details?id=com.example.rally"));
        Host.lines.Clear();
        // Turning the camera to 90° or 180°, or opening the Store, must each keep the click from
        // opening the URL. The log was cleared first, so any OpenURL line would be new.
        Camera.main.transform.eulerAngles = new Vector3(0f, 90f, 0f);
        Game.run("click Billboard");
        Camera.main.transform.eulerAngles = new Vector3(0f, 180f, 0f);
        Game.run("press Store display", "click Billboard");
        Assert.False(Game.logged("[Application] OpenURL"));
    }

    [Fact]
    public void aPromotionPrefersTheStorePricesAndKeepsItsPromotedFlag()
    {
        Game.start();
        Promotion promotion = ApplicationController.instance.syncedData.promotions[0];
        DataController.instance.setPriceOf("starter_pack_old", "11,99 €");
        // The price stays $2.99 and the old price takes the store's 11,99 €. An oldSKU the store
        // lacks falls back to $9.99.
        Assert.Equal(("$2.99", "11,99 €"), (promotion.getPrice, promotion.getOldPrice));
        promotion.oldSKU = "not_in_store";
        Assert.Equal("$9.99", promotion.getOldPrice);

        // The flag is set only locally and must survive clearing the list and a full sync that
        // refills it.
        promotion.isPromoted = true;
        ApplicationController.instance.syncedData.promotions.Clear();
        ApplicationController.instance.syncedData.SyncWithWeb(SyncType.ALL);
        Game.run("wait 1");
        Assert.True(ApplicationController.instance.syncedData.promotions[0].isPromoted);
    }
}
