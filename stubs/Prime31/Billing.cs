// Stand-in for the Google Play billing plug-in: a store catalogue from catalogue.csv; purchases answer unpaid unless a test approves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine.StandIn;

public class GooglePurchase
{
    public string orderId, productId, originalJson, signature;
}

public class GoogleSkuInfo
{
    public string productId, title, price, priceCurrencyCode;
    public long priceAmountMicros;
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string, int> purchaseFailedEvent;

    internal static void billingSupported() { billingSupportedEvent?.Invoke(); }
    internal static void inventory(List<GooglePurchase> p, List<GoogleSkuInfo> s) { queryInventorySucceededEvent?.Invoke(p, s); }
    internal static void purchased(GooglePurchase p) { purchaseSucceededEvent?.Invoke(p); }
    internal static void failed(string message, int code) { purchaseFailedEvent?.Invoke(message, code); }
}

public static class GoogleIAB
{
    /// <summary>Set by a test's own call only: the stand-in then approves purchases; otherwise every purchase is unpaid.</summary>
    public static bool approvePurchases;
    static List<GooglePurchase> ownedPurchases;
    static List<GooglePurchase> owned { get { return ownedPurchases ?? (ownedPurchases = new List<GooglePurchase>()); } }

    static List<GoogleSkuInfo> catalogue()
    {
        using StreamReader reader = new StreamReader(typeof(GoogleIAB).Assembly.GetManifestResourceStream("catalogue.csv"));
        return reader.ReadToEnd().Split('\n').Skip(1).Where(l => l.Trim().Length > 0).Select(l => l.Trim().Split(','))
            .Select(c => new GoogleSkuInfo { productId = c[0], title = c[1], priceAmountMicros = long.Parse(c[2]), priceCurrencyCode = c[3], price = c[4] }).ToList();
    }

    /// <summary>
    /// publicKey is ignored and billing is always reported as supported on a later frame; the real
    /// plug-in connects to Google Play and can report billing as unsupported.
    /// </summary>
    public static void init(string publicKey)
    {
        Host.log("[Billing] init");
        Host.later(GoogleIABManager.billingSupported);
    }

    /// <summary>
    /// Empty here; the real plug-in uses this to switch local checking of signatures against the
    /// public key.
    /// </summary>
    public static void setAutoVerifySignatures(bool verify) { }

    public static void queryInventory(string[] skus)
    {
        Host.log("[Billing] queryInventory " + string.Join(",", skus));
        List<GoogleSkuInfo> found = catalogue().Where(s => skus.Contains(s.productId)).ToList();
        List<GooglePurchase> purchases = owned.ToList();
        Host.later(() =>
        {
            Host.log("[Billing] inventory: " + found.Count + " products, " + purchases.Count + " owned");
            GoogleIABManager.inventory(purchases, found);
        });
    }

    public static void purchaseProduct(string sku)
    {
        GoogleSkuInfo item = catalogue().FirstOrDefault(s => s.productId == sku);
        if (!approvePurchases || item == null)
        {
            string message = item == null ? "Item unavailable" : "Payment declined";
            Host.log("[Billing] purchase " + sku + ": " + message);
            Host.later(() => GoogleIABManager.failed(message, item == null ? 4 : 1));
            return;
        }
        GooglePurchase purchase = new GooglePurchase { orderId = "GPA." + Guid.NewGuid().ToString("N").Substring(0, 16), productId = sku };
        purchase.originalJson = JsonConvert.SerializeObject(new { purchase.orderId, purchase.productId, purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
        purchase.signature = Signing.sign(purchase.originalJson);
        owned.Add(purchase);
        Host.log("[Billing] purchase " + sku + ": approved, order " + purchase.orderId);
        Host.later(() => GoogleIABManager.purchased(purchase));
    }

    public static void consumeProducts(string[] skus)
    {
        owned.RemoveAll(p => skus.Contains(p.productId));
        if (skus.Length > 0) Host.log("[Billing] consumed " + string.Join(",", skus));
    }
}

/// <summary>The stand-in store's purchase signatures, which the server stand-in checks.</summary>
internal static class Signing
{
    /// <summary>
    /// Purchases are signed with HMAC-SHA256 under a key drawn anew each run, not with Google
    /// Play's RSA key, so a signature from an earlier run never verifies.
    /// </summary>
    static readonly byte[] key = RandomNumberGenerator.GetBytes(32);

    internal static string sign(string json) { return Convert.ToBase64String(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(json ?? ""))); }
    internal static bool verify(string json, string signature) { return signature == sign(json); }
}
