/*
 * Holds server-driven settings, restores the last copy saved in obscured prefs at Init, then keeps
 * it current by posting player state to a sync endpoint and applying the returned settings. Init
 * applies the cached JSON before setting isReady, so that first copy fires no change events;
 * SyncWithWeb then starts a coroutine that waits while another sync is running. Each sync sends
 * FormData, parses a SyncData reply, saves and applies its settings through the same
 * reflection-based copy, and may update the user id. Listeners subscribe to the static events to
 * learn which groups of settings changed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using System.Reflection;

[Serializable]
public class SyncedData
{

    /// <summary>
    /// Every public instance field here is copied by reflection in SetValuesWithObject, so adding a
    /// public field makes it part of the synced and cached settings automatically.
    /// </summary>
    public List<ExitApp> exitApps;
    public List<MultiPlayerGameType> gameTypes;
    public List<Promotion> promotions;
    public StarterPackData starterPack;
    public List<FreeOfferData> freeOffers;
    public List<string> skus;

    public int interstitialsMinInterval;
    public int interstitialsMinIntervalMulti;

    /// <summary>
    /// Fields whose names start with "campaign" form one group: a change to any of them raises
    /// campaignsChanged.
    /// </summary>
    public string campaignAudiR8Link;
    public int campaignAudiR8Count;
    public bool videosEnabled;

    public bool multiplayerEnabled;
    public bool newVersion;
    public int multiplayerCarLimit;
    public float admobCPC;

    public float rematchMaxDiff;
    public float rematchPercent;
    public int freeCoinsForMultiplayer;

    /// <summary>
    /// A change in this number raises localizationChanged.
    /// </summary>
    public int localizationVersion;
    public string countryCode;
    public string countryName;
    /// <summary>
    /// Init compares the cached settings' versionCode against this instance's value to decide
    /// whether the cache is still usable.
    /// </summary>
    public int versionCode;

    /// <summary>
    /// False until Init has applied the cached settings, which suppresses change events during that
    /// first copy.
    /// </summary>
    private bool isReady;
    /// <summary>
    /// True for the duration of one web request; WaitAndSync polls it so requests do not overlap.
    /// </summary>
    private bool isSyncing;

    public delegate void offersChangedHandler();
    public static event offersChangedHandler offersChanged;

    public delegate void exitAppsChangedHandler();
    public static event exitAppsChangedHandler exitAppsChanged;

    public delegate void localizationChangedHandler();
    public static event localizationChangedHandler localizationChanged;

    public delegate void campaignsChangedHandler();
    public static event campaignsChangedHandler campaignsChanged;

    public delegate void videoSettingsChangedHandler();
    public static event videoSettingsChangedHandler videoSettingsChanged;

    public delegate void settingsReadyHandler();
    public static event settingsReadyHandler settingsReady;

    public delegate void skusChangedHandler();
    public static event skusChangedHandler skusChanged;

    public void Init()
    {
        // The cached settings JSON is only parsed when a non-empty string was stored.
        string dataString = ObscuredPrefs.GetString("settings");
        if (dataString != string.Empty)
        {
            try
            {
                SyncedData data = JsonConvert.DeserializeObject<SyncedData>(dataString);
                // Cached settings with a lower versionCode than this instance are discarded and
                // the key deleted, so the next sync replaces them.
                if (data.versionCode >= versionCode)
                {
                    SetValuesWithObject(data);
                }
                else
                {
                    ObscuredPrefs.DeleteKey("settings");
                }
            }
            catch
            {
                // A cache that fails to parse is logged and ignored; current values stay and the
                // web sync below still runs.
                Debug.Log("Settings deserilization error");
            }
        }

        // Set only after the cache copy so that copy raised no events; a full sync is then queued.
        isReady = true;
        SyncWithWeb(SyncType.ALL);
    }

    /// <summary>
    /// Copies each public field from data into this object, skipping null values. Old and new
    /// values are compared by their JSON text, so lists with equal contents count as unchanged.
    /// Value-type fields are never null and are always overwritten.
    /// </summary>
    private void SetValuesWithObject(SyncedData data)
    {
        Type t = this.GetType();
        FieldInfo[] fi = t.GetFields();

        bool setSKUs = false;
        bool setOffers = false;
        bool setSettings = false;
        bool setSettingsBool = false;
        bool setExitApps = false;
        bool setCampaigns = false;

        foreach (FieldInfo prop in fi)
        {
            // Both values are read before SetValue so the comparison still sees the old value.
            object oldValue = prop.GetValue(this);
            object value = prop.GetValue(data);
            string oldValueString = JsonConvert.SerializeObject(oldValue);
            string valueString = JsonConvert.SerializeObject(value);

            // Change detection runs only after Init; each field name matches at most one branch of
            // the chain, and a flag once set is not tested again.
            if (isReady)
            {
                if (!setSKUs && prop.Name.Equals("skus") && !oldValueString.Equals(valueString))
                {
                    setSKUs = true;
                }
                else if (!setSettings && prop.Name.Equals("localizationVersion") && !oldValueString.Equals(valueString))
                {
                    setSettings = true;
                }
                else if (!setExitApps && prop.Name.Equals("exitApps") && !oldValueString.Equals(valueString))
                {
                    setExitApps = true;
                }
                else if (!setOffers && prop.Name.Equals("freeOffers") && !oldValueString.Equals(valueString))
                {
                    setOffers = true;
                }
                else if (!setCampaigns && prop.Name.StartsWith("campaign") && !oldValueString.Equals(valueString))
                {
                    setCampaigns = true;
                }
                else if (!setSettingsBool && prop.Name.Equals("videosEnabled") && !oldValueString.Equals(valueString))
                {
                    setSettingsBool = true;
                }
            }

            // A null field, as when the JSON lacked it, keeps the current value; a reply with no
            // exitApps, for example, leaves the old list in place.
            if (value != null)
            {
                prop.SetValue(this, value);
            }
        }

        // Events fire only after every field is copied, so handlers see the complete new settings;
        // the order is SKUs, offers, localization, exit apps, campaigns, video.
        if (setSKUs)
        {
            if (skusChanged != null) skusChanged();
        }

        if (setOffers)
        {
            if (offersChanged != null) offersChanged();
        }

        if (setSettings)
        {
            if (localizationChanged != null) localizationChanged();
        }

        if (setExitApps)
        {
            if (exitAppsChanged != null) exitAppsChanged();
        }

        if (setCampaigns)
        {
            if (campaignsChanged != null) campaignsChanged();
        }

        if (setSettingsBool)
        {
            if (videoSettingsChanged != null) videoSettingsChanged();
        }
    }

    /// <summary>
    /// Builds the POST body from player state held by DataController and ApplicationController; it
    /// is static and reads only those singletons, so it is rebuilt fresh for every sync.
    /// </summary>
    public static WWWForm FormData(SyncType syncType)
    {
        WWWForm form = new WWWForm();
        form.AddField("id", DataController.instance.user_id);
        form.AddField("uuid", SystemInfo.deviceUniqueIdentifier);
        form.AddField("os", "android");

        // The player id field is added only when signed in to the games service.
        if (Prime31.PlayGameServices.isSignedIn())
        {
            form.AddField("gpgs_id", Prime31.PlayGameServices.getLocalPlayerInfo().playerId);
        }

		form.AddField("sync_type", syncType.ToString());

		form.AddField("name", DataController.instance.username);
		form.AddField("wins", DataController.instance.wins);
		form.AddField("token", DataController.instance.pushToken);
		form.AddField("launchcount", DataController.instance.launchCount);
		form.AddField("coins", DataController.instance.coins);
		form.AddField("purchased_skus", DataController.instance.purchasedSKUS);
		form.AddField("offer_app_completed", DataController.instance.offerAppCompleted);
		form.AddField("tickets", DataController.instance.tickets);

		// Each purchased car adds another "cars[]" entry; no entry is added when none are owned.
		foreach (CarData cd in ApplicationController.instance.cars)
		{
			if (cd.isPurchased)
			{
				form.AddField("cars[]", cd.model);
			}
		}

		form.AddField("minigame_spin_count", DataController.instance.miniGameSpinCount);
		form.AddField("user_id", DataController.instance.user_id);
		form.AddField("advertising_id", DataController.instance.advertising_id); //Advertising id
		form.AddField("ad_impressions", DataController.instance.adImpressions);
		form.AddField("ad_clicks", DataController.instance.adClicks);
		form.AddField("referrer", DataController.instance.referrer);
        form.AddField("language", I2.Loc.LocalizationManager.CurrentLanguageCode);
        form.AddField("version", 49);
        form.AddField("quality", DataController.instance.qualityLevel);
        form.AddField("coin_transactions", DataController.instance.latestCointransactions);
        return form;
    }

    /// <summary>
    /// Runs on ApplicationController's coroutine runner because this class is not a MonoBehaviour;
    /// each queued call waits until the running sync clears isSyncing.
    /// </summary>
    public void SyncWithWeb(SyncType syncType)
    {
        ApplicationController.instance.StartCoroutine(WaitAndSync(syncType));
    }

    public IEnumerator WaitAndSync(SyncType syncType)
    {
        // Polls every half second; SyncWithWebEnumerator sets isSyncing before its first yield, so
        // a second waiter resuming in the same frame sees it and keeps waiting.
        while (isSyncing)
        {
            yield return new WaitForSeconds(0.5f);
        }
        ApplicationController.instance.StartCoroutine(SyncWithWebEnumerator(syncType));
    }

    public IEnumerator SyncWithWebEnumerator(SyncType syncType)
    {
        // Set before the request so waiting calls hold back until the flag is cleared at the end.
        isSyncing = true;
        WWWForm form = FormData(syncType);
        WWW www = new WWW("https://sync-server.example/cmd/sync", form);
        yield return www;
        if (www.error == null)
        {
            try
            {
                SyncData data = JsonConvert.DeserializeObject<SyncData>(www.text);
                if (data != null)
                {
                    // USER syncs never touch settings; the other types save the raw settings JSON
                    // for the next Init, apply it with change events, then raise settingsReady.
                    if (syncType != SyncType.USER && data.settings != null)
                    {
                        ObscuredPrefs.SetString("settings", JsonConvert.SerializeObject(data.settings));
                        SetValuesWithObject(data.settings);
                        if (settingsReady != null) settingsReady();
                    }
                    // SETTINGS syncs never change the user id, and a zero or negative id in the
                    // reply is ignored.
                    if (syncType != SyncType.SETTINGS && data.userID > 0)
                    {
                        DataController.instance.user_id = data.userID;
                    }
                }
                else
                {
                    Debug.Log("gecersiz settings datasi");
                }
            }
            catch (Exception e)
            {
                // Parse or handler errors are logged together with the raw reply; the flag is
                // still cleared below.
                Debug.Log(www.text);
                Debug.Log(e.Message);
            }
        }
        // Reached on success and on network error alike, so the request is released and isSyncing
        // reset in both cases.
        www.Dispose();

        isSyncing = false;
    }
}

/// <summary>
/// Reply shape: settings are applied and cached, and userID is assigned to the player.
/// </summary>
public class SyncData
{
    public SyncedData settings;
    public int userID;
}

/// <summary>
/// ALL updates both settings and user id, USER only the id, SETTINGS only the settings.
/// </summary>
public enum SyncType { ALL, USER, SETTINGS }
