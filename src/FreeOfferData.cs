/*
 * Describes one free-coin offer read from settings JSON and exposes started and completed flags
 * for it that are kept outside the object. Both flag properties switch on offerType: most types
 * map to one shared flag, while APP offers are keyed by appPackage in DataController so each app
 * keeps its own state. Completed flags live in DataController, but started flags for the non-app
 * types are static fields held only in memory, so every instance of the same type shares them.
 * Types with no case read false and ignore writes.
 */
using System;
using Newtonsoft.Json;

/// <summary>
/// Members are numbered from 0 in declaration order, so any data that stores these as numbers
/// depends on this order.
/// </summary>
public enum FreeOfferType
{
    SIGNIN = 0,
    FBLIKE,
    MAIL,
    TWITTER,
    RATE,
    PLUSONE,
    APP,
    VIDEO
}

[Serializable]
public class FreeOfferData
{
    public FreeOfferType offerType;

    public int coins;

    public double revenue;

    public string appName;

    public string appPackage;

    public string appLink;

    public string appIcon;

    /// <summary>
    /// JsonIgnore keeps this computed flag out of serialization; reads and writes go straight to
    /// shared state, so two offers of the same non-app type see the same value.
    /// </summary>
    [JsonIgnore]
    public bool offerStarted
    {
        get
        {
            switch (offerType)
            {
                case FreeOfferType.SIGNIN:
                    return FreeOfferData.offerSigninStarted;
                case FreeOfferType.FBLIKE:
                    return FreeOfferData.offerFacebookStarted;
                case FreeOfferType.RATE:
                    return FreeOfferData.offerRateStarted;
                case FreeOfferType.MAIL:
                    return FreeOfferData.offerMailStarted;
                case FreeOfferType.APP:
                    // APP offers are tracked per package name, so several app offers can be
                    // started independently.
                    return DataController.instance.isOfferAppStarted(appPackage);
            }
            // TWITTER, PLUSONE and VIDEO have no started flag and always read as not started.
            return false;
        }
        // Writes for types without a case are dropped.
        set
        {
            switch (offerType)
            {
                case FreeOfferType.SIGNIN:
                    FreeOfferData.offerSigninStarted = value;
                    break;
                case FreeOfferType.FBLIKE:
                    FreeOfferData.offerFacebookStarted = value;
                    break;
                case FreeOfferType.RATE:
                    FreeOfferData.offerRateStarted = value;
                    break;
                case FreeOfferType.MAIL:
                    FreeOfferData.offerMailStarted = value;
                    break;
                case FreeOfferType.APP:
                    DataController.instance.setOfferAppStarted(appPackage, value);
                    break;
            }
        }
    }

    /// <summary>
    /// Completion is read from DataController, so it lasts as long as DataController keeps it
    /// rather than living in this object.
    /// </summary>
    [JsonIgnore]
    public bool offerCompleted
    {
        get
        {
            switch (offerType)
            {
                case FreeOfferType.SIGNIN:
                    return DataController.instance.offerSigninCompleted;
                case FreeOfferType.FBLIKE:
                    return DataController.instance.offerFacebookCompleted;
                case FreeOfferType.RATE:
                    return DataController.instance.offerRateCompleted;
                // PLUSONE has a completed flag although it has no started flag.
                case FreeOfferType.PLUSONE:
                    return DataController.instance.offerPlusOneCompleted;
                case FreeOfferType.MAIL:
                    return DataController.instance.offerMailCompleted;
                case FreeOfferType.APP:
                    return DataController.instance.isOfferAppCompleted(appPackage);
            }
            return false;
        }
        set
        {
            switch (offerType)
            {
                case FreeOfferType.SIGNIN:
                    DataController.instance.offerSigninCompleted = value;
                    break;
                case FreeOfferType.FBLIKE:
                    DataController.instance.offerFacebookCompleted = value;
                    break;
                case FreeOfferType.RATE:
                    DataController.instance.offerRateCompleted = value;
                    break;
                case FreeOfferType.PLUSONE:
                    DataController.instance.offerPlusOneCompleted = value;
                    break;
                case FreeOfferType.MAIL:
                    DataController.instance.offerMailCompleted = value;
                    break;
                case FreeOfferType.APP:
                    // For APP the assigned value is not passed on; the call only names the
                    // package.
                    DataController.instance.setOfferAppCompleted(appPackage);
                    break;
            }
        }
    }
    /// <summary>
    /// Static and not serialized, so these started flags are shared across all offers and start
    /// false on each run.
    /// </summary>
    private static bool offerSigninStarted = false;
    private static bool offerFacebookStarted = false;
    private static bool offerRateStarted = false;
    private static bool offerMailStarted = false;
}
