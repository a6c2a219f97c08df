/*
 * One entry in the store's list of free offers. newOffer clones a template, binds it to its
 * FreeOfferData and fills the title and coin labels. The title is the localized text for the offer
 * type, the app's own name for app offers, or the enum name for any other type.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class FreeOffer : MonoBehaviour
{
    public GameObject container;
    public Text titleLabel;
    public Text coinsLabel;
    [NonSerialized]
    public FreeOfferData offerData;

    public static FreeOffer newOffer(FreeOfferData data, GameObject prefab)
    {
        // Instantiated without a parent, so the new offer sits at the scene root until the caller
        // moves it.
        GameObject go = Instantiate(prefab) as GameObject;
        FreeOffer offer = go.GetComponent<FreeOffer>();
        offer.offerData = data;
        offer.titleLabel.text = offer.title;
        // N0 groups thousands and shows no decimals, following the current culture; e.g. 5000
        // shows as +5,000 in an English culture.
        offer.coinsLabel.text = "+" + data.coins.ToString("N0");
        return offer;
    }

    string title
    {
        get
        {
            switch (offerData.offerType)
            {
                case FreeOfferType.SIGNIN:
                    return ScriptLocalization.offersignin;
                case FreeOfferType.FBLIKE:
                    return ScriptLocalization.offerfblike;
                case FreeOfferType.MAIL:
                    return ScriptLocalization.offermail;
                case FreeOfferType.RATE:
                    return ScriptLocalization.offerrate;
                case FreeOfferType.PLUSONE:
                    return ScriptLocalization.offerplusone;
                case FreeOfferType.VIDEO:
                    return ScriptLocalization.offervideo;
                case FreeOfferType.APP:
                    return offerData.appName;
            }
            return offerData.offerType.ToString();
        }
    }
}
