/*
 * Handles one purchase at a time through the billing events: it stores the caller's callback,
 * subscribes to the success and failure events and starts the purchase. Either event unsubscribes
 * both handlers, and finish calls the callback once with the outcome and message; a success also
 * consumes the product first.
 */
using System;

/// <summary>
/// Buys a consumable product through the billing plug-in and consumes it once bought.
/// </summary>
public static class IAP
{
    static Action<bool, string> pendingCallback;

    public static void purchaseConsumableProduct(string sku, Action<bool, string> callback)
    {
        pendingCallback = callback;
        GoogleIABManager.purchaseSucceededEvent += purchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent += purchaseFailed;
        GoogleIAB.purchaseProduct(sku);
    }

    static void purchaseSucceeded(GooglePurchase purchase)
    {
        GoogleIAB.consumeProducts(new string[] { purchase.productId });
        finish(true, string.Empty);
    }

    static void purchaseFailed(string message, int response)
    {
        finish(false, message);
    }

    static void finish(bool success, string message)
    {
        GoogleIABManager.purchaseSucceededEvent -= purchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent -= purchaseFailed;
        // The field is cleared before the call, so a callback that starts another purchase sets
        // its own callback without having it overwritten.
        Action<bool, string> callback = pendingCallback;
        pendingCallback = null;
        if (callback != null)
            callback(success, message);
    }
}
