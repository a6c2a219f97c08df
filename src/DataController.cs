/*
 * Keeps the player's saved values. Each property reads or writes its own ObscuredPrefs key on
 * every access, and nothing is cached in fields. The single instance is created on first use, and
 * its constructor records the install time only when no installTimeStamp key exists yet. Flags for
 * individual items use prefixed keys such as carPurchased_MODEL. Purchased SKUs and completed
 * offer apps are each kept as a comma list in one string, and recent coin transactions as a JSON
 * array in one string.
 */
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json.Linq;

/// <summary>
/// The player's saved data; every value lives in ObscuredPrefs.
/// </summary>
public class DataController
{
    public enum CoinTransactionType { QUEST, PUSH, STARTERPACK, FREEOFFER, PURCHASE }

    /// <summary>
    /// addCoins keeps only this many of the newest entries.
    /// </summary>
    const int keptCoinTransactions = 10;

    static DataController _instance;

    public static DataController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DataController();
            }
            return _instance;
        }
    }

    DataController()
    {
        // Only the first run writes the timestamp, so later launches keep the original install
        // time.
        if (!ObscuredPrefs.HasKey("installTimeStamp"))
        {
            installTimeStamp = Utilities.currentTimestamp;
        }
    }

    static int getInt(string key) { return ObscuredPrefs.GetInt(key); }
    static void setInt(string key, int value) { ObscuredPrefs.SetInt(key, value); }
    static string getString(string key) { return ObscuredPrefs.GetString(key); }
    static void setString(string key, string value) { ObscuredPrefs.SetString(key, value); }
    static bool getBool(string key) { return ObscuredPrefs.GetBool(key); }
    static void setBool(string key, bool value) { ObscuredPrefs.SetBool(key, value); }

    /// <summary>
    /// Every get and set goes to storage, so coins += n reads the key and then writes it back.
    /// </summary>
    public int coins { get { return getInt("coins"); } set { setInt("coins", value); } }
    public int tickets { get { return getInt("tickets"); } set { setInt("tickets", value); } }
    public int user_id { get { return getInt("user_id"); } set { setInt("user_id", value); } }
    public int wins { get { return getInt("wins"); } set { setInt("wins", value); } }
    public int launchCount { get { return getInt("launchCount"); } set { setInt("launchCount", value); } }
    public int qualityLevel { get { return getInt("qualityLevel"); } set { setInt("qualityLevel", value); } }
    public int localizationVersion { get { return getInt("localizationVersion"); } set { setInt("localizationVersion", value); } }
    public int pushID1 { get { return getInt("pushID1"); } set { setInt("pushID1", value); } }
    public int pushID2 { get { return getInt("pushID2"); } set { setInt("pushID2", value); } }
    public int pushID3 { get { return getInt("pushID3"); } set { setInt("pushID3", value); } }
    public int pushID4 { get { return getInt("pushID4"); } set { setInt("pushID4", value); } }
    public int pushID5 { get { return getInt("pushID5"); } set { setInt("pushID5", value); } }
    public int adClicks { get { return getInt("adClicks"); } set { setInt("adClicks", value); } }
    public int adImpressions { get { return getInt("adImpressions"); } set { setInt("adImpressions", value); } }
    public int miniGameSpinCount { get { return getInt("miniGameSpinCount"); } set { setInt("miniGameSpinCount", value); } }
    public int installTimeStamp { get { return getInt("installTimeStamp"); } set { setInt("installTimeStamp", value); } }
    public int lastFreeStoreVisitTime { get { return getInt("lastFreeStoreVisitTime"); } set { setInt("lastFreeStoreVisitTime", value); } }

    public string advertising_id { get { return getString("advertising_id"); } set { setString("advertising_id", value); } }
    public string username { get { return getString("username"); } set { setString("username", value); } }
    public string pushToken { get { return getString("pushToken"); } set { setString("pushToken", value); } }
    public string referrer { get { return getString("referrer"); } set { setString("referrer", value); } }
    public string purchasedSKUS { get { return getString("purchasedSKUS"); } set { setString("purchasedSKUS", value); } }
    public string offerAppCompleted { get { return getString("offerAppCompleted"); } set { setString("offerAppCompleted", value); } }
    public string latestCointransactions { get { return getString("latestCointransactions"); } set { setString("latestCointransactions", value); } }
    public string lastSelectedCarModel { get { return getString("lastSelectedCarModel"); } set { setString("lastSelectedCarModel", value); } }

    public bool rejectedSignIn { get { return getBool("rejectedSignIn"); } set { setBool("rejectedSignIn", value); } }
    public bool adFree { get { return getBool("adFree"); } set { setBool("adFree", value); } }
    public bool offerSigninCompleted { get { return getBool("offerSigninCompleted"); } set { setBool("offerSigninCompleted", value); } }
    public bool offerFacebookCompleted { get { return getBool("offerFacebookCompleted"); } set { setBool("offerFacebookCompleted", value); } }
    public bool offerRateCompleted { get { return getBool("offerRateCompleted"); } set { setBool("offerRateCompleted", value); } }
    public bool offerPlusOneCompleted { get { return getBool("offerPlusOneCompleted"); } set { setBool("offerPlusOneCompleted", value); } }
    public bool offerMailCompleted { get { return getBool("offerMailCompleted"); } set { setBool("offerMailCompleted", value); } }

    /// <summary>
    /// Adds the coins and keeps the latest transactions, which the settings sync sends to the server.
    /// </summary>
    public void addCoins(int amount, CoinTransactionType type)
    {
        coins += amount;

        // An empty string starts a new array; anything else is parsed as the stored JSON.
        JArray transactions = latestCointransactions == string.Empty ? new JArray() : JArray.Parse(latestCointransactions);
        // type is stored as the enum name, e.g. "QUEST", along with the signed amount and the
        // current timestamp.
        transactions.Add(new JObject { ["type"] = type.ToString(), ["amount"] = amount, ["time"] = Utilities.currentTimestamp });
        // Drops entries from the front, which is the oldest end; e.g. with 10 stored, adding one
        // makes 11 and the first is removed, leaving the newest 10 in time order.
        while (transactions.Count > keptCoinTransactions)
            transactions.RemoveAt(0);
        // Saved in compact form, with no whitespace.
        latestCointransactions = transactions.ToString(Newtonsoft.Json.Formatting.None);
    }

    public void addPurchasedSKU(string sku)
    {
        // SKUs are appended with commas and repeats are kept, e.g. "coins_1" followed by
        // "coins_1,coins_2".
        purchasedSKUS = purchasedSKUS == string.Empty ? sku : purchasedSKUS + "," + sku;
    }

    /// <summary>
    /// Car, offer-app-started and promotion flags each live under their own prefixed key, e.g.
    /// carPurchased_MODEL.
    /// </summary>
    public bool isCarPurchased(string model) { return getBool("carPurchased_" + model); }
    public void setCarPurchased(string model, bool purchased) { setBool("carPurchased_" + model, purchased); }
    public void setCarFreeUntil(string model, int timestamp) { setInt("carFreeUntil_" + model, timestamp); }

    public bool isOfferAppStarted(string package) { return getBool("offerAppStarted_" + package); }
    public void setOfferAppStarted(string package, bool started) { setBool("offerAppStarted_" + package, started); }

    public bool isOfferAppCompleted(string package)
    {
        // Matches whole comma-separated parts, so "a.b,a.bc" contains "a.b" but not "a".
        return offerAppCompleted.Split(',').Contains(package);
    }

    public void setOfferAppCompleted(string package)
    {
        // Appends a package only when it is absent, so this method never adds a duplicate.
        if (!isOfferAppCompleted(package))
            offerAppCompleted = offerAppCompleted == string.Empty ? package : offerAppCompleted + "," + package;
    }

    public bool isPromotionPromoted(string id) { return getBool("promotionPromoted_" + id); }
    public void setPromotionPromoted(string id, bool promoted) { setBool("promotionPromoted_" + id, promoted); }

    /// <summary>
    /// The store's price text for a SKU, or null while the store has not told it.
    /// </summary>
    public string getPriceOf(string sku)
    {
        // HasKey tells a price that was never set apart from one set to an empty string, so
        // callers receive null only when the store has not reported a price.
        return ObscuredPrefs.HasKey("price_" + sku) ? getString("price_" + sku) : null;
    }

    public void setPriceOf(string sku, string price) { setString("price_" + sku, price); }

    public void recordInterstitialDisplay()
    {
        // Goes through the property, which is a read of adImpressions followed by a write.
        adImpressions++;
    }
}
