/*
 * Shows ticket packs, fills their labels from store data and runs a consumable purchase when a
 * pack's button is clicked. A click finds the pack by its container object, buys its product
 * through the payment layer and, on success, credits tickets, may enable ad-free mode, raises
 * ticketPurchased and closes the panel. Visibility is the container's active state, and the
 * instance is found lazily in the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Newtonsoft.Json;
using Prime31;
using CodeStage.AntiCheat.ObscuredTypes;

public class TicketStoreController : MonoBehaviour
{
    public GameObject container;

    public TicketPack[] ticketPacks;

    public delegate void TicketPurchasedDelegate();
    public static event TicketPurchasedDelegate ticketPurchased;

    private static TicketStoreController _instance;

    /// <summary>
    /// Found by scene search on first use and cached; a destroyed object compares equal to null in
    /// Unity, so the next access searches again.
    /// </summary>
    public static TicketStoreController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TicketStoreController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Goes through instance, so it searches the scene if nothing is cached.
    /// </summary>
    public static bool isOpen
    {
        get
        {
            return instance.container.activeSelf;
        }
    }

    public void hide()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        container.SetActive(false);
        // Resets the time scale to normal on closing, whatever it was before.
        Time.timeScale = 1;
    }

    /// <summary>
    /// Labels are refreshed before showing, so current store prices replace the configured ones
    /// whenever they are available.
    /// </summary>
    public static void display()
    {
        instance.updateTicketPackLabels();
        instance.container.SetActive(true);
    }

    public void buttonTicketPackClicked(GameObject buttonGO)
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        // Without a ready inventory the purchase is not started and an error popup is shown.
        if (!ApplicationController.instance.checkIfInventoryReady())
        {
            PopupController.display(ScriptLocalization.error, ScriptLocalization.payment_notready);
            PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
            return;
        }

        // The clicked button must be one of the packs' containers; the pack id then selects the
        // product data.
        TicketPack ticketPack = getTicketPackByGameObject(buttonGO);
        TicketPackData td = ApplicationController.instance.storedata.getTicketPackWithID(ticketPack.id);

        LoadingController.display();
        // The callback runs when the purchase finishes; the loading overlay stays up until then.
        IAP.purchaseConsumableProduct(td.id, (bool success, string message) =>
        {
            LoadingController.hide();
            if (success)
            {
                // Tickets grow by the pack's amount, e.g. 50 held plus a 100 pack gives 150;
                // adFree is only switched on here, never off.
                DataController.instance.tickets += td.ticket;
                if (td.adFree)
                {
                    DataController.instance.adFree = true;
                }
                
                if (ticketPurchased != null)
                {
                    ticketPurchased();
                }
                MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
                hide();
            }
            else
            {
                PopupController.display(ScriptLocalization.error, string.Format(ScriptLocalization.payment_failed, message));
                PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
            }
        });

        // Logged right after the purchase starts, before its outcome is known.
        ApplicationController.analytics.LogEvent("Ticket Store", "Clicked", td.id);
    }

    private TicketPack getTicketPackByGameObject(GameObject go)
    {
        for (int i = 0; i < ticketPacks.Length; i++)
        {
            if (ticketPacks[i].container == go)
            {
                return ticketPacks[i];
            }
        }
        return null;
    }

    private void updateTicketPackLabels()
    {
        foreach (TicketPack pack in ticketPacks)
        {
            TicketPackData td = ApplicationController.instance.storedata.getTicketPackWithID(pack.id);
            // N0 adds group separators and no decimals, so 1500 shows as 1,500 in cultures that
            // use commas.
            pack.countLabel.text = td.ticket.ToString("N0");
            // Store price when available, otherwise the pack's configured price.
            pack.priceLabel.text = DataController.instance.getPriceOf(pack.id) ?? td.price;
        }
    }
}

/// <summary>
/// Inspector wiring for one pack: its product id, the button object used to identify clicks, and
/// the two labels.
/// </summary>
[System.Serializable]
public class TicketPack
{
    public string id;
    public GameObject container;
    public Text countLabel;
    public Text priceLabel;
}
