using UnityEngine;
using System;
using System.Collections;
using System.Timers;
using System.Collections.Generic;

public class ApplicationController : MonoBehaviour
{
    public List<CarData> cars;

    public SyncedData syncedData;
    public StoreData storedata;

    public static bool shouldForwardToRooms;
    public static bool shouldForwardToStore;
    public static bool didInitExecute;

    public static bool isLoggedIn;
    public static string playerName;
    public static string playerImageURL;
    public static Texture2D playerImageTexture;
    public static bool inventoryReady = false;

    public static string selectedCar = "viper_gts";
    public static string selectedLevel = "desert";
    public static GameType gameType;
    public static LaneType laneType;

    public GameObject menuSoundControllerPrefab;

    public static GarnodorTools.Analytics analytics;

    public static float lastAuthenticationAttempt;

    public static List<StoreItem> storeItems;

    public delegate void pricesChangedDelegate();
    public static event pricesChangedDelegate pricesChanged;

    public delegate void profileChangedDelegate();
    public static event profileChangedDelegate profileChanged;

    public delegate void profileImageChangedDelegate();
    public static event profileImageChangedDelegate profileImageChanged;

    public delegate void incentivizedVideoCompletedDelegate();
    public static event incentivizedVideoCompletedDelegate incentivizedVideoCompleted;

	public List<iPhoneGeneration> lowEndiPhones;

    public static CarData getCarWithModel(string model)
    {
        foreach (CarData car in instance.cars)
            if (car.model == model)
                return car;

        return null;
    }

    #region Singleton & Unity Methods
    public static ApplicationController instance;

    void Awake()
    {
        if (instance)
        {
            DestroyObject(this.gameObject);
        }
        else
        {
            DontDestroyOnLoad(this.gameObject);
            instance = this;
            syncedData.Init();
            settingsReady();
        }
    }

    void Start()
    {
        if (!didInitExecute)
        {
            didInitExecute = true;
            init();
        }
    }

    void OnEnable()
    {
        GoogleIABManager.billingSupportedEvent += queryInventory;
        SyncedData.skusChanged += queryInventory;
        GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceeded;

        Prime31.GPGManager.authenticationSucceededEvent += authenticationSucceeded;
        Prime31.GPGManager.authenticationFailedEvent += authenticationFailed;
        Prime31.GPGManager.userSignedOutEvent += userSignedOut;

        Prime31.GPGManager.questCompletedEvent += questCompleted;
        Prime31.GPGManager.questClaimedRewardsForQuestMilestoneEvent += questClaimed;

        GoogleIABManager.purchaseSucceededEvent += trackSucceededPurchase;
        GoogleIABManager.purchaseFailedEvent += trackFailedPurchase;

        GarnodorManager.pushNotificationReceivedEvent += pushNotificationReceived;
        GarnodorManager.pushRegistrationCompleteEvent += pushRegistrationComplete;
        GarnodorManager.referrerReceivedEvent += referrerReceived;

        SyncedData.videoSettingsChanged += cacheAndActivateVideoAds;
        SyncedData.localizationChanged += localizationChanged;
        profileChanged += onProfileChanged;
    }

    void OnDisable()
    {
        GoogleIABManager.billingSupportedEvent -= queryInventory;
        SyncedData.skusChanged -= queryInventory;
        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceeded;

        Prime31.GPGManager.authenticationSucceededEvent -= authenticationSucceeded;
        Prime31.GPGManager.authenticationFailedEvent -= authenticationFailed;
        Prime31.GPGManager.userSignedOutEvent -= userSignedOut;

        Prime31.GPGManager.questCompletedEvent -= questCompleted;
        Prime31.GPGManager.questClaimedRewardsForQuestMilestoneEvent -= questClaimed;

        GoogleIABManager.purchaseSucceededEvent -= trackSucceededPurchase;
        GoogleIABManager.purchaseFailedEvent -= trackFailedPurchase;

        GarnodorManager.pushNotificationReceivedEvent -= pushNotificationReceived;
        GarnodorManager.pushRegistrationCompleteEvent -= pushRegistrationComplete;
        GarnodorManager.referrerReceivedEvent -= referrerReceived;

        SyncedData.videoSettingsChanged -= cacheAndActivateVideoAds;
        SyncedData.localizationChanged -= localizationChanged;
        profileChanged -= onProfileChanged;
    }
    #endregion

    private void trackSucceededPurchase(GooglePurchase purchase)
    {
        StartCoroutine(checkPurchaseSignature(purchase.originalJson, purchase.signature, purchase.productId, purchase.orderId));

        DataController.instance.addPurchasedSKU(purchase.productId);
    }

    private IEnumerator checkPurchaseSignature(string originalJson, string signature, string productId, string orderId)
    {
        WWWForm form = new WWWForm();
        form.AddField("signature", signature);
        form.AddField("json", originalJson);
        form.AddField("user_id", DataController.instance.user_id);
        form.AddField("advertising_id", DataController.instance.advertising_id);

        WWW w = new WWW("http://api.racing.example/cmd/verifypurchase", form);

        yield return w;

        if (w.error == null && w.text == "OK")
        {
            StoreItem sku = getSKUInfo(productId);
            if (sku != null)
            {
                analytics.LogItem(orderId, "IAP", sku.price, sku.currencyCode, sku.name, sku.sku);
            }
        }
    }

    private void trackFailedPurchase(string message, int i)
    {
        analytics.LogEvent("Paid Store", "Purchase Failed", message);
    }

    private void onProfileChanged()
    {
        syncedData.SyncWithWeb(SyncType.USER);
    }

    private void queryInventory()
    {
        if (syncedData.skus.Count > 0)
            GoogleIAB.queryInventory(syncedData.skus.ToArray());
    }

    #region Prime31 Callbacks
    private void questClaimed(Prime31.GPGQuestMilestone milestone)
    {
        //{"ticket":"20","coins":"50000","freeCar":"rmodena_polo","freeDuration":"86400"}
        Dictionary<string, object> json = Prime31.JsonExtensions.dictionaryFromJson(milestone.rewardData);

        if (json.ContainsKey("coins"))
        {
            int amount = int.Parse(json["coins"].ToString());
            DataController.instance.addCoins(amount, DataController.CoinTransactionType.QUEST);
            PopupController.display(I2.Loc.ScriptLocalization.congratulations, I2.Loc.ScriptLocalization.coinsaddedforquest.Replace("%1", amount.ToString()));
            PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        }
        else if (json.ContainsKey("freeCar") && json.ContainsKey("freeDuration"))
        {
            string car = json["freeCar"].ToString();
            int duration = int.Parse(json["freeDuration"].ToString());
            int now = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            int endDate = duration + now;
            int hours = Mathf.RoundToInt(duration / 3600f);

            DataController.instance.setCarFreeUntil(car, endDate);
            FreeCarPopupController.display(car, hours);
        }
        else if (json.ContainsKey("unlockCar"))
        {
            string model = json["unlockCar"].ToString();
            CarData car = getCarWithModel(model);
            car.isPurchased = true;
            DataController.instance.lastSelectedCarModel = car.model;
            PopupController.display(I2.Loc.ScriptLocalization.congratulations, I2.Loc.ScriptLocalization.carwonwithquest);
            PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        }
        else if (json.ContainsKey("ticket"))
        {
            int amount = int.Parse(json["ticket"].ToString());
            DataController.instance.tickets += amount;
            PopupController.display(I2.Loc.ScriptLocalization.congratulations, I2.Loc.ScriptLocalization.ticketwonwithquest.Replace("%1", amount.ToString()));
            PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        }
    }

    private void questCompleted(Prime31.GPGQuest quest)
    {
        Prime31.PlayGameServices.showStateChangedPopup(quest.questId);
    }
    #endregion

    public bool checkIfInventoryReady()
    {
        if (inventoryReady)
            return true;
        else
        {
            GoogleIAB.queryInventory(instance.syncedData.skus.ToArray());
            return false;
        }
    }

    public static StoreItem getSKUInfo(string sku)
    {
        if (storeItems != null && storeItems.Exists(i => i.sku == sku))
            return storeItems.Find(i => i.sku == sku);

        return null;
    }
    
    private void queryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfos)
    {
        inventoryReady = true;

        storeItems = new List<StoreItem>();

        //consume
        string[] skus = new string[purchases.Count];
        for (int i = 0; i < purchases.Count; i++)
            skus[i] = purchases[i].productId;

        GoogleIAB.consumeProducts(skus);
        
        foreach (GoogleSkuInfo sku in skuInfos)
        {
            StoreItem item = new StoreItem();
            item.currencyCode = sku.priceCurrencyCode;
            item.name = sku.title;
            item.price = sku.priceAmountMicros / 1000000f;
            item.sku = sku.productId;
            
            storeItems.Add(item);

            DataController.instance.setPriceOf(sku.productId, sku.price);
        }

        if (pricesChanged != null)
            pricesChanged();
    }

    private void authenticationFailed(string error)
    {
        Debug.Log("auth_fail");
        isLoggedIn = false;
        LoadingController.hide();

        //prefer logging out
        DataController.instance.rejectedSignIn = true;
    }

    private void authenticationSucceeded(string userId)
    {
        if (isLoggedIn)
            return;

        LoadingController.hide();

        Prime31.GPGPlayerInfo playerInfo = Prime31.PlayGameServices.getLocalPlayerInfo();

        playerName = playerInfo.name;
        DataController.instance.username = playerName;

        isLoggedIn = true;
        playerImageURL = playerInfo.avatarUrl;

        DataController.instance.rejectedSignIn = false;

        if (profileChanged != null)
            profileChanged();

        StartCoroutine(updatePicture());
    }

    private IEnumerator updatePicture()
    {
        WWW www = new WWW(playerImageURL);
        yield return www;

        if (www.error == null && www.texture != null && www.texture.width > 8 && www.texture.height > 8)
        {
            playerImageTexture = www.texture;

            if (profileImageChanged != null)
                profileImageChanged();
        }
    }

    public void userSignedOut()
    {
        isLoggedIn = false;

        DataController.instance.rejectedSignIn = true;

        if (profileChanged != null)
            profileChanged();
    }

    //localization
    private void checkLocalizationVersion()
    {
        if (DataController.instance.localizationVersion < syncedData.localizationVersion)
            StartCoroutine(updateLocalization());
    }

    private IEnumerator updateLocalization()
    {
        string langURL = "http://api.racing.example/static/localization/{version}.csv".Replace("{version}", syncedData.localizationVersion.ToString());

        WWW translationWWWData = new WWW(langURL);
        yield return translationWWWData;

        if (translationWWWData.error != null)
            yield break;

        Debug.Log("old lang: " + I2.Loc.LocalizationManager.CurrentLanguageCode);
        Debug.Log("old ver: " + DataController.instance.localizationVersion);

        string oldLang = I2.Loc.LocalizationManager.CurrentLanguageCode;
        I2.Loc.LocalizationManager.Sources[0].Import_CSV(string.Empty, translationWWWData.text, I2.Loc.eSpreadsheetUpdateMode.Replace, ',');
        I2.Loc.LocalizationManager.CurrentLanguageCode = oldLang;
        I2.Loc.LocalizationManager.LocalizeAll(false);

        DataController.instance.localizationVersion = syncedData.localizationVersion;

        Debug.Log("new lang: " + I2.Loc.LocalizationManager.CurrentLanguageCode);
        Debug.Log("new ver: " + DataController.instance.localizationVersion);

        Debug.Log("localization updated");
    }

    #region Heyzap Methods
    private static HZInterstitialAd.AdDisplayListener interstitialListener = delegate(string adState, string adTag)
    {
        if (adState.Equals("show"))
        {
            AudioListener.pause = true;
            Time.timeScale = 0;
        }

        if (adState.Equals("click"))
        {
            DataController.instance.adClicks++;
            analytics.LogEvent("AD", "Clicked Interstitial", string.Empty);
            analytics.LogItem(Utilities.uniqueID, "ADS", instance.syncedData.admobCPC, "USD", "Interstitial", "interstitial");
        }

        if (adState.Equals("hide"))
        {
            AudioListener.pause = false;
            Time.timeScale = 1;
        }
    };

    private static HZBannerAd.AdDisplayListener bannerListener = delegate(string adState, string adTag)
    {
        if (adState.Equals("click"))
        {
            DataController.instance.adClicks++;
            analytics.LogEvent("AD", "Clicked Banner", adTag);
            analytics.LogItem(Utilities.uniqueID, "ADS", instance.syncedData.admobCPC, "USD", "Banner", "banner");
        }
    };

    private static HZIncentivizedAd.AdDisplayListener incentivizedListener = delegate(string adState, string adTag)
    {
        if (adState.Equals("show"))
        {
            AudioListener.pause = true;
            Time.timeScale = 0;
        }

        if (adState.Equals("hide"))
        {
            AudioListener.pause = false;
            Time.timeScale = 1;
        }

        if (adState.Equals("incentivized_result_complete"))
        {
            if (incentivizedVideoCompleted != null)
                incentivizedVideoCompleted();
        }
    };

    private void cacheAndActivateVideoAds()
    {
        if (syncedData.videosEnabled)
        {
            HZIncentivizedAd.fetch("default");
        }
    }

    void localizationChanged()
    {
        checkLocalizationVersion();
    }

    void settingsReady()
    {
        GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_KEY");
        GoogleIAB.setAutoVerifySignatures(true);

        Prime31.PlayGameServices.init("YOUR_GOOGLE_CLIENT_ID", false, true, true);

        if (!DataController.instance.adFree)
        {
            HZBannerAd.setDisplayListener(bannerListener);
            HZInterstitialAd.setDisplayListener(interstitialListener);
            HZIncentivizedAd.setDisplayListener(incentivizedListener);

            HeyzapAds.start("YOUR_HEYZAP_PUBLISHER_ID", HeyzapAds.FLAG_NO_OPTIONS);
        }
        
        cacheAndActivateVideoAds();
        checkLocalizationVersion();
    }

    private void firstLaunch()
    {
        return;
    }

    public static void displayBanner()
    {
        if (DataController.instance.adFree)
            return;

        HZBannerAd.show(HZBannerAd.POSITION_BOTTOM);
    }

    public static void hideBanner()
    {
        HZBannerAd.hide();
    }

    public static void bannerClicked(object banner, System.EventArgs args)
    {
        DataController.instance.adClicks++;
        analytics.LogEvent("AD", "Clicked Banner", string.Empty);
        analytics.LogItem(Utilities.uniqueID, "ADS", instance.syncedData.admobCPC, "USD", "Banner", "banner");
    }

    public static void cacheInterstitial()
    {
        if (DataController.instance.adFree)
            return;

        if (!HZInterstitialAd.isAvailable("default"))
        {
            HZInterstitialAd.fetch("default");
            analytics.LogEvent("AD", "Fetch", "Interstitial");
        }
    }

    public static void displayInterstitial()
    {
        if (DataController.instance.adFree)
            return;

        if (HZInterstitialAd.isAvailable("default"))
        {
            HZInterstitialAd.show("default");
            DataController.instance.recordInterstitialDisplay();
            analytics.LogEvent("AD", "Display", "Interstitial");
        }
        else
        {
            HZInterstitialAd.fetch("default");
        }
    }

    public static bool interstitialReady { get { return HZInterstitialAd.isAvailable("default"); } }
    #endregion

    void init()
    {
        QualitySettings.SetQualityLevel(DataController.instance.qualityLevel);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        DataController.instance.launchCount++;
		#if !UNITY_EDITOR
        if (DataController.instance.launchCount == 1)
        {
            firstLaunch();
        }
		#endif
        
        if (DataController.instance.qualityLevel > 0)
            Application.targetFrameRate = 60;
        else
            Application.targetFrameRate = 0;

        for (int i = 0; i < cars.Count; i++)
        {
            CarData data = cars[i];
            data.index = i;
            
            for (int t = 0; t < data.availableTires.Length; t++)
            {
                data.availableTires[t].index = t;
            }

            for (int c = 0; c < data.availableColors.Length; c++)
            {
                data.availableColors[c].index = c;
            }

            for (int d = 0; d < data.availableDecals.Length; d++)
            {
                data.availableDecals[d].index = d;
            }
        }

        analytics = new GarnodorTools.Analytics("UA-XXXXXXXX-X", "Racing Fever",
            "1.5.7", true, "YOUR_FLURRY_APP_KEY_IOS", "YOUR_FLURRY_APP_KEY_ANDROID");

        registerForPushNotifications();
        setupLocalNotifications();

		if (!DataController.instance.rejectedSignIn)
            Prime31.PlayGameServices.attemptSilentAuthentication();

		cacheInterstitial();
    }

    void openedFromNotification(string extraData)
    {
        analytics.LogEvent("Push", "Clicked", extraData);
    }

    void setupLocalNotifications()
    {
        ////cancel non-triggered notifications
        if (DataController.instance.pushID1 != 0)
        {
            GarnodorTools.Notification.cancelNotification(DataController.instance.pushID1);
        }

        if (DataController.instance.pushID2 != 0)
        {
            GarnodorTools.Notification.cancelNotification(DataController.instance.pushID2);
        }

        if (DataController.instance.pushID3 != 0)
        {
            GarnodorTools.Notification.cancelNotification(DataController.instance.pushID3);
        }

        if (DataController.instance.pushID4 != 0)
        {
            GarnodorTools.Notification.cancelNotification(DataController.instance.pushID4);
            DataController.instance.pushID4 = 0;
        }

        if (DataController.instance.pushID5 != 0)
        {
            GarnodorTools.Notification.cancelNotification(DataController.instance.pushID5);
        }

		DataController.instance.pushID1 = GarnodorTools.Notification.scheduleNotification(86400, "Racing Fever", I2.Loc.ScriptLocalization.pushmessage1, I2.Loc.ScriptLocalization.pushmessage1, "push1", "small_notification", string.Empty, -1); //next day
		DataController.instance.pushID2 = GarnodorTools.Notification.scheduleNotification(604800, "Racing Fever", I2.Loc.ScriptLocalization.pushmessage, I2.Loc.ScriptLocalization.pushmessage, "push2", "small_notification", string.Empty, -1); //next week
		DataController.instance.pushID3 = GarnodorTools.Notification.scheduleNotification(2592000, "Racing Fever", I2.Loc.ScriptLocalization.pushmessage, I2.Loc.ScriptLocalization.pushmessage, "push3", "small_notification", string.Empty, -1); //next month

        if (DateTime.Today.DayOfWeek != DayOfWeek.Thursday && DateTime.Today.DayOfWeek != DayOfWeek.Friday)
        {
            int sec = (int)(DateTime.Today.Next(DayOfWeek.Saturday) - DateTime.Today).TotalSeconds;
			DataController.instance.pushID4 = GarnodorTools.Notification.scheduleNotification(sec, "Racing Fever", I2.Loc.ScriptLocalization.pushmessage, I2.Loc.ScriptLocalization.pushmessage, "push4", "small_notification", string.Empty, -1); //next saturday
        }

		DataController.instance.pushID5 = GarnodorTools.Notification.scheduleNotification(172800, "Racing Fever", I2.Loc.ScriptLocalization.pushmessage, I2.Loc.ScriptLocalization.pushmessage, "push5", "small_notification", string.Empty, -1); //next 2days
    }

    public void pushNotificationReceived(string jsonData)
    {
        Dictionary<string, object> json = Prime31.JsonExtensions.dictionaryFromJson(jsonData);

        if (json.ContainsKey("freeTicket"))
        {
            int ticket = Convert.ToInt32(json["freeTicket"]);
            DataController.instance.tickets += ticket;
            PopupController.display(I2.Loc.ScriptLocalization.congratulations, I2.Loc.ScriptLocalization.pushfreeticket.Replace("%1", ticket.ToString()));
            PopupController.addButton(I2.Loc.ScriptLocalization.no, null, PopupButtonColor.GRAY);
            PopupController.addButton(I2.Loc.ScriptLocalization.yes, delegate()
            {
                MenuController.instance.buttonBonusGameClicked();
            }, PopupButtonColor.YELLOW);
        }

        if (json.ContainsKey("freeCoin"))
        {
            int amount = Convert.ToInt32(json["freeCoin"]);
            DataController.instance.addCoins(amount, DataController.CoinTransactionType.PUSH);
            PopupController.display(I2.Loc.ScriptLocalization.congratulations, I2.Loc.ScriptLocalization.coinsadded);
            PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        }

        if (json.ContainsKey("freeCar") && json.ContainsKey("freeDuration"))
        {
            string car = (string)json["freeCar"];
            int duration = Convert.ToInt32(json["freeDuration"]);
            int now = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            int endDate = duration + now;
            int hours = Mathf.RoundToInt(duration / 3600f);

            DataController.instance.setCarFreeUntil(car, endDate);
            FreeCarPopupController.display(car, hours);
        }
    }

    public void referrerReceived(string referrer)
    {
        DataController.instance.referrer = referrer;
        syncedData.SyncWithWeb(SyncType.USER);
    }

    public void pushRegistrationComplete(string token)
    {
        DataController.instance.pushToken = token;
        syncedData.SyncWithWeb(SyncType.USER);
    }

    void registerForPushNotifications()
    {
        if (!DataController.instance.pushToken.Equals(string.Empty))
            return;

        GarnodorTools.Push.init();
    }

    public static void loginWithTestUser()
    {
        isLoggedIn = true;
		DataController.instance.username = playerName = "Test Driver";
		playerImageURL = "https://avatars.example/test-driver.jpg";

        if (profileChanged != null)
            profileChanged();

        instance.StartCoroutine(instance.updatePicture());
    }
}
