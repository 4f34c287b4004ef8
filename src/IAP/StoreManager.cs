/*
 * Wraps the PluginManager store for the game. A lazily created singleton loads the saved shop data
 * and subscribes to the plugin's init, purchase and restore events. It turns their results into
 * currency, consumable counts, game items and level unlocks. A real-money purchase moves through
 * TryPurchuase, an optional confirm popup, CallStore, the plugin success or fail callback, an
 * optional result popup, and then ProcessInappSuccess or SignalInappFail; isPurchasing and
 * currentPurchuaseRequest carry state across those steps. Currency purchases skip the store and
 * take the cost straight from the saved balance. Star totals are compared before and after each
 * update to announce items whose thresholds were just crossed.
 */
using System;
using PM.Social;
using PM.Utils;
using PluginAgents;
using UnityEngine;
using ParkingGame.Scoring;
using System.Collections.Generic;
using ParkingGame;
using System.Linq;
using Valtanix.Native;


namespace IAP
{
	public class StoreManager
	{
		#region PRIVATE_VARIABLES

		/// <summary>
		/// Restore and ClearPurchaseData set this to false. When it is false, a store success is
		/// processed at once without the success popup, which is how restored items are applied
		/// without any popup.
		/// </summary>
		private bool showPurchuasePopups;
        /// <summary>
        /// Stops a second purchase from starting while one is waiting on a popup or a store
        /// callback. Every exit from a purchase has to reset it, or later TryPurchuase and
        /// ForceUnlockIAP calls will only log and return.
        /// </summary>
        private bool isPurchasing;
		/// <summary>
		/// Set while the plugin init call is running, so repeated InitInApps calls do not start a
		/// second init.
		/// </summary>
		private bool isInitializing;

		/// <summary>
		/// Hold the star totals from before and after the latest SetCurencyStarCount, so a
		/// threshold is announced only on the update that crosses it.
		/// </summary>
		private int previousStarCount;
		private int currentStarCount;
		private PopupContent currentPopupFail;
		/// <summary>
		/// Popups for the purchase in progress. The question popup is looked up in
		/// IAPStoreData.popupQuestions by ProcessPurchase.
		/// </summary>
		private PopupContent currentPopupSuccess;
		private PopupContent currentPopupQuestion;

		/// <summary>
		/// Used by InitInApps for point queries and by the parameterless OpenOfferWall.
		/// </summary>
		private string offerWallVariant = "DEFAULT_WALL";
		/// <summary>
		/// The purchase in progress. ShowPopup reads its display name and the after-popup handlers
		/// read its id, so it must be set before any of them run. ClearPurchaseData sets it back to
		/// null.
		/// </summary>
		private PurchuaseReques currentPurchuaseRequest;
		private ShopData storeData;

		private static StoreManager instance;

		#endregion

        #region PUBLIC_VARIABLES

        /// <summary>
        /// Set to true or false only by the plugin-wide init success and fail handlers.
        /// </summary>
        public bool IsInitialized { get; private set; }
		public int CurrencyCount 
		{ 
			get { return storeData.CurrencyCount; } 
			private set
			{
				// Only a real change saves and raises CurrencyCountChanged. Assigning the current
				// value does nothing.
				if(storeData.CurrencyCount != value)
				{
					storeData.CurrencyCount = value;
					SaveStoreData();
					OnCurrencyCountChanged();
				}
			}
		}
		/// <summary>
		/// Created on first access and reused after that. The constructor is public, so
		/// constructing one directly makes a separate object with its own event subscriptions.
		/// </summary>
		public static StoreManager Instance
		{
			get 
			{ 
				if (instance == null)
				{
					instance = new StoreManager();
				}

				return instance; 
			}
		}

        #endregion

        #region PUBLIC_METHODS

        public StoreManager()
		{
			// GetCurencyStarCount also fills currentStarCount, so the first SetCurencyStarCount
			// compares against the stored total.
			previousStarCount = GetCurencyStarCount();

			storeData = StoreDataManager.LoadStoreData();

			// These are subscribed before TryPurchuase can add its one-shot init handlers.
			// Multicast delegates run in subscription order, so IsInitialized is already true when
			// a pending purchase resumes.
			PluginManager.Store.PurchaseSucceeded += HandlePluginManagerPurchaseInappSucesfullEvent;
			PluginManager.Store.PurchaseFailed += HandlePluginManagerPurchaseInappFailEvent;
			PluginManager.Store.RestorePurchasesSucceeded += HandlePluginManagerRestoreInappsSuccessfullEvent;
			PluginManager.Store.RestorePurchasesFailed += HandlePluginManagerRestoreInappsFailEvent;
			PluginManager.Store.InitPurchasesSucceeded += HandlePluginManagerInitInappsSuccessfullEvent;
			PluginManager.Store.InitPurchasesFailed += HandlePluginManagerInitInappsFailEvent;
			// When remote prefs load, LoadStoreData replaces storeData and notifies listeners.
			RemotePrefsAgent.RemotePrefsLoadedHandler += LoadStoreData;
		}

		public void InitInApps()
		{
			// Reloads only when at least one currency cost table has entries.
			if(( IAPStoreData.gameItemCurrencyCost.Count + IAPStoreData.iapCurrencyCost.Count) > 0)
			{
				storeData = StoreDataManager.LoadStoreData();//storeData shouldn't be ever null!!!
			}

			// Runs the once-per-version all-levels check even before the store finishes
			// initializing.
			CheckForAllLevelsIAPUnlock();

			if (!IsInitialized && !isInitializing)
			{	
				
				isInitializing = true;
				// Every IAPItemID name is registered with the plugin, so the enum names are the
				// ids used in all store calls here.
				string[] names = System.Enum.GetNames(typeof(IAPItemID));
				PluginManager.Store.InitInapps(names);
			} 
			else 
			{
				Debug.Log("DON'T START INITIALIZING IsInitialized = " + IsInitialized + " : isInitializing = " + isInitializing);
			}

			// Offer wall points are requested on every call, whether or not init starts.
			PluginManager.GetOfferWallPoints (offerWallVariant);
		}

		public void Restore ()
		{

			// With popups off, each restored item's success event goes straight to
			// ProcessInappSuccess.
			showPurchuasePopups = false;
			PluginManager.Store.RestoreInapps ();
		}

		public void TryPurchuase(IAPItemID iapID)
		{
			TryPurchuase(iapID, false);
		}

		public void TryPurchuase(IAPItemID iapID, bool informIfAlreadyPurchuased)
		{
			TryPurchuase(iapID.ToString(), informIfAlreadyPurchuased);
		}

		public void TryPurchuase(string iapID, bool informIfAlreadyPurchuased)
		{
			TryPurchuase(iapID, PopupContent.contentPurchuaseQuery, PopupContent.contentPurchuaseFail, PopupContent.contentPurchuaseSuccess, informIfAlreadyPurchuased);
		}

		public void TryPurchuase(IAPItemID iapID, PopupContent popupQuestion, PopupContent popupFail, PopupContent popupSuccess, bool informIfAlreadyPurchuased)
		{
			TryPurchuase(iapID.ToString(), popupQuestion, popupFail, popupSuccess, informIfAlreadyPurchuased);
		}

		public void TryPurchuase(string iapID, PopupContent popupQuestion, PopupContent popupFail, PopupContent popupSuccess, bool informIfAlreadyPurchuased)
		{			
			// Only one purchase may run at a time. Later calls only log until isPurchasing is
			// cleared.
			if(!isPurchasing)
			{
                isPurchasing = true;

                showPurchuasePopups = true;

                // The display name is always empty here, so popup messages get an empty name.
                currentPurchuaseRequest = new PurchuaseReques(iapID, string.Empty);
				
				// Consumables may be bought again and again. An owned non-consumable skips the
				// store and goes to the else branch.
				if (!ItemPurchuaseCheck(iapID) || IsConsumable(iapID))
				{
					currentPopupFail = popupFail;
					currentPopupSuccess = popupSuccess;

					// Dims the screen and hides the banner until a popup click handler calls
					// UnlockScreen.
					LockScreen();

					if(IsInitialized)
					{
						ProcessPurchase();
					}
					else
					{
						// These one-shot handlers resume this purchase when init finishes. Each
						// one removes both handlers on either outcome.
						PluginManager.Store.InitPurchasesSucceeded += HandleInitInappsSuccessfullEvent;
						PluginManager.Store.InitPurchasesFailed += HandleInitInappsFailedEvent;
						InitInApps();
						PM.Utils.EtceteraWrapper.ShowActivityView();
					}
				}
				else 
				{
					if(informIfAlreadyPurchuased)
					{
						ShowPopup(PopupContent.contentPurchuaseAlreadyDone);
					}

                    // An item already owned releases the purchase flag and raises success, so
                    // listeners treat it as bought.
                    isPurchasing = false;
                    OnInAppPurchaseSuccess(currentPurchuaseRequest.iapID);
				}
			}
			else
			{
				Debug.Log("PURCHASE ALREADY IN PROGRESS");
			}

		}

		/// <summary>
		/// Unlocks through the plugin and raises success at once, without touching isPurchasing,
		/// popups or the screen lock.
		/// </summary>
		public void ForceUnlockFakeIAP (IAPItemID iapID)
		{
           
            ForceUnlockFakeIAP (iapID.ToString ());
		}

		public void ForceUnlockFakeIAP (string iapID)
		{
			if (!ItemPurchuaseCheck (iapID) || IsConsumable (iapID)) {
				UnlockInapp (iapID);
				OnInAppPurchaseSuccess (iapID);

			}
		}

		/// <summary>
		/// Uses the same guard and popup setup as TryPurchuase, but calls UnlockInapp instead of
		/// showing a confirm popup or calling BuyInapp.
		/// </summary>
		public void ForceUnlockIAP (string iapID)
		{

			if (!isPurchasing) {
				isPurchasing = true;

				showPurchuasePopups = true;

				currentPurchuaseRequest = new PurchuaseReques (iapID, string.Empty);

				if (!ItemPurchuaseCheck (iapID) || IsConsumable (iapID)) {
					currentPopupFail = PopupContent.contentPurchuaseFail;
					currentPopupSuccess = PopupContent.contentPurchuaseSuccess;

					UnlockInapp (iapID);
				} else {

					isPurchasing = false;
					OnInAppPurchaseSuccess (currentPurchuaseRequest.iapID);
				}
			} else {
				Debug.Log ("PURCHASE ALREADY IN PROGRESS");
			}
		}

		private void UnlockInapp (string iapID) {
			PluginManager.Store.UnlockInapp (iapID);
		}

		public bool ItemPurchuaseCheck(IAPItemID iapID)
		{
			return ItemPurchuaseCheck(iapID.ToString(), false);
		}
		public bool ItemPurchuaseCheck(IAPItemID iapID, bool checkLocked)
		{
			return ItemPurchuaseCheck(iapID.ToString(), checkLocked);
		}

		public bool ItemPurchuaseCheck(string iapID)
		{
			return ItemPurchuaseCheck(iapID, false);
		}

		/// <summary>
		/// Consumables always report false so they stay purchasable. With checkLocked set and the
		/// app initialized, the answer is whether the plugin reports the item as not locked, rather
		/// than as bought.
		/// </summary>
		public bool ItemPurchuaseCheck(string iapID, bool checkLocked)
		{
			if(IsConsumable(iapID))
			{
				return false;
			}

			if(checkLocked)
			{
				if(ApplicationInitialization.IsInitialized)
				{
					return !PluginManager.Store.IsInappLock(iapID);
				}
				else
				{
					return PluginManager.Store.IsInappBought(iapID);
				}
			}

			return PluginManager.Store.IsInappBought(iapID);
		}

        /// <summary>
        /// Consumables count as bought once their saved purchase history has at least one purchase.
        /// Other items use the plugin's real-money flag instead of IsInappBought.
        /// </summary>
        public bool ItemRealPurchuaseCheck(string iapID, bool checkLocked)
        {
            if (IsConsumable(iapID))
            {
                var history = storeData.GetItemPurchaseHistory(iapID);
                return history.PurchaseCount > 0;
            }

            if (checkLocked)
            {
                if (ApplicationInitialization.IsInitialized)
                {
                    return !PluginManager.Store.IsInappLock(iapID);
                }
                else
                {
                    return PluginManager.Store.InappBoughtForRealMoney(iapID);
                }
            }

            return PluginManager.Store.InappBoughtForRealMoney(iapID);
        }

        public bool InappDefined(string iapID)
        {
            // A null or empty id returns false before Enum.IsDefined runs. The name must match an
            // enum member exactly, including case.
            return !string.IsNullOrEmpty(iapID) && Enum.IsDefined(typeof(IAPItemID), iapID);
        }

		public bool ItemOrDependenciesPurchaseCheck(string iapID)
		{
            if (!InappDefined(iapID))
                return false;

			return ItemOrDependenciesPurchaseCheck((IAPItemID)Enum.Parse(typeof(IAPItemID), iapID));
		}

		public bool ItemOrDependenciesPurchaseCheck(IAPItemID iapID)
		{
			return ItemOrDependenciesPurchaseCheck (iapID, false);
		}

		/// <summary>
		/// Checks one level only: the item itself, or any direct dependency listed for it. Example:
		/// if A depends on [B, C] and only C is owned, the result is true; dependencies of B or C
		/// are not followed.
		/// </summary>
		public bool ItemOrDependenciesPurchaseCheck(IAPItemID iapID, bool checkXML)
		{
			if(!ItemPurchuaseCheck(iapID, checkXML))
			{
				IAPItemID [] dependencies;

				if (IAPStoreData.iapUnlockDependencies.TryGetValue(iapID, out dependencies))
				{
					for(int i = 0 ; i < dependencies.Length; i++)
					{
						if(ItemPurchuaseCheck(dependencies[i], checkXML))
						{
							return true;
						}
					}
				}

				return false;
			}

			return true;
		}

		public bool ItemDependencyCheck(IAPItemID itemID, IAPItemID dependencyID)
		{
			IAPItemID [] dependencies;

			if (IAPStoreData.iapUnlockDependencies.TryGetValue(itemID, out dependencies))
			{
				for(int i = 0 ; i < dependencies.Length; i++)
				{
					if(dependencies[i] == dependencyID)
					{
						return true;
					}
				}
			}

			return false;
		}
			
		public bool IsConsumable(IAPItemID iapID)
		{
			return IAPStoreData.consumablePackSize.ContainsKey(iapID);
		}

		public bool IsConsumable(string iapID)
		{
            // Unknown names return false. Because Enum.IsDefined matches exact member names, the
            // Parse below cannot fail.
            if (!Enum.IsDefined(typeof(IAPItemID), iapID))
                return false;

			return IsConsumable((IAPItemID)Enum.Parse(typeof(IAPItemID), iapID));
		}


		public int GetConsumableItemsCount(string iapID)
		{
            if (!Enum.IsDefined(typeof(IAPItemID), iapID))
                return 0;

            return GetConsumableItemsCount((IAPItemID)Enum.Parse(typeof(IAPItemID), iapID));
		}

		public int GetConsumableItemsCount(IAPItemID iapID)
		{
			if(IsConsumable(iapID))
			{
				// The owned count is kept in remote prefs under the enum name. A stored value of
				// zero or less reads as 0.
				int count = RemotePrefsAgent.GetInt(iapID.ToString());

				if(count > 0)
				{
					return count;
				}
				else
				{
					return 0;
				}
			}
			else
			{
				return 0;
			}
		}

		public int GetConsumablePackSize(string iapID)
		{
            if (!Enum.IsDefined(typeof(IAPItemID), iapID))
                return 0;

            return GetConsumablePackSize((IAPItemID)Enum.Parse(typeof(IAPItemID), iapID));
		}

		public int GetConsumablePackSize(IAPItemID iapID)
		{
			int count;

			if(IAPStoreData.consumablePackSize.TryGetValue(iapID, out count))
			{
				return count;
			}

			return 0;
		}

		/// <summary>
		/// Takes one unit and raises ConsumableUsed only when at least one is owned. At zero
		/// nothing happens.
		/// </summary>
		public void UseConsumableItem(IAPItemID iapID)
		{
			int count = GetConsumableItemsCount(iapID);
			if(count > 0)
			{
				count--;
				RemotePrefsAgent.SetInt(iapID.ToString(), count);

				OnConsumableUsed(iapID.ToString());
			}
		}

		private void ProcessPurchase()
		{
			currentPopupQuestion = GetPopupQuestion(currentPurchuaseRequest.iapID);

			// Items without a configured question popup go straight to the store.
			if( currentPopupQuestion != null)
			{
				// Subscribed before the popup is shown, so the button click reaches
				// HandlePluginManagerPopupButtonClickEvent.
				PluginManager.PopupButtonClickEvent += HandlePluginManagerPopupButtonClickEvent;
				OnInAppPurchuaseStarted(currentPurchuaseRequest.iapID);
				ShowPopup(currentPopupQuestion);
			}
			else
			{
				CallStore();
			}
		}

		private void CallStore()
		{
			PM.Utils.EtceteraWrapper.ShowActivityView();
			OnInAppPurchuaseStoreKitStarted(currentPurchuaseRequest.iapID);
			// Passes the consumable flag so the plugin knows whether the item can be bought again.
			PluginManager.Store.BuyInapp(currentPurchuaseRequest.iapID, IsConsumable(currentPurchuaseRequest.iapID));
		}

		public string GetItemFormattedPrice(IAPItemID itemID)
		{
			return PluginManager.Store.GetInappFormattedPrice(itemID.ToString());
		}

		public string GetItemDisplayName(IAPItemID itemID)
		{
			return itemID.ToString();
		}

		/// <summary>
		/// Resets the per-purchase state but not isPurchasing; each caller clears that itself.
		/// </summary>
		private void ClearPurchaseData()
		{
			currentPopupSuccess = null;
			currentPopupFail = null;
			currentPopupQuestion = null;
			currentPurchuaseRequest = null;

			showPurchuasePopups = false;
		}

		#endregion


		#region EVENT_HANDLERS

		private void HandleInitInappsSuccessfullEvent ()
		{
			PluginManager.Store.InitPurchasesSucceeded -= HandleInitInappsSuccessfullEvent;
			PluginManager.Store.InitPurchasesFailed -= HandleInitInappsFailedEvent;

			PM.Utils.EtceteraWrapper.HideActivityView();

			// The plugin-wide handler has already set IsInitialized, so the purchase goes on as if
			// init had been done first.
			ProcessPurchase();
		}

		private void HandleInitInappsFailedEvent ()
		{
			PluginManager.Store.InitPurchasesSucceeded -= HandleInitInappsSuccessfullEvent;
			PluginManager.Store.InitPurchasesFailed -= HandleInitInappsFailedEvent;

			// The not-ready popup unlocks the screen when closed. The purchase flag is released
			// right away.
			PluginManager.PopupButtonClickEvent += HandleNotReadyPopupClosed;

			PM.Utils.EtceteraWrapper.HideActivityView();
			ShowPopup(PopupContent.storeNotReady);

			isPurchasing = false;
		}

		private void HandlePluginManagerInitInappsSuccessfullEvent()
		{
			Debug.Log("INIT INAPPS WAS SUCCESS");

			IsInitialized = true;
			isInitializing = false;

			OnStoreInitialized();
		}

		private void HandlePluginManagerInitInappsFailEvent()
		{
			Debug.Log("INIT INAPPS FAILED");

			IsInitialized = false;
			isInitializing = false;

			OnStoreInitializationFailed();
		}

		private void HandlePluginManagerRestoreInappsSuccessfullEvent()
		{
			Debug.Log("HandlePluginManagerRestoreInappsSuccessfullEvent ");
			OnRestoreSuccess();
		}

		private void HandlePluginManagerRestoreInappsFailEvent()
		{
			Debug.Log("HandlePluginManagerRestoreInappsFailEvent ");

			PluginManager.ShowPopup(PopupContent.restoreFail.title, PopupContent.restoreFail.message, PopupContent.restoreFail.buttons);
			PluginManager.PopupButtonClickEvent += DisableScreenLockAfterPopup;
			PM.Utils.EtceteraWrapper.HideActivityView();

			OnRestoreFail();
		}

		private void HandlePluginManagerPurchaseInappSucesfullEvent(string value ,IPurchaseArgs s)
		{
			Debug.Log("HandlePluginManagerPurchaseInappSucesfullEvent " + value);

			// Deluxe unlocks all levels as soon as the store reports it, before any popup.
			// CheckLevelsUnlockedByVehicle unlocks them again later in ProcessInappSuccess.
			if (value == IAPItemID.iap_deluxe.ToString()) {
				LevelScoreDataManager.Instance.UnlockAllLevels ();
			}

			// With popups on, the grant waits until the success popup is dismissed. Otherwise it
			// is applied now.
			if(showPurchuasePopups && currentPopupSuccess != null)
			{
				PM.Utils.EtceteraWrapper.HideActivityView();
				ShowPopup(currentPopupSuccess);
				PluginManager.PopupButtonClickEvent += ProcessInappSuccessAfterPopup;
			}
			else
			{
				ProcessInappSuccess(value);
			}
		}

		private void ProcessInappSuccess(string itemID)
		{
			// Example: pack size 5 with 2 owned stores 7. If the same id is also a currency or
			// game item pack, the check below then uses one unit, leaving 6.
			if(IsConsumable(itemID))
			{
				storeData.IncreaseItemPurchaseCountHistory(itemID);
				var count = GetConsumableItemsCount(itemID);
				count += GetConsumablePackSize(itemID);
				RemotePrefsAgent.SetInt(itemID, count);
				SaveStoreData();
				OnConsumablePurchased(itemID);
			}

			CheckGameItemPack(itemID);
			CheckCurrencyPack(itemID);
			CheckLevelsUnlockedByVehicle (itemID);

			// The flags are cleared only after all grants, so success listeners see the final
			// balances.
			isPurchasing = false;
			ClearPurchaseData();

			OnInAppPurchaseSuccess(itemID);
		}

		private void ProcessInappSuccessAfterPopup(string s)
		{	

			PluginManager.PopupButtonClickEvent -= ProcessInappSuccessAfterPopup;

			// Uses the request's id rather than the value the store reported, so the request must
			// still be set when the popup closes.
			ProcessInappSuccess(currentPurchuaseRequest.iapID);

			UnlockScreen();
		}

		private void HandlePluginManagerPurchaseInappFailEvent(string value)
		{
			Debug.Log("HandlePluginManagerPurchaseInappFailEvent " + value);

			PM.Utils.EtceteraWrapper.HideActivityView();
			// ShowPopup reads currentPurchuaseRequest, so a request must be active when this runs.
			ShowPopup(currentPopupFail);

			PluginManager.PopupButtonClickEvent += SignalInappFailAfterPopup;

			isPurchasing = false;


		}

		private void SignalInappFailAfterPopup(string s)
		{
			PluginManager.PopupButtonClickEvent -= SignalInappFailAfterPopup;
			// The id is read before SignalInappFail clears the request.
			SignalInappFail(currentPurchuaseRequest.iapID);

			UnlockScreen();
		}

		private void SignalInappFail(string itemID)
		{
			ClearPurchaseData();

			OnInAppPutchuaseFail(itemID);
		}

		public void TryEarnCurrency()
		{
            OpenOfferWall();
        }

		public bool TryCurrencyPurchase(IAPItemID itemID)
		{
			int price;
			// Example: price 100 with 250 owned passes and leaves 150. An item with no currency
			// price fails the lookup.
			if(IAPStoreData.iapCurrencyCost.TryGetValue(itemID, out price) && CurrencyCount >= price)
			{
				currentPurchuaseRequest = new PurchuaseReques(itemID.ToString(), string.Empty);
				// The setter saves and raises CurrencyCountChanged because the balance changes.
				CurrencyCount -= price;
				SaveStoreData();

				if(IsConsumable(itemID.ToString()))
				{
					// Consumables are granted here, as a store success would grant them.
					ProcessInappSuccess(itemID.ToString());
				}
				else
				{
					// Non-consumables are marked unlocked in the plugin, which then reports the
					// unlock as a purchase success.
					UnlockInapp(itemID.ToString());
				}

				return true;
			}

			// Unaffordable or unpriced items go through the store fail path, which shows the
			// purchase-failed popup for this item and waits for a click.
			currentPurchuaseRequest = new PurchuaseReques(itemID.ToString(), string.Empty);
			currentPopupFail = PopupContent.contentPurchuaseFail;
			HandlePluginManagerPurchaseInappFailEvent(itemID.ToString());
			return false;
		}

		public bool TryCurrencyPurchase(GameItemID itemID)
		{
			return TryCurrencyPurchase(itemID, 1);
		}
			
		public bool TryCurrencyPurchase(GameItemID itemID, int count)
		{
			int price;

			// The total cost is price times count. Example: price 30 and count 3 need at least 90.
			if (IAPStoreData.gameItemCurrencyCost.TryGetValue(itemID, out price) && CurrencyCount >= price*count)
			{
				CurrencyCount -= price*count;				
				AddGameItems(itemID, count);
				SaveStoreData();

				return true;
			}

			return false;
		}

		public bool CanAffordCurrencyPurchase(IAPItemID itemID)
		{
			int price;
			if(IAPStoreData.iapCurrencyCost.TryGetValue(itemID, out price) && CurrencyCount >= price)
			{
				return true;
			}
	
			return false;
		}

		public bool CanAffordCurrencyPurchase(GameItemID itemID)
		{
			return CanAffordCurrencyPurchase(itemID, 1);
		}

		public bool CanAffordCurrencyPurchase(GameItemID itemID, int count)
		{
			if (IAPStoreData.gameItemCurrencyCost.TryGetValue(itemID, out int price) && CurrencyCount >= price*count)
			{	
				return true;
			}

			return false;
		}

		public int GetItemCurrencyCost(IAPItemID itemID)
		{
			// Returns 0 when the item has no currency price, since TryGetValue leaves the default.
			IAPStoreData.iapCurrencyCost.TryGetValue(itemID, out int price);
			return price;
		}

		public bool CanPurchaseWithCurrency(IAPItemID itemID)
		{
			return IAPStoreData.iapCurrencyCost.ContainsKey(itemID);
		}

		private void CheckCurrencyPack(string iapName)
		{
            if (!Enum.IsDefined(typeof(IAPItemID), iapName))
                return;

			CheckCurrencyPack((IAPItemID)Enum.Parse(typeof(IAPItemID), iapName));
		}

		private void CheckCurrencyPack(IAPItemID iapID)
		{
			int currencyAmount;
			if(IAPStoreData.iapCurrencyPacks.TryGetValue(iapID, out currencyAmount))
			{
				CurrencyCount += currencyAmount;
				SaveStoreData();
				UseConsumableItem(iapID);
			}
		}

		private void CheckGameItemPack(string iapName)
		{
            if (!Enum.IsDefined(typeof(IAPItemID), iapName))
                return;

			CheckGameItemPack((IAPItemID)Enum.Parse(typeof(IAPItemID), iapName));
		}
		private void CheckGameItemPack(IAPItemID iapID)
		{
			IAPGameItemPackData [] gameItemPacks;

			if(IAPStoreData.iapGameItemPacks.TryGetValue(iapID, out gameItemPacks))
			{
				UseConsumableItem(iapID);

				for(int i = 0; i < gameItemPacks.Length; i++)
				{
					AddGameItems(gameItemPacks[i].itemID, gameItemPacks[i].count);
				}
				SaveStoreData();
			}
		}

		private void CheckLevelsUnlockedByVehicle(string iapName)
		{
            if (!Enum.IsDefined(typeof(IAPItemID), iapName))
                return;

			CheckLevelsUnlockedByVehicle((IAPItemID)Enum.Parse(typeof(IAPItemID), iapName));
		}
		private void CheckLevelsUnlockedByVehicle(IAPItemID iapID)
		{
			if (IAPStoreData.vehiclesToIAPsMap.ContainsValue(iapID))
			{				
				LevelScoreDataManager.Instance.UnlockLevelsWithVehicleType(IAPStoreData.vehiclesToIAPsMap.First(x => x.Value == iapID).Key);
			} 
			else if (iapID == IAPItemID.iap_unlock_all_cars || iapID == IAPItemID.iap_deluxe) 
			{
				LevelScoreDataManager.Instance.UnlockAllLevels ();
			}
		}

		public IAPItemID GetLowestCurrencyPackAllowingToBuyItem (IAPItemID itemID)
		{
			// Example: cost 500 with 120 owned gives a gap of 380; with packs of 200, 400 and
			// 1000, the 400 pack is chosen. If the item is already affordable the gap is zero or
			// less, so the smallest pack wins. When no pack covers the gap, the value cast from -1
			// is returned.
			int diff = GetItemCurrencyCost (itemID) - CurrencyCount;
			int minValue = int.MaxValue;
			IAPItemID iapID = (IAPItemID)(-1);
			
			foreach (var pack in IAPStoreData.iapCurrencyPacks) {
				if (pack.Value >= diff && pack.Value < minValue) {
					minValue = pack.Value;
					iapID = pack.Key;
				}
			}
				
			return iapID;
		}

		public void OpenOfferWall()
		{
			OpenOfferWall (offerWallVariant);
		}

		public void OpenOfferWall(string variant)
		{
			PluginManager.ShowOfferWall(variant);
		}

		public bool IsOfferWallAvailable()
		{
            // Availability follows the plugin's review flag for IAP features.
            return PluginManager.IsFunctionalityEnableInReview(PMFunctionality.IAP);
        }

		public void SetCurrencyCount(int value)
		{
			CurrencyCount = value;
			// The setter saves only on a change. This save and the earning event run even when the
			// value is the same.
			StoreDataManager.SaveStoreData(storeData);
			OnCurrencyEarningSuccess();
		}

		private void EarnCurrency(int value)
		{
			CurrencyCount += value;

			TryCurrencyPurchase(GameItemID.continue_level, CurrencyCount);

			SaveStoreData();

			OnCurrencyEarningSuccess();
		}

		public void AddGameItems(GameItemID itemID, int count)
		{
			// With no store data, no item is added and no event is raised.
			if(storeData != null)
			{
				storeData.AddItems(itemID, count);

				OnGameItemPurchased(itemID);
			}
		}

		public void UseGameItem(GameItemID gameItem)
		{
			// The event fires only when ConsumeItems reports success.
			if(storeData != null && storeData.ConsumeItems(gameItem, 1))
			{
				OnGameItemUsed(gameItem);
			}
		}

		public int GetGameItemCount(GameItemID itemID)
		{
			if(storeData != null)
			{
				return storeData.GetItemCount(itemID);
			}

			return 0;
		}

		private void SaveStoreData()
		{
			if(storeData != null)
			{
				StoreDataManager.SaveStoreData(storeData);
			}
		}

		public event System.Action DataLoadedFromCloud;

		public void LoadStoreData()
		{
			// Replaces storeData with the saved copy and raises CurrencyCountChanged directly,
			// since the setter's change check is skipped.
			storeData = StoreDataManager.LoadStoreData();
			OnCurrencyCountChanged();

			if (DataLoadedFromCloud != null)
				DataLoadedFromCloud ();
		}

		public void SetCurencyStarCount(int value)
		{
			RemotePrefsAgent.SetInt(PrefNamesInt.StarCount.ToString(), value);

			// Example: with a 30-star threshold, going from 28 to 31 fires once. A later update
			// from 31 to 33 does not, because the previous count is no longer below 30.
			previousStarCount = currentStarCount;
			currentStarCount = value;

			foreach(KeyValuePair<IAPItemID, int> starUnlock in IAPStoreData.starRequirements)
			{
				// Items already owned are skipped, so only unbought items are announced.
				if(!ItemPurchuaseCheck(starUnlock.Key) && previousStarCount < starUnlock.Value && currentStarCount >= starUnlock.Value)
				{
					OnItemUnlockedWithStars(starUnlock.Key);
				}
			}
		}

		public int GetCurencyStarCount()
		{
			// Also refreshes the cached currentStarCount that SetCurencyStarCount shifts into
			// previousStarCount.
			currentStarCount = RemotePrefsAgent.GetInt(PrefNamesInt.StarCount.ToString());
			return currentStarCount;
		}

		public int GetCurrentStarCount(GameMode gameMode, GameDifficulty gameDifficulty, VehicleType vehicleType)
		{
			// Adds the StarCount of every saved level score for the given mode, difficulty and
			// vehicle; with no scores the total is 0.
			List<LevelScoreData> scores = LevelScoreDataManager.Instance.LoadModeScores(gameMode, gameDifficulty, vehicleType);
			int count = 0;

			for(int i = 0; i < scores.Count; i++)
			{
				count += scores[i].StarCount;
			}

			return count;
		}

		public int GetRequiredStarCount(IAPItemID itemID)
		{
			int count;

			if(IAPStoreData.starRequirements.TryGetValue(itemID, out count))
			{
				return count;
			}
			else
			{
				// -1 means the item has no star requirement.
				return -1;
			}
		}

		/// <summary>
		/// LockScreen and UnlockScreen are used as a pair around popups: the banner is hidden and
		/// everything dimmed, then the reverse.
		/// </summary>
		private void LockScreen()
		{
			AdManager.HideBanner();
			DimmManager.Instance.EnableDimm(true, DimmLayer.Everything);
		}

		private void UnlockScreen()
		{
			AdManager.ShowProperBannerIfPossible();
			DimmManager.Instance.DisableDimm(true, DimmLayer.Everything);
		}

		private void DisableScreenLockAfterPopup(string s)
		{
			PluginManager.PopupButtonClickEvent -= DisableScreenLockAfterPopup;
			UnlockScreen();
		}

		private void CheckForAllLevelsIAPUnlock()
		{
			

			// The key ends with the app version, so the check runs once per installed version.
			string str = PrefNames.AllLevelUnlockedThisVersion.ToString ();

            str += PMNativeUtils.GetAppVersion();
            
			if(RemotePrefsAgent.GetInt (str) == 0)
			{
				// The flag is written before the ownership check, so the check runs at most once
				// per version whatever the result. The call in OnStoreInitialized then finds the
				// flag already set.
				RemotePrefsAgent.SetInt (str, 1);

				if(Instance.ItemOrDependenciesPurchaseCheck (IAPItemID.iap_level_all))
				{
					Debug.Log("UNLOCKING ALL "+ str);

					LevelScoreDataManager.Instance.UnlockAllLevels ();
				}
			}
		}

		private void ShowPopup(PopupContent content)
		{
			// Reads currentPurchuaseRequest, which must not be null here. Restore failures call
			// PluginManager.ShowPopup directly and do not depend on it.
			PluginManager.ShowPopup(content.title, content.GetPopupMessage(currentPurchuaseRequest.iapDisplaName), content.buttons);
		}

		private PopupContent GetPopupQuestion(string iapID)
		{
			PopupContent popup;

			if(IAPStoreData.popupQuestions.TryGetValue(iapID, out popup))
			{
				return popup;
			}

			return null;
		}

		#endregion

		#region CLASSES

		/// <summary>
		/// Holds the id and display name of the purchase in progress. Only the id drives store
		/// calls; the name is passed to popup messages.
		/// </summary>
		private class PurchuaseReques
		{
			public string iapID;
			public string iapDisplaName;

			public PurchuaseReques(string iapID, string iapDisplayName)
			{
				this.iapID = iapID;
				this.iapDisplaName = iapDisplayName;
			}

			public PurchuaseReques():this(string.Empty, string.Empty)
			{
				
			}
		}

		#endregion

		#region EVENT_SIGNALING

		public event Action<string> InAppPurchuaseStoreKitStarted;
		public void OnInAppPurchuaseStoreKitStarted(string iapID)
		{
			if(InAppPurchuaseStoreKitStarted != null)
				InAppPurchuaseStoreKitStarted(iapID);
		}

		public event Action<string> InAppPurchuaseStarted;
		public void OnInAppPurchuaseStarted(string iapID)
		{
			if(InAppPurchuaseStarted != null)
				InAppPurchuaseStarted(iapID);
		}

		public event Action<string> InAppPurchuaseSuccess;
		public void OnInAppPurchaseSuccess(string iapID)
		{
			if (InAppPurchuaseSuccess != null)
				InAppPurchuaseSuccess(iapID);
		}

		public event Action<string> InAppPurchuaseFail;
		public void OnInAppPutchuaseFail(string iapID)
		{
			if(InAppPurchuaseFail != null)
				InAppPurchuaseFail(iapID);
		}

		public event Action RestoreSuccess;
		public void OnRestoreSuccess()
		{
			if(RestoreSuccess != null)
				RestoreSuccess();
		}

		public event Action RestoreFail;
		public void OnRestoreFail()
		{
			if(RestoreFail != null)
				RestoreFail();
		}

		public event Action<string> ConsumableUsed;
		private void OnConsumableUsed(string itemID)
		{
			if(ConsumableUsed != null)
				ConsumableUsed(itemID);
		}

		public event Action<string> ConsumablePurchased;
		private void OnConsumablePurchased(string itemID)
		{
			if(ConsumablePurchased != null)
				ConsumablePurchased(itemID);
		}

		public event Action<GameItemID> GameItemUsed;
		private void OnGameItemUsed(GameItemID itemID)
		{
			if(GameItemUsed != null)
				GameItemUsed(itemID);
		}

		public event Action<GameItemID> GameItemPurchased;
		private void OnGameItemPurchased(GameItemID itemID)
		{
			if(GameItemPurchased != null)
				GameItemPurchased(itemID);
		}

		public event Action<int> CurrencyCountChanged;
		private void OnCurrencyCountChanged()
		{
			if(CurrencyCountChanged != null)
				CurrencyCountChanged(CurrencyCount);
		}

		public event Action CurrencyEarningSuccess;
		private void OnCurrencyEarningSuccess()
		{
			if(CurrencyEarningSuccess != null)
				CurrencyEarningSuccess();
		}

		public event Action CurrencyEarningFail;
		private void OnCurrencyEarningFail()
		{
			if(CurrencyEarningFail != null)
				CurrencyEarningFail();
		}

		public event Action<IAPItemID> ItemUnlockedWithStars;
		private void OnItemUnlockedWithStars(IAPItemID itemID)
		{
			if(ItemUnlockedWithStars != null)
				ItemUnlockedWithStars(itemID);
		}

		public event Action StoreInitialized;
		private void OnStoreInitialized()
		{
			// Re-runs the per-version all-levels check once the store can report ownership.
			CheckForAllLevelsIAPUnlock();

			if(StoreInitialized != null)
				StoreInitialized();
		}

		public event Action StoreInitializationFailed;
		private void OnStoreInitializationFailed()
		{
			if(StoreInitializationFailed != null)
				StoreInitializationFailed();
		}

		private void HandleNotReadyPopupClosed(string value)
		{
			PluginManager.PopupButtonClickEvent -= HandleNotReadyPopupClosed;
			UnlockScreen();
		}

		private void HandlePluginManagerPopupButtonClickEvent(string value)
		{
			PluginManager.PopupButtonClickEvent -= HandlePluginManagerPopupButtonClickEvent;

			// The first button counts as confirm and sends the request to the store.
			if (value == currentPopupQuestion.buttons [0] && currentPurchuaseRequest != null) 
			{
				CallStore ();
			} else 
			{
				// Any other button cancels: the screen unlocks, the flag clears and the fail event
				// is raised with the item's id.
				string iapID = currentPurchuaseRequest != null ? currentPurchuaseRequest.iapID : null;
				currentPurchuaseRequest = null;
				UnlockScreen ();

				isPurchasing = false;
				OnInAppPutchuaseFail (iapID);
			}
		}
		#endregion
	}
}
