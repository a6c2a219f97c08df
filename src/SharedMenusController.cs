/*
 * Keeps the shared menu bar in step: Update copies DataController's coins and tickets into their
 * labels every frame with the N0 format, so 1234567 shows as 1,234,567 under an English culture,
 * and storeOpened and storeClosed hide and show the store button.
 */
using UnityEngine;
using UnityEngine.UI;

public class SharedMenusController : MonoBehaviour
{
    public GameObject storeButton;
    public Text coinsLabel;
    public Text ticketsLabel;

    static SharedMenusController _instance;

    public static SharedMenusController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<SharedMenusController>();
            }
            return _instance;
        }
    }

    void Update()
    {
        coinsLabel.text = DataController.instance.coins.ToString("N0");
        ticketsLabel.text = DataController.instance.tickets.ToString("N0");
    }

    public void storeOpened()
    {
        storeButton.SetActive(false);
    }

    public void storeClosed()
    {
        storeButton.SetActive(true);
    }
}
