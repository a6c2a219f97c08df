/*
 * Describes one promotional bundle from synced settings and resolves its display prices and
 * promoted flag through DataController. The price getters prefer a store-supplied price for the
 * SKU and fall back to the configured string; isPromoted is stored per id outside the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;

[Serializable]
public class Promotion
{
    public string id;

    public string imageURL;

    public int coins;

    public int tickets;

    public int duration;

    public string carModel;

    public bool noAD;

    public string SKU;

    public string oldSKU;

    public string price;

    public string oldPrice;

    [JsonIgnore]
    public string getPrice
    {
        get
        {
            // A non-null store price for SKU wins; otherwise the price string from settings is
            // shown.
            if (DataController.instance.getPriceOf(SKU) != null)
            {
                return DataController.instance.getPriceOf(SKU);
            }
            return price;
        }
    }

    [JsonIgnore]
    public string getOldPrice
    {
        get
        {
            // Same fallback for the old price, keyed by oldSKU and falling back to oldPrice.
            if (DataController.instance.getPriceOf(oldSKU) != null)
            {
                return DataController.instance.getPriceOf(oldSKU);
            }
            return oldPrice;
        }
    }

    [JsonIgnore]
    public bool isPromoted
    {
        get
        {
            return DataController.instance.isPromotionPromoted(id);
        }
        // Stored in DataController by promotion id, so separate Promotion objects with the same id
        // share the flag.
        set
        {
            DataController.instance.setPromotionPromoted(id, value);
        }
    }
}
