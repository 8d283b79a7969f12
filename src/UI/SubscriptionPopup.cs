/*
 * Drives one popup that shows either a subscription offer or a purchasable pack (starter pack or
 * limited-time offer), chosen by the mode passed to Initialization. Initialization stores the
 * mode, sets the background and tab sprites, then builds the matching content. Subscription mode
 * hides every perk object and re-enables a capped set picked from the user's pack flags. Pack
 * modes do the same with the pack item objects and fill in the price and coin text. The pack items
 * chosen stay in _packItemsList, which the public success handlers later walk to grant each item
 * by its GameObject name, and the bottom tab buttons re-run Initialization with another mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevToDev;
using Manager;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class SubscriptionPopup : Popup
	{
		[Header("Popup modes")] public GameObject SubscriptionModeGameObject;
		public GameObject PackModeGameObject;
		[Header("Popup mode")] public GameObject PopupBackgroundGameObject;
		[Header("Slider mode")] public GameObject SliderBackgroundGameObject;
		public GameObject BottomButtonsBoxGameObject;
		[Space] public Button VipButton;
		public Button SaleButton;
		[Space] public Image VipButtonImage;
		public Image SaleButtonImage;
		[Space] public Sprite[] BottomButtonSprite;
		[Header("Subscription")] 
		public Text TryForFreeText;
		public RectTransform TitleTextRectTransform;
		public RectTransform BossImageBoxRectTransform;
		public RectTransform ContentViewRectTransform;
		public RectTransform FreeButtonRectTransform;
		public RectTransform BlueButtonOneRectTransform;
		public RectTransform BlueButtonTwoRectTransform;
		[Space] 
		public GameObject BonusCoinGameObject;
		public GameObject RemoveAdsGameObject;
		public GameObject FasterBarrelGameObject;
		public GameObject UnlimitedEnergyGameObject;
		public GameObject CoinProductionGameObject;
		public GameObject BetterBarrel2GameObject;
		public GameObject BetterBarrel3GameObject;
		public GameObject BetterBarrel4GameObject;
		public GameObject BetterBarrel5GameObject;
		public GameObject MoreMysteryGameObject;

		[Header("Packs")]
		public Text TimerText;
		public Text BuyButtonPriceText;
		public Text LimitedTimeOfferCoinText;
		[Space] 
		public GameObject LimitedTimeOfferGameObject;
		[Space] 
		public GameObject ItemMoreMysteryGameObject;
		public GameObject ItemPermanent2XGameObject;
		public GameObject ItemUnlimitedEnergyGameObject;
		public GameObject ItemBetterBarrel3GameObject;
		public GameObject ItemBetterBarrel4GameObject;
		public GameObject ItemBetterBarrel5GameObject;
		public GameObject ItemRemoveAdsGameObject;
		public GameObject ItemFasterBarrelGameObject;
		public GameObject ItemBonusCoinGameObject;

		[Header("URLs")] 
		public string PrivacyPolicyUrl;
		public string TermsOfUseUrl;
		public RectTransform PrivacyPolicyContentRectTransform;

		/// <summary>
		/// Set first in Initialization and read by SetPopupView, AddPackItemToList, CloseButtonOn
		/// and the button handlers, so it must be assigned before any of them runs.
		/// </summary>
		private SubscriptionMode _subscriptionMode;
		/// <summary>
		/// Filled by SetLimitedTimeOfferItems and walked by BuyItemsOnList, so a pack purchase
		/// grants exactly what the last pack-mode Initialization displayed; it stays null until a
		/// pack mode has been built.
		/// </summary>
		private List<GameObject> _packItemsList;
		/// <summary>
		/// Rebuilt on every subscription-mode Initialization and holds at most three perk objects.
		/// </summary>
		private List<GameObject> _subscriptionItemsList;

		/// <summary>
		/// Entry point for every mode switch, with Subscription as the default; values outside the
		/// three cases build no content but still switch to the pack view.
		/// </summary>
		public void Initialization(SubscriptionMode mode = SubscriptionMode.Subscription)
		{
			// Stored before SetPopupView because that method picks the tab sprite order from
			// _subscriptionMode.
			_subscriptionMode = mode;
			
			SetPopupView(Manager.DataManager.instance.userData.IsPremiumMember);
			switch (mode)
			{
				case SubscriptionMode.Subscription:
					InitializeSubscriptionMode();
					break;
				case SubscriptionMode.StarterPack:
					InitializeStarterPackMode();
					break;
				case SubscriptionMode.LimitedTimeOffer:
					InitializeLimitedTimeOfferMode();
					break;
			}

			bool isSubscriptionMode = mode == SubscriptionMode.Subscription;
			SubscriptionModeGameObject.gameObject.SetActive(isSubscriptionMode);
			PackModeGameObject.gameObject.SetActive(!isSubscriptionMode);
			
			// The limited-offer object is shown in both pack modes, including the starter pack,
			// and hidden only in subscription mode.
			LimitedTimeOfferGameObject.SetActive(!isSubscriptionMode);
			if (!isSubscriptionMode)
			{
				// Pack modes reset the popup's own anchored position to the origin; subscription
				// mode leaves it where it was.
				GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			}
		}

		private void SetPopupView(bool popupMode)
		{
			// The argument is overwritten here, so the Center branch is taken and the slider
			// background and bottom buttons are hidden whatever IsPremiumMember holds.
			popupMode = true;
			if (popupMode)
			{
				PopupAnimTypeEnum = PopupAnimType.Center;
			}
			else
			{
				PopupAnimTypeEnum = PopupAnimType.Slider;
			}

			// The sale tab is interactable only when at least one of the two pack timers is
			// positive; SaleButtonOn checks the same two timers.
			bool haveTimer = Manager.DataManager.instance.userData.starterPackTime > 0 || 
			                      Manager.DataManager.instance.userData.limitedOfferPackTime > 0;
			
			PopupBackgroundGameObject.SetActive(popupMode);
			SliderBackgroundGameObject.SetActive(!popupMode);
			BottomButtonsBoxGameObject.SetActive(!popupMode);

			// Sprite 0 marks the selected tab: the VIP tab gets it in subscription mode and the
			// sale tab in either pack mode, so BottomButtonSprite needs at least two entries.
			if (_subscriptionMode == SubscriptionMode.Subscription)
			{
				VipButtonImage.sprite = this.BottomButtonSprite[0];
				SaleButtonImage.sprite = this.BottomButtonSprite[1];
			}
			else
			{
				VipButtonImage.sprite = this.BottomButtonSprite[1];
				SaleButtonImage.sprite = this.BottomButtonSprite[0];
			}

			this.SaleButton.interactable = haveTimer;
		}

		//--------------------Subscription mode---------------------------
		
		private void InitializeSubscriptionMode()
		{
			CloseAllSubscriptionItems();
			SetSubscriptionItems();
			
			// Version 1 selects layout A and any other value, including 0, selects layout B; the
			// Premium layout is not chosen from here.
			int subscriptionPopupVersion = Manager.GameController.instance.AbTestingManager.CurrentTestingData.SubscriptionPopupVersion;
			if (subscriptionPopupVersion == 1)
			{
				SetContenetPositionsAndScale(SubscriptionView.A);
			}
			else
			{
				SetContenetPositionsAndScale(SubscriptionView.B);
			}
			
			// Resets the privacy policy content to the origin on every subscription-mode build.
			PrivacyPolicyContentRectTransform.anchoredPosition = Vector2.zero;
		}
		
		/// <summary>
		/// Applies hard-coded positions, scales and sizes for one of three layouts and sets the
		/// button label through I2 localization. A shows one large free button with no boss image
		/// or blue buttons; B shows the boss image and both blue buttons, with the content at half
		/// scale and the free button at 0.7; Premium enlarges the boss image and uses the third
		/// label key. Each branch returns, so any other enum value changes nothing.
		/// </summary>
		public void SetContenetPositionsAndScale(SubscriptionView viewEnum)
		{
			if (viewEnum == SubscriptionView.A)
			{
				TitleTextRectTransform.anchoredPosition = Vector2.down * 225;
				TitleTextRectTransform.localScale = Vector3.one;
				BossImageBoxRectTransform.gameObject.SetActive(false);

				ContentViewRectTransform.anchoredPosition = Vector2.up * 250;
				ContentViewRectTransform.localScale = Vector3.one;
				
				FreeButtonRectTransform.anchoredPosition = Vector2.down * 260;
				FreeButtonRectTransform.localScale = Vector3.one;
				FreeButtonRectTransform.sizeDelta = new Vector2(740, 248);

				BlueButtonOneRectTransform.gameObject.SetActive(false);
				BlueButtonTwoRectTransform.gameObject.SetActive(false);

				TryForFreeText.text =
					I2.Loc.LocalizationManager.GetTranslation("Sheet1/Subscription_button");
				return;
			}

			if (viewEnum == SubscriptionView.B)
			{
				TitleTextRectTransform.anchoredPosition = Vector2.down * 200;
				TitleTextRectTransform.localScale = Vector3.one * .9f;
				BossImageBoxRectTransform.gameObject.SetActive(true);
				BossImageBoxRectTransform.anchoredPosition = Vector2.zero;
				BossImageBoxRectTransform.localScale = Vector3.one;
				
				ContentViewRectTransform.anchoredPosition = Vector2.up * 480;
				ContentViewRectTransform.localScale = Vector3.one * .5f;
				
				FreeButtonRectTransform.anchoredPosition = Vector2.down * 87.5f;
				FreeButtonRectTransform.localScale = Vector3.one * .7f;
				FreeButtonRectTransform.sizeDelta = new Vector2(800, 248);
				
				BlueButtonOneRectTransform.gameObject.SetActive(true);
				BlueButtonTwoRectTransform.gameObject.SetActive(true);
				
				TryForFreeText.text =
					I2.Loc.LocalizationManager.GetTranslation("Sheet1/Subscription_button");

				return;
			}
			if (viewEnum == SubscriptionView.Premium)
			{
				TitleTextRectTransform.anchoredPosition = Vector2.down * 200;
				TitleTextRectTransform.localScale = Vector3.one * .9f;
				BossImageBoxRectTransform.gameObject.SetActive(true);
				BossImageBoxRectTransform.anchoredPosition = Vector2.down * 105;
				BossImageBoxRectTransform.localScale = Vector3.one * 1.2f;
				
				ContentViewRectTransform.anchoredPosition = Vector2.up * 460;
				ContentViewRectTransform.localScale = Vector3.one * .63f;
				
				FreeButtonRectTransform.anchoredPosition = Vector2.down * 260;
				FreeButtonRectTransform.localScale = Vector3.one;
				FreeButtonRectTransform.sizeDelta = new Vector2(650, 248);

				BlueButtonOneRectTransform.gameObject.SetActive(false);
				BlueButtonTwoRectTransform.gameObject.SetActive(false);
				// Only the Premium layout hides the bottom button box; A and B leave it as
				// SetPopupView set it.
				BottomButtonsBoxGameObject.SetActive(false);
				
				TryForFreeText.text =
					I2.Loc.LocalizationManager.GetTranslation("Sheet1/Subscription_button_3");
				return;
			}
		}

		/// <summary>
		/// Hides all ten perk objects so SetSubscriptionItems starts from nothing; without it,
		/// perks from an earlier Initialization would stay visible.
		/// </summary>
		private void CloseAllSubscriptionItems()
		{
			BonusCoinGameObject.SetActive(false);
			CoinProductionGameObject.SetActive(false);
			RemoveAdsGameObject.SetActive(false);
			FasterBarrelGameObject.SetActive(false);
			UnlimitedEnergyGameObject.SetActive(false);
			BetterBarrel2GameObject.SetActive(false);
			BetterBarrel3GameObject.SetActive(false);
			BetterBarrel4GameObject.SetActive(false);
			BetterBarrel5GameObject.SetActive(false);
			MoreMysteryGameObject.SetActive(false);
		}
		
		private void SetSubscriptionItems()
		{
			// Bonus coin and coin production are always shown and do not count toward the
			// three-item cap.
			BonusCoinGameObject.SetActive(true);
			CoinProductionGameObject.SetActive(true);
			
			_subscriptionItemsList = new List<GameObject>();
			// Items are added only for keys whose flag is false.
			var availablePackets = Manager.DataManager.instance.userData.GetAvailablePacks();
			// Remove ads and more mystery share this first slot: more mystery is added here only
			// when the remove-ads flag is true.
			if (!availablePackets[Manager.Purchaser.REMOVE_ADS])
			{
				AddSubscriptionItemToList(RemoveAdsGameObject);
			}
			else if (!availablePackets[Manager.Purchaser.MORE_MYSTERY])
			{
				AddSubscriptionItemToList(MoreMysteryGameObject);
			}

			if (!availablePackets[Manager.Purchaser.FASTER_BARREL])
			{
				AddSubscriptionItemToList(FasterBarrelGameObject);
			}
			
			if (!availablePackets[Manager.Purchaser.UNLIMITED_ENERGY])
			{
				AddSubscriptionItemToList(UnlimitedEnergyGameObject);
			}

			// Only the first false flag in this chain adds an object, and that object is one tier
			// above the key checked; for example, BETTER_BARREL true and BETTER_BARREL_2 false
			// adds BetterBarrel3.
			if (!availablePackets[Manager.Purchaser.BETTER_BARREL])
			{
				AddSubscriptionItemToList(BetterBarrel2GameObject);
			}
			else if(!availablePackets[Manager.Purchaser.BETTER_BARREL_2])
			{
				AddSubscriptionItemToList(BetterBarrel3GameObject);
			}
			else if(!availablePackets[Manager.Purchaser.BETTER_BARREL_3])
			{
				AddSubscriptionItemToList(BetterBarrel4GameObject);
			}
			else if(!availablePackets[Manager.Purchaser.BETTER_BARREL_4])
			{
				AddSubscriptionItemToList(BetterBarrel5GameObject);
			}
			
			// Offers more mystery again when remove ads took the first slot, and Contains prevents
			// a duplicate; the cap still keeps it out if three items are already listed.
			if (!availablePackets[Manager.Purchaser.MORE_MYSTERY] && !_subscriptionItemsList.Contains(MoreMysteryGameObject))
			{
				AddSubscriptionItemToList(MoreMysteryGameObject);
			}

			// Calling SetAsFirstSibling in list order leaves the last-added item at the top, so
			// items appear in reverse order of insertion.
			foreach (var item in _subscriptionItemsList)
			{
				item.transform.SetAsFirstSibling();
				item.SetActive(true);
			}
		}
		
		private void AddSubscriptionItemToList(GameObject item)
		{
			// Count > 2 stops at three items and drops later candidates silently, so the order of
			// the checks above sets their priority.
			if (_subscriptionItemsList.Count > 2)
				return;
			
			_subscriptionItemsList.Add(item);
		}
		
		//-------------Pack mode--------------------------
		
		private void InitializeStarterPackMode()
		{
			// Starter pack mode logs its open event, then shows the starter package price.
			DevToDev.Analytics.CustomEvent("$Starter_pack_popup_open");
			
			SetBuyPriceText(false);
			InitializePackContent();
		}

		private void InitializeLimitedTimeOfferMode()
		{
			DevToDev.Analytics.CustomEvent("$Limited_offer_pack_popup_open");
			
			SetBuyPriceText(true);
			InitializePackContent();
		}

		/// <summary>
		/// SetCoinsText runs first because it computes and stores the coin reward that the success
		/// handlers credit later.
		/// </summary>
		private void InitializePackContent()
		{
			SetCoinsText();

			CloseAllLimitedTimeOfferItems();
			SetLimitedTimeOfferItems();
		}
		
		private void CloseAllLimitedTimeOfferItems()
		{
			ItemMoreMysteryGameObject.SetActive(false);
			ItemPermanent2XGameObject.SetActive(false);
			ItemUnlimitedEnergyGameObject.SetActive(false);
			ItemBetterBarrel3GameObject.SetActive(false);
			ItemBetterBarrel4GameObject.SetActive(false);
			ItemBetterBarrel5GameObject.SetActive(false);
			ItemRemoveAdsGameObject.SetActive(false);
			ItemFasterBarrelGameObject.SetActive(false);
			ItemBonusCoinGameObject.SetActive(false);
		}
		
		private void SetLimitedTimeOfferItems()
		{
			// Bonus coin is always shown and is not part of _packItemsList, so the item cap never
			// removes it.
			ItemBonusCoinGameObject.gameObject.SetActive(true);
			
			_packItemsList = new List<GameObject>();
			var availablePackets = Manager.DataManager.instance.userData.GetAvailablePacks();
			if (!availablePackets[Manager.Purchaser.REMOVE_ADS])
			{
				AddPackItemToList(ItemRemoveAdsGameObject);	
			}

			// This chain starts at BETTER_BARREL_2, so the lowest barrel tier a pack offers is 3,
			// one tier above the subscription chain's lowest.
			if (!availablePackets[Manager.Purchaser.BETTER_BARREL_2])
			{
				AddPackItemToList(ItemBetterBarrel3GameObject);	
			}
			else if (!availablePackets[Manager.Purchaser.BETTER_BARREL_3])
			{
				AddPackItemToList(ItemBetterBarrel4GameObject);	
			}
			else if (!availablePackets[Manager.Purchaser.BETTER_BARREL_4])
			{
				AddPackItemToList(ItemBetterBarrel5GameObject);	
			}

			if (!availablePackets[Manager.Purchaser.FASTER_BARREL])
			{
				AddPackItemToList(ItemFasterBarrelGameObject);	
			}
			
			if (!availablePackets[Manager.Purchaser.MORE_MYSTERY])
			{
				AddPackItemToList(ItemMoreMysteryGameObject);	
			}
			
			if (!availablePackets[Manager.Purchaser.UNLIMITED_ENERGY])
			{
				AddPackItemToList(ItemUnlimitedEnergyGameObject);	
			}

			if (!availablePackets[Manager.Purchaser.PERMANENT_2X])
			{
				AddPackItemToList(ItemPermanent2XGameObject);	
			}

			// Plus images are switched on for every listed item, and the one on the last-added
			// item is hidden below.
			foreach (var item in _packItemsList)
			{
				item.transform.SetAsFirstSibling();
				item.SetActive(true);
				var plusImage = item.transform.Find("PlusImage");
				if (plusImage != null)
				{
					plusImage.gameObject.SetActive(true);
				}
			}

			// The last-added item was moved to first sibling by the loop above; an empty list
			// yields null and nothing is hidden.
			var lastItem = _packItemsList.LastOrDefault();
			var lastChildPlusImage = lastItem != null ? lastItem.transform.Find("PlusImage") : null;
			if (lastChildPlusImage != null)
			{
				lastChildPlusImage.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Payers and starter-pack mode allow two items, stopping once Count &gt; 1; non-payers in
		/// limited-offer mode get one. For example, a non-payer with the remove-ads and
		/// faster-barrel flags both false sees only remove ads.
		/// </summary>
		private void AddPackItemToList(GameObject item)
		{
			if (GetIsUserPayer() || _subscriptionMode == SubscriptionMode.StarterPack)
			{
				if (_packItemsList.Count > 1)
					return;
			}
			else
			{
				if (_packItemsList.Count > 0)
					return;
			}
			
			_packItemsList.Add(item);
		}

		/// <summary>
		/// Counts the same candidates as SetLimitedTimeOfferItems, with no cap and without bonus
		/// coin, and returns true only for two or more. For example, only the remove-ads flag false
		/// gives 1 and returns false.
		/// </summary>
		public bool GetShowOffer()
		{
			int itemsCount = 0;
			var availablePackets = Manager.DataManager.instance.userData.GetAvailablePacks();
			if (!availablePackets[Manager.Purchaser.REMOVE_ADS])
			{
				itemsCount++;
			}
			
			if (!availablePackets[Manager.Purchaser.BETTER_BARREL_2])
			{
				itemsCount++;
			}
			else if (!availablePackets[Manager.Purchaser.BETTER_BARREL_3])
			{
				itemsCount++;
			}
			else if (!availablePackets[Manager.Purchaser.BETTER_BARREL_4])
			{
				itemsCount++;
			}

			if (!availablePackets[Manager.Purchaser.FASTER_BARREL])
			{
				itemsCount++;
			}
			
			if (!availablePackets[Manager.Purchaser.MORE_MYSTERY])
			{
				itemsCount++;
			}
			
			if (!availablePackets[Manager.Purchaser.UNLIMITED_ENERGY])
			{
				itemsCount++;
			}

			if (!availablePackets[Manager.Purchaser.PERMANENT_2X])
			{
				itemsCount++;
			}

			return itemsCount > 1;
		}
		
		/// <summary>
		/// Limited-offer mode prices by payer status, using the expensive product for payers and
		/// the cheap-with-ads product for others; starter mode uses the starter package. The
		/// interpolated string adds a literal $ before the price.
		/// </summary>
		private void SetBuyPriceText(bool limitedTimeOfferMode)
		{
			BuyButtonPriceText.text = limitedTimeOfferMode ? 
				$"${Manager.GameController.instance.purchaser.GetProductPriceById(GetIsUserPayer() ? Manager.Purchaser.LIMITED_TIME_OFFER_EXPENSIVE: Manager.Purchaser.LIMITED_TIME_OFFER_CHEAP_WITH_ADS)}"
				: $"${Manager.GameController.instance.purchaser.GetProductPriceById(Manager.Purchaser.STARTER_PACKAGE)}";
		}
		
		private void SetCoinsText()
		{
			// Reward = coins per second × 5400 × coinXer, stored in userData so later success
			// handlers credit the same amount. For example, 10 per second with coinXer 2 gives
			// 108000.
			Manager.DataManager.instance.userData.starterPackCoinsCount =
				(decimal)Manager.GameController.instance.GetCoinsPerSecond() * (5400 * (decimal) Manager.DataManager.instance.userData.coinXer);
			LimitedTimeOfferCoinText.text = $"{Manager.GameController.GetCoinsText(Manager.DataManager.instance.userData.starterPackCoinsCount)} Coins";
		}
		
		/// <summary>
		/// Sets the same payer-dependent price as SetBuyPriceText(true).
		/// </summary>
		private void SetLimitedTimeOfferPriceText()
		{
			BuyButtonPriceText.text =
				$"${Manager.GameController.instance.purchaser.GetProductPriceById(GetIsUserPayer() ? Manager.Purchaser.LIMITED_TIME_OFFER_EXPENSIVE : Manager.Purchaser.LIMITED_TIME_OFFER_CHEAP_WITH_ADS)}";
		}

		private bool GetIsUserPayer() => Manager.DataManager.instance.userData.IsUserPayer();

		/// <summary>
		/// Credits the coin reward computed at display time and zeroes starterPackTime, so
		/// SaleButtonOn and the sale tab stop offering the starter pack. It then grants the listed
		/// items, closes the popup, and syncs and saves progress.
		/// </summary>
		public void StarterPackSuccess()
		{
			DevToDev.Analytics.CustomEvent("$Starter_pack_bought");
			// The int cast truncates the decimal for the analytics call only; coinsCount below
			// receives the full decimal amount.
			DevToDev.Analytics.CurrencyAccrual((int)Manager.DataManager.instance.userData.starterPackCoinsCount, "Gold", AccrualType.Purchased);
			
			Manager.DataManager.instance.userData.coinsCount += Manager.DataManager.instance.userData.starterPackCoinsCount;
			Manager.DataManager.instance.userData.starterPackTime = 0;
			
			BuyItemsOnList();
			CloseButtonOn();
			
			Manager.DataManager.instance.SynchLocalProgress();
			Manager.DataManager.instance.SaveProgressToFirebase();
		}

		/// <summary>
		/// Like StarterPackSuccess, but it leaves limitedOfferPackTime unchanged.
		/// </summary>
		public void ExpensiveLimitedTimeOfferSuccess()
		{
			DevToDev.Analytics.CustomEvent("$Expensive_pack_bought");
			DevToDev.Analytics.CurrencyAccrual((int)Manager.DataManager.instance.userData.starterPackCoinsCount, "Gold", AccrualType.Purchased);
			
			Manager.DataManager.instance.userData.coinsCount += Manager.DataManager.instance.userData.starterPackCoinsCount;
			
			BuyItemsOnList();
			CloseButtonOn();
			
			Manager.DataManager.instance.SynchLocalProgress();
			Manager.DataManager.instance.SaveProgressToFirebase();
		}

		private void BuyItemsOnList()
		{
			// Grants whatever the last pack-mode build put in the list, so it needs
			// SetLimitedTimeOfferItems to have run first.
			foreach (var item in _packItemsList)
			{
				BuyItemByName(item.name);
			}
		}
		
		private void BuyItemByName(string itemName)
		{
			// Items are matched by GameObject name, so two item objects sharing a name would both
			// take the first matching branch; bonus coin has no branch because its coins are
			// credited separately.
			if (itemName == ItemMoreMysteryGameObject.name)
			{
				Manager.GameController.instance.Shop.MoreChestsSuccess();
			}
			else if (itemName == ItemPermanent2XGameObject.name)
			{
				Manager.GameController.instance.Shop.Permanent2XSuccess();
			}
			else if (itemName == ItemUnlimitedEnergyGameObject.name)
			{
				Manager.GameController.instance.Shop.UnlimitedEnergySuccess();
			}
			else if (itemName == ItemBetterBarrel3GameObject.name)
			{
				BuyAllBetterBarrelsBefore(3);
			}
			else if (itemName == ItemBetterBarrel4GameObject.name)
			{
				BuyAllBetterBarrelsBefore(4);
			}
			else if (itemName == ItemBetterBarrel5GameObject.name)
			{
				BuyAllBetterBarrelsBefore(5);
			}
			else if (itemName == ItemRemoveAdsGameObject.name)
			{
				Manager.GameController.instance.Shop.RemoveADSSuccess();
			}
			else if (itemName == ItemFasterBarrelGameObject.name)
			{
				Manager.GameController.instance.Shop.TwoXBarrelSuccess();
			}
		}
		
		private void BuyAllBetterBarrelsBefore(int index)
		{
			// Grants every barrel tier from initialLevel up to index inclusive; for example,
			// initialLevel 2 and index 4 calls BetterBarrelsSuccess for 2, 3 and 4, and an
			// initialLevel above index grants nothing.
			for (int i = Manager.DataManager.instance.userData.initialLevel; i < index + 1; i++)
			{
				Manager.GameController.instance.Shop.BetterBarrelsSuccess(i);
			}
		}
		
		/// <summary>
		/// Credits the coin reward and grants remove ads only, without walking _packItemsList.
		/// </summary>
		public void CheapLimitedTimeOfferSuccess()
		{
			DevToDev.Analytics.CustomEvent("$Cheap_pack_with_ads_bought");
			DevToDev.Analytics.CurrencyAccrual((int)Manager.DataManager.instance.userData.starterPackCoinsCount, "Gold", AccrualType.Purchased);
			
			Manager.DataManager.instance.userData.coinsCount += Manager.DataManager.instance.userData.starterPackCoinsCount;
			Manager.GameController.instance.Shop.RemoveADSSuccess();
			
			CloseButtonOn();
			
			Manager.DataManager.instance.SynchLocalProgress();
			Manager.DataManager.instance.SaveProgressToFirebase();
		}

		//-------------------------------------------------------
		
		public override void CloseButtonOn()
		{
			// Pack modes log a close event before the base close runs; subscription mode logs
			// nothing.
			if (_subscriptionMode == SubscriptionMode.StarterPack)
			{
				DevToDev.Analytics.CustomEvent("$Starter_pack_popup_close");
			}
			else if (_subscriptionMode == SubscriptionMode.LimitedTimeOffer)
			{
				DevToDev.Analytics.CustomEvent("Limited_offer_pack_popup_close");
			}
			
			base.CloseButtonOn();
		}
		
		public void BuyPackButtonOn()
		{
			SettingsPopup.TapTicios();
			Manager.GameController.instance.ShowLoading();
			
			// Starter pack and limited offer each start their own purchaser flow; subscription
			// mode starts neither.
			if (_subscriptionMode == SubscriptionMode.StarterPack)
			{
				Manager.GameController.instance.purchaser.BuyStarterPack();
			}
			else if (_subscriptionMode == SubscriptionMode.LimitedTimeOffer)
			{
				Manager.GameController.instance.purchaser.BuyLimitedTimeOffer();
			}
		}
		
		public void VipButtonOn()
		{
			// Rebuilds only when switching modes, so repeated taps on the active tab do nothing.
			if (_subscriptionMode != SubscriptionMode.Subscription)
			{
				Initialization(SubscriptionMode.Subscription);
			}
		}
		
		public void SaleButtonOn()
		{
			// When both timers are positive, the starter pack wins; with both at zero, nothing
			// happens.
			if (Manager.DataManager.instance.userData.starterPackTime > 0)
			{
				if (_subscriptionMode != SubscriptionMode.StarterPack)
				{
					Initialization(SubscriptionMode.StarterPack);
				}
			}
			else if (Manager.DataManager.instance.userData.limitedOfferPackTime > 0)
			{
				if (_subscriptionMode != SubscriptionMode.LimitedTimeOffer)
				{
					Initialization(SubscriptionMode.LimitedTimeOffer);
				}
			}
		}

		public void FreeSubscriptionButtonOn()
		{
			SettingsPopup.TapTicios();
			Manager.GameController.instance.ShowLoading();

			Manager.GameController.instance.purchaser.BuyPremiumMembershipSubscription();
		}

		public void TypeOneSubscriptionButtonOn()
		{
			SettingsPopup.TapTicios();
		}
		
		public void TypeTwoSubscriptionButtonOn()
		{
			SettingsPopup.TapTicios();
		}

		public void SubscriptionSuccess()
		{
			// The handler is added to onHide before closing, so the membership banner appears only
			// after the popup has hidden.
			Manager.GameController.instance.TopAndBottomItemsPossitionCalc();
			
			onHide += () =>
			{
				Manager.GameController.instance.FutureBanners.ShowBannerAnimnation(FutureBanners.BannerType.MembershipIsActivated);
			};
			CloseButtonOn();
		}

		public void PrivacyPolicyButtonOn()
		{
			// Opens whichever URL string is set on the component, unchanged.
			Application.OpenURL(this.PrivacyPolicyUrl);
		}

		public void TermsOfUseButtonOn()
		{
			Application.OpenURL(this.TermsOfUseUrl);
		}
	}
}
