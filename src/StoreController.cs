/*
 * Drives the store screen, which has a paid tab of coin packs and a free tab of reward offers.
 * display closes an idle mini game, hides the active menu screen, fills the coin-pack labels and
 * rebuilds the offers. updateOffers turns the synced offer list into FreeOffer objects and raises
 * offersChanged, and reward paths search that list by type. Rewards come from clicks, profile and
 * video events and app resume, and each reward credits coins and then rebuilds the offers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using I2.Loc;
using Prime31;
using UnityEngine.UI;
using GarnodorTools;

public class StoreController : MonoBehaviour{
	public GameObject storeGO;
	public GameObject paidTabGO;
	public GameObject freeTabGO;
	public Image paidTabButtonHighlight;
	public Text paidTabButtonLabel;
	public Image freeTabButtonHighlight;
	public Text freeTabButtonLabel;
	public GameObject noOffersLeftGO;
	float timePaused;
	public GameObject freeOfferPrefab;
	public Transform freeOffersContainer;
	public CoinPack[] coinPacks;
	/// <summary>
	/// Stays null until updateOffers first runs. getOfferWithType builds it on demand, and each
	/// rebuild replaces the whole list.
	/// </summary>
	private List<FreeOffer> offers;

	public delegate void offersChangedHandler();
	/// <summary>
	/// Raised at the end of every updateOffers run, including when no offers remain.
	/// </summary>
	public static event offersChangedHandler offersChanged;

	#region singleton

	static StoreController _instance;

	public static bool isOpen
	{
		get
		{
			return instance.storeGO.activeSelf;
		}
	}

	public static StoreController instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<StoreController>();
			}
			return _instance;
		}
	}

	#endregion

	/// <summary>
	/// Returns without opening while the mini game is open and busy. An idle, open mini game is
	/// closed through its back button first.
	/// </summary>
	public void display() {
		if (MiniGameController.isOpen) {
			if (MiniGameController.instance.isBusy) {
				return;
			}
			MiniGameController.instance.buttonBackClicked ();
		}

		MenuController.instance.hideActiveScreen();
		storeGO.SetActive(true);

		SharedMenusController.instance.storeOpened();

		updateCoinPackLabels();
		updateOffers();

		// Analytics
		ApplicationController.analytics.LogScreen("Store Paid");
	}

	void updateOffers() {
		offers = new List<FreeOffer>();

		// Remove old offers
		int numberOfChildren = freeOffersContainer.transform.childCount;
		// Destroys every existing child of the container, walking from the last index to the
		// first.
		for (int i = numberOfChildren - 1; i >= 0; i--)
		{
			Destroy(freeOffersContainer.transform.GetChild(i).gameObject);
		}
		// select offers
		foreach (FreeOfferData offerData in ApplicationController.instance.syncedData.freeOffers) {
			// add new offer 
			switch (offerData.offerType) {
			// These five offer types are listed only while they are not completed.
			case FreeOfferType.FBLIKE:
			case FreeOfferType.SIGNIN:
			case FreeOfferType.RATE:
			case FreeOfferType.PLUSONE:
			case FreeOfferType.MAIL:
				if (offerData.offerCompleted == false) {
					offers.Add(FreeOffer.newOffer(offerData, freeOfferPrefab));
				}
				break;
			// An app offer is listed if it was started from here or its package is not installed,
			// and only while it is not completed. An installed app the player never started from
			// here is hidden.
			case FreeOfferType.APP:
				// If task already started (If we started app from here)
				if (offerData.offerStarted || Sharing.IsAppInstalled(offerData.appPackage) == false) {
					// Show only offers, who hadn't finished yet
					if (offerData.offerCompleted == false) {
						offers.Add(FreeOffer.newOffer(offerData, freeOfferPrefab));
					}
				}
				break;
			case FreeOfferType.VIDEO:
				// A video offer is listed only while an incentivized ad is available for the
				// default placement; it has no completion check.
				if (HZIncentivizedAd.isAvailable("default")) {
					offers.Add(FreeOffer.newOffer(offerData, freeOfferPrefab));
				}
				break;
			}
		}

		// if we have free offers add them
		if (offers.Count > 0) {
			noOffersLeftGO.SetActive(false);
			foreach (FreeOffer offer in offers) {
				offer.container.transform.SetParent(freeOffersContainer, false);
			}
		} else {
			// Show Text
			noOffersLeftGO.SetActive(true);
		}
		if(offersChanged != null)
			offersChanged.Invoke();
	}

	/// <summary>
	/// Builds the offer list on first use, then returns the first offer of the given type, or null.
	/// </summary>
	public FreeOffer getOfferWithType(FreeOfferType offerType) {

		if(offers == null)
			updateOffers();

		return offers.FirstOrDefault(offer => offer.offerData.offerType == offerType);
	}

	/// <summary>
	/// Returns 0 when no offer of that type is currently listed, for example a sign-in offer that
	/// is already completed.
	/// </summary>
	public int getCoinsForOfferType(FreeOfferType offerType) {
		FreeOffer offer =  getOfferWithType(offerType);
		if(offer != null)
			return offer.offerData.coins;
		return 0;
	}

	/// <summary>
	/// Runs when the profile changes. When the player is logged in, it looks for the sign-in offer
	/// and rebuilds the list once if the offer is missing. If the offer is found and the saved
	/// sign-in flag is false, a started offer shows the congratulations popup, and an uncompleted
	/// offer credits its coins and is marked completed. The offers are then rebuilt so it drops
	/// out.
	/// </summary>
	private void updateGoogleProfile() {
		if (ApplicationController.isLoggedIn) {
			FreeOffer offer = getOfferWithType(FreeOfferType.SIGNIN);

			if(offer == null)
			{
				updateOffers();
				offer = getOfferWithType(FreeOfferType.SIGNIN);
			}

			if (offer != null && DataController.instance.offerSigninCompleted == false) {
				if (offer.offerData.offerStarted) {
					offer.offerData.offerStarted = false;
					PopupController.display(ScriptLocalization.congratulations, ScriptLocalization.coinsadded);
					PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
					// Analytics
					ApplicationController.analytics.LogEvent("Free Store", "Earned Coins", "Google+");
				}
				if (offer.offerData.offerCompleted == false) {
					DataController.instance.addCoins(offer.offerData.coins, DataController.CoinTransactionType.FREEOFFER);
					offer.offerData.offerCompleted = true;
				}
				updateOffers();
			}
		}
	}

	/// <summary>
	/// Unless forced, leaving from the paid tab with purchasedSKUS empty and no free-tab visit in
	/// the last 172800 s (48 hours) shows a free-coins prompt instead of closing.
	/// </summary>
	public void hide(bool force = false) {
		if (!force && paidTabGO.activeSelf && DataController.instance.purchasedSKUS.Equals (String.Empty) && DataController.instance.lastFreeStoreVisitTime < Utilities.currentTimestamp - 48*60*60) {
			PopupController.display(ScriptLocalization.freecoins, ScriptLocalization.wouldyoulikefreecoins);
			// No stamps the visit time and then calls hide again, so the repeat call passes the
			// time test and closes. Yes switches to the free tab and leaves the store open.
			PopupController.addButton(ScriptLocalization.no, () => {
				DataController.instance.lastFreeStoreVisitTime = Utilities.currentTimestamp;
				hide();}, PopupButtonColor.GRAY);
			PopupController.addButton(ScriptLocalization.yes, tabFreeClicked, PopupButtonColor.YELLOW);
			return;
		}
		SharedMenusController.instance.storeClosed();
		// A forced close skips the click sound and does not redisplay the active menu screen.
		if (!force) {
			MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
			MenuController.instance.displayActiveScreen();
		}
		storeGO.SetActive(false);
	}

	/// <summary>
	/// Credits the video offer's coins only for a finished ad, and only while a video offer is
	/// listed.
	/// </summary>
	void watchFinished(UnityEngine.Advertisements.ShowResult result) {
		FreeOffer offer = getOfferWithType(FreeOfferType.VIDEO);
		if (result == UnityEngine.Advertisements.ShowResult.Finished && offer != null) {
			DataController.instance.addCoins(offer.offerData.coins, DataController.CoinTransactionType.FREEOFFER);
			PopupController.display(ScriptLocalization.thankyou, ScriptLocalization.coinsadded);
			PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
			// Analytics
			ApplicationController.analytics.LogEvent("Free Store", "Earned Coins", "Video");
			updateOffers();
		}
	}

	/// <summary>
	/// Every subscription here is undone in OnDisable, so a disabled store receives no profile,
	/// video or offer events.
	/// </summary>
	void OnEnable() {
		ApplicationController.profileChanged += updateGoogleProfile;
		ApplicationController.incentivizedVideoCompleted += videoCompleted;
		SyncedData.offersChanged += updateOffers;
	}

	void OnDisable() {
		ApplicationController.profileChanged -= updateGoogleProfile;
		ApplicationController.incentivizedVideoCompleted -= videoCompleted;
		SyncedData.offersChanged -= updateOffers;
	}
	
	public void displayFacebookPage() {
		StartCoroutine(displayFacebookPageCoroutine());
	}

	/// <summary>
	/// Opens the app page link, waits one second, then measures the real time that passed. If less
	/// than three seconds passed, it opens the web page as well.
	/// </summary>
	IEnumerator displayFacebookPageCoroutine() {
		Application.OpenURL("fb://page/000000000000000");
		float currentTime = Time.realtimeSinceStartup;
		yield return new WaitForSeconds(1f);
		float passedTime = Time.realtimeSinceStartup - currentTime;
		if (passedTime < 3) {
			Application.OpenURL("https://www.facebook.com/examplegamepage");
		}
	}

	/// <summary>
	/// On pause it stores the real time. On resume after more than five seconds, started like, rate
	/// and mail offers are treated as done: they are credited and marked completed, and then the
	/// list is rebuilt.
	/// </summary>
	void OnApplicationPause(bool isClosed) {
		if (isClosed) {
			timePaused = Time.realtimeSinceStartup;
		} else if (timePaused > 0 && Time.realtimeSinceStartup - timePaused > 5) {
			if (offers != null) {
				foreach (FreeOffer offer in offers) {
					if (offer.offerData.offerStarted) {
						// Other started types are left to their own paths: sign-in through the
						// profile event, plus-one through its coroutine, and app offers on the
						// next click.
						switch (offer.offerData.offerType) {
						case FreeOfferType.FBLIKE:
						case FreeOfferType.RATE:
						case FreeOfferType.MAIL:
							offer.offerData.offerStarted = false;
							offer.offerData.offerCompleted = true;
							DataController.instance.addCoins(offer.offerData.coins, DataController.CoinTransactionType.FREEOFFER);
							PopupController.display(ScriptLocalization.thankyou, ScriptLocalization.coinsadded);
							PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
							// Analytics
							ApplicationController.analytics.LogEvent("Free Store", "Earned Coins", offer.offerData.offerType.ToString());
							break;
						}
					}
				}
			}
			updateOffers();
		}
	}

	/// <summary>
	/// Shows an error popup and stops when the inventory is not ready. buttonGO must be the
	/// container of one entry in coinPacks; that entry's sku selects the pack data whose coins, and
	/// ad-free flag if set, are granted on success.
	/// </summary>
	public void buttonCoinPackClicked(GameObject buttonGO) {
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (!ApplicationController.instance.checkIfInventoryReady()) {
			PopupController.display(ScriptLocalization.error, ScriptLocalization.payment_notready);
			PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
			return;
		}

		CoinPack coinPack = getCoinPackByGameObject(buttonGO);
		CoinPackData coinPackData = ApplicationController.instance.storedata.getCoinPackWithID(coinPack.sku);
		
		LoadingController.display();
		IAP.purchaseConsumableProduct(coinPack.sku, (success, message) => {
			LoadingController.hide();
			if (success) {
				DataController.instance.addCoins(coinPackData.coins, DataController.CoinTransactionType.PURCHASE);

				if (coinPackData.adFree) {
					DataController.instance.adFree = true;
				}
				MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
				
			} else {
				PopupController.display(ScriptLocalization.error, string.Format(ScriptLocalization.payment_failed, message));
				PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
			}
		});

		// Analytics
		ApplicationController.analytics.LogEvent("Paid Store", "Clicked", coinPack.sku);
	}
	
	/// <summary>
	/// Searches coinPacks in order by container reference and returns null when no pack matches.
	/// </summary>
	CoinPack getCoinPackByGameObject(GameObject go) {
		for (int i = 0; i < coinPacks.Length; i++) {
			if (coinPacks[i].container == go) {
				return coinPacks[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Advantage takes precedence over popular for the extra label text, and the extra badge shows
	/// if either is set. A positive discount replaces {0} in the localized discount text with the
	/// number, for example 20.
	/// </summary>
	void updateCoinPackLabels() {
		foreach(CoinPack coinPack in coinPacks) {
			CoinPackData coinPackData = ApplicationController.instance.storedata.getCoinPackWithID(coinPack.sku);
			
			//Init Values
			coinPack.coinsLabel.text = coinPackData.coins.ToString("N0");
			coinPack.priceLabel.text = coinPackData.price;
			coinPack.adFreeGO.SetActive(coinPackData.adFree);
			coinPack.extraGO.SetActive(coinPackData.advantage || coinPackData.popular);
			
			if (coinPackData.advantage) {
				coinPack.extraLabel.text = ScriptLocalization.advantage.ToUpper();
			} else if (coinPackData.popular) {
				coinPack.extraLabel.text = ScriptLocalization.popular.ToUpper();
			}
			
			if (coinPackData.discount > 0) {
				coinPack.discountGO.SetActive(true);
				coinPack.discountLabel.text = ScriptLocalization.discount.Replace("{0}", coinPackData.discount.ToString());
			} else {
				coinPack.discountGO.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Returns early when the free tab is already shown. Opening the tab stamps
	/// lastFreeStoreVisitTime, which restarts the 48-hour prompt check in hide.
	/// </summary>
	public void tabFreeClicked() {
		if (freeTabGO.activeSelf) {
			return;
		}
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		paidTabGO.SetActive(false);
		freeTabGO.SetActive(true);
		paidTabButtonHighlight.enabled = false;
		paidTabButtonLabel.color = new Color(0.67f, 0.67f, 0.67f, 1f);
		freeTabButtonLabel.color = Color.white;
		freeTabButtonHighlight.enabled = true;

		// Analytics
		ApplicationController.analytics.LogScreen("Store Free");

		DataController.instance.lastFreeStoreVisitTime = Utilities.currentTimestamp;
	}

	public void tabPaidClicked() {
		if (paidTabGO.activeSelf) {
			return;
		}
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		paidTabGO.SetActive(true);
		freeTabGO.SetActive(false);
		paidTabButtonHighlight.enabled = true;
		paidTabButtonLabel.color = Color.white;
		freeTabButtonLabel.color = new Color(0.67f, 0.67f, 0.67f, 1f);
		freeTabButtonHighlight.enabled = false;

		// Analytics
		ApplicationController.analytics.LogScreen("Store Paid");
	}

	/// <summary>
	/// Runs three seconds after the plus-one click. It hides the loading overlay, sets the plus-one
	/// flag, credits coins if a plus-one offer is still listed, and then rebuilds the offers.
	/// </summary>
	public IEnumerator hideLoadingController() {
		yield return new WaitForSeconds(3f);
		LoadingController.hide();

		DataController.instance.offerPlusOneCompleted = true;

		FreeOffer plusOneOffer = instance.getOfferWithType (FreeOfferType.PLUSONE);
		if (plusOneOffer != null) {
			DataController.instance.addCoins(plusOneOffer.offerData.coins, DataController.CoinTransactionType.FREEOFFER);
			PopupController.display(ScriptLocalization.thankyou, ScriptLocalization.coinsadded);
			PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
		}

		updateOffers ();
	}

	/// <summary>
	/// Handles the video-completed event. It returns without credit when no video offer is listed,
	/// the offer has no data, or the offer carries zero coins.
	/// </summary>
	void videoCompleted() {
		FreeOffer offer = getOfferWithType(FreeOfferType.VIDEO);
		if (offer == null || offer.offerData == null || offer.offerData.coins == 0)
			return;
		DataController.instance.addCoins(offer.offerData.coins, DataController.CoinTransactionType.FREEOFFER);
		PopupController.display(ScriptLocalization.thankyou, ScriptLocalization.coinsadded);
		PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
		// Analytics
		ApplicationController.analytics.LogEvent("Free Store", "Earned Coins", "Video");
		updateOffers();
	}

	/// <summary>
	/// Five types mark the offer as started and send the player out. Their credit comes later
	/// through the resume, profile or plus-one paths.
	/// </summary>
	public void buttonOfferClicked(FreeOffer offer) {
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		switch (offer.offerData.offerType) {
		case FreeOfferType.SIGNIN:
			offer.offerData.offerStarted = true;
			Prime31.PlayGameServices.authenticate();
			break;
		case FreeOfferType.FBLIKE:
			offer.offerData.offerStarted = true;
			displayFacebookPage();
			break;
		case FreeOfferType.RATE:
			offer.offerData.offerStarted = true;
			Application.OpenURL("market://details?id=com.example.game");
			break;
		case FreeOfferType.PLUSONE:
			offer.offerData.offerStarted = true;
			LoadingController.display();
			StartCoroutine(hideLoadingController());
			Sharing.PlusOne ("https://market.android.com/details?id=com.example.game");
			break;
		case FreeOfferType.MAIL:
			offer.offerData.offerStarted = true;
			Sharing.EmailInvite(ScriptLocalization.invitesubject, 
				ScriptLocalization.invitetext + " " + ApplicationController.instance.syncedData.campaignAudiR8Link);
			break;
		case FreeOfferType.APP:
			// App offers take two clicks. The first marks the offer started, opens the app link
			// and rebuilds the list. The next click grants coins once the package is installed,
			// rebuilds, and launches the app; if the package is not installed, it shows a download
			// prompt instead.
			if (offer.offerData.offerStarted) {
				if (Sharing.IsAppInstalled(offer.offerData.appPackage)) {
					offer.offerData.offerStarted = false;
					offer.offerData.offerCompleted = true;
					DataController.instance.addCoins(offer.offerData.coins, DataController.CoinTransactionType.FREEOFFER);
					PopupController.display(ScriptLocalization.thankyou, ScriptLocalization.coinsadded);
					PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
					// Analytics
					ApplicationController.analytics.LogEvent("Free Store", "Earned Coins", offer.offerData.offerType.ToString());
					ApplicationController.analytics.LogItem(DataController.instance.user_id+offer.offerData.appPackage,"Free Coins",offer.offerData.revenue,"USD",offer.offerData.appName,offer.offerData.appPackage);
					updateOffers();
					Sharing.LaunchApp(offer.offerData.appPackage);
				} else {
					PopupController.display(ScriptLocalization.error, ScriptLocalization.pleasemakesuredownload);
					PopupController.addButton(ScriptLocalization.cancel.ToUpper(), null, PopupButtonColor.GRAY);
					PopupController.addButton(ScriptLocalization.download.ToUpper(), () => {
						Application.OpenURL(offer.offerData.appLink);
					}, PopupButtonColor.YELLOW);
				}
			} else {
				offer.offerData.offerStarted = true;
				Application.OpenURL(offer.offerData.appLink);
				updateOffers();
			}
			break;
		case FreeOfferType.VIDEO:
			if (HZIncentivizedAd.isAvailable("default")) {
				MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
				HZIncentivizedAd.show("default");
			}
			break;
		}
	}
}

/// <summary>
/// Holds the scene references for one coin-pack button. It is matched to store data by sku and to
/// clicks by container.
/// </summary>
[Serializable]
public class CoinPack {
	public string sku;
	public GameObject container;
	public Text coinsLabel;
	public Text priceLabel;
	public GameObject extraGO;
	public Text extraLabel;
	public GameObject adFreeGO;
	public GameObject discountGO;
	public Text discountLabel;
}
