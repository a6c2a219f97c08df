/*
 * Shows a timed starter-pack offer panel and sells the pack as a consumable purchase. display
 * waits for the end of the frame, fills the labels from the synced pack and store prices, shows
 * the container, and enables the component so Update can refresh the countdown. The panel hides
 * and the component is disabled when the countdown reaches zero or a purchase succeeds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;
using System;

public class StarterPackController : MonoBehaviour {
	public GameObject container;
	public RawImage carImage;
	public Text coinLabel;
	public Text ticketLabel;
	public Text oldPriceLabel;
	public Text priceLabel;
	public Text timeLeftLabel;
	static StarterPackController _instance;
	/// <summary>
	/// Starts at -5 so the first timer check passes. Because it is static, the one-second throttle
	/// is shared, so updateValues keeps the old countdown text if a refresh ran less than a second
	/// earlier.
	/// </summary>
	public static float lastTimerUpdate = -5f;
	public static bool isTimerActive;

	public static StarterPackController instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<StarterPackController>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Returns without changes when no starter pack is synced. Otherwise it prefers the
	/// store-reported current and old prices and falls back to the synced pack's own price strings
	/// when the store returns none.
	/// </summary>
	void updateValues() {
		if(ApplicationController.instance.syncedData.starterPack == null)
			return;

		// Load starter pack car model
		carImage.texture = MultiPlayerRenderCamera.instance.getCarTexture(ApplicationController.instance.syncedData.starterPack.carModel);

		// Init Coins
		coinLabel.text = string.Format(ScriptLocalization.bonus_coin, ApplicationController.instance.syncedData.starterPack.coins.ToString("N0"));

		// Init Ticket
		ticketLabel.text = string.Format(ScriptLocalization.bonus_ticket, ApplicationController.instance.syncedData.starterPack.tickets);

		// Init price
		if(DataController.instance.getPriceOf("starter_pack") != null)
			priceLabel.text = DataController.instance.getPriceOf("starter_pack");
		else
			priceLabel.text = ApplicationController.instance.syncedData.starterPack.price;

		// Init old price
		if (DataController.instance.getPriceOf("starter_pack_old") != null)
			oldPriceLabel.text = DataController.instance.getPriceOf("starter_pack_old");
		else
			oldPriceLabel.text = ApplicationController.instance.syncedData.starterPack.oldPrice;

		// Init count down
		updateTimer();
	}

	public IEnumerator displayDelayed() {
		// Wait until end of the frame, because we need destroyed awards scene to recreate starterpack scene for reset
		yield return new WaitForEndOfFrame ();
		updateValues();
		container.SetActive(true);
	}

	// This method is capital for resetting. Be careful when you are changing
	public static void display() {
		instance.StartCoroutine (instance.displayDelayed ());
		// Enabling the component lets Update keep calling updateTimer; hide turns it off again.
		instance.enabled = true;
	}

	public void buttonCloseClicked() {
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		hide();
	}
	
	void Update() {
		updateTimer();
	}

	private void updateTimer() {
		// Allows at most one refresh per second of game time. The pack check comes after the time
		// test, so a missing pack leaves lastTimerUpdate untouched.
		if (lastTimerUpdate < Time.time - 1) {
			if(ApplicationController.instance.syncedData.starterPack == null)
				return;
			
			lastTimerUpdate = Time.time;
			
			int nowSinceEpoch = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
			int installTimeStamp = DataController.instance.installTimeStamp;

			// Remaining seconds are install time plus pack duration minus now. For example,
			// install 1000, duration 3600 and now 2000 give 2600 s, shown as 00:43:20.
			TimeSpan timeLeft = TimeSpan.FromSeconds(installTimeStamp + ApplicationController.instance.syncedData.starterPack.duration - nowSinceEpoch);

			// Hours come from the floored TotalHours, so they are not capped at 23: 90000 s shows
			// as 25:00:00.
			timeLeftLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", Mathf.FloorToInt((float)timeLeft.TotalHours), timeLeft.Minutes, timeLeft.Seconds);

			if (timeLeft.TotalSeconds < 1) {
				hide();
				MenuController.instance.displayStarterPackIcon();
			}
		}
	}

	public static bool isOpen {
		get {
			return instance.container.activeSelf;
		}
	}

	public void hide() {
		container.SetActive(false);
		instance.enabled = false;
	}

	public void buttonBuyClicked() {
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		LoadingController.display();
		IAP.purchaseConsumableProduct("starter_pack", (success, message) => {
			LoadingController.hide();
			if (success) {
				DataController.instance.addCoins(ApplicationController.instance.syncedData.starterPack.coins, DataController.CoinTransactionType.STARTERPACK);
				DataController.instance.tickets += ApplicationController.instance.syncedData.starterPack.tickets;
				DataController.instance.setCarPurchased(ApplicationController.instance.syncedData.starterPack.carModel, true);
				DataController.instance.lastSelectedCarModel = ApplicationController.instance.syncedData.starterPack.carModel;

				// Reset starter timer for reset
				DataController.instance.installTimeStamp = 1;
				// Setting installTimeStamp to 1 makes the remaining time 1 + duration - now, which
				// is negative for any current clock, so later timer checks treat the offer as
				// expired.
				hide();
			} else {
				PopupController.display(ScriptLocalization.error, message);
				PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.GRAY);
			}
		});
		ApplicationController.analytics.LogEvent("Paid Store", "Clicked", "starter_pack");
	}
}
