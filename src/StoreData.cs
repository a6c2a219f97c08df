/*
 * Holds the coin and ticket packs sold in the store. Lookups overlay the price that DataController
 * reports for a pack.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class StoreData
{
	public List<CoinPackData> coinPacks;
	public List<TicketPackData> ticketPacks;

    /// <summary>
    /// Coin packs are matched by sku and return null when none match. A non-null DataController
    /// price overwrites the price field on the list entry itself, so later reads see the new value.
    /// </summary>
    public CoinPackData getCoinPackWithID(string id)
    {
        CoinPackData coinPack = null;

        if (coinPacks.Exists(i => i.sku == id))
        {
            coinPack = coinPacks.Find(i => i.sku == id);

            if (DataController.instance.getPriceOf(coinPack.sku) != null)
                coinPack.price = DataController.instance.getPriceOf(coinPack.sku);
        }

        return coinPack;
    }

    /// <summary>
    /// Same as the coin lookup, but ticket packs are matched by their id field instead of a sku.
    /// </summary>
    public TicketPackData getTicketPackWithID(string id)
    {
        TicketPackData ticketPack = null;

        if (ticketPacks.Exists(i => i.id == id))
        {
            ticketPack = ticketPacks.Find(i => i.id == id);

            if (DataController.instance.getPriceOf(ticketPack.id) != null)
                ticketPack.price = DataController.instance.getPriceOf(ticketPack.id);
        }

        return ticketPack;
    }
}

public class StoreItem
{
    public string name;
    public string sku;
    /// <summary>
    /// Price in whole currency units, for example 1990000 micros becomes 1.99.
    /// </summary>
    public double price;
    public string currencyCode;
}

[Serializable]
public class CoinPackData
{
	public string sku;
	public int coins;
	public int discount;
	public string price;
    public bool adFree;
    public bool advantage;
    public bool popular;
}

[Serializable]
public class TicketPackData
{
    public string id;
    public int ticket;
    public string price;
    public bool adFree;
}
