/*
 * Runs the two vehicle-unlock pop-ups. The static OpenCommon and OpenEndScreen store the chosen
 * vehicle in a shared static field. Each then opens, by name, either the "enough coins" menu or
 * the "not enough coins" menu, depending on whether coins cover that vehicle's IAP item. This
 * component reacts to its own two MenuWindow fields opening and closing. Opening hooks store
 * events and fills price, name, image and coin-pack displays from the static vehicle, and closing
 * unhooks them. In the not-enough menu, a coin change that makes the vehicle affordable swaps to
 * the enough menu. Three static events report the outcome: the vehicle was bought, a coin pack
 * covering it was bought, or a close button was pressed.
 */
using ExtensionMethods;
using IAP;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CurrencyMenus : MonoBehaviour
{
    /// <summary>
    /// MenuManager finds menus by these names; CloseAll closes all four.
    /// </summary>
    public static readonly string CommonEnoughCurrencyMenuName = "CommonCurrencyEnoughMenu";
    public static readonly string CommonNotEnoughCurrencyMenuName = "CommonCurrencyNotEnoughMenu";
    public static readonly string EndScreenEnoughCurrencyMenuName = "EndScreenCurrencyEnoughMenu";
    public static readonly string EndScreenNotEnoughCurrencyMenuName = "EndScreenCurrencyNotEnoughMenu";

    /// <summary>
    /// Written by OpenCommon and OpenEndScreen before they open a menu, and read by the open
    /// handlers, so the value must be set before the menu is shown.
    /// </summary>
    public static VehicleType vehicleType;
    public static VehicleType vehicleToShowOnMissionList = (VehicleType)(-1);

    /// <summary>
    /// Display names for the name label; a vehicle without an entry shows its enum name instead.
    /// </summary>
    public static readonly Dictionary<VehicleType, string> aliases = new Dictionary<VehicleType, string > 
    {
        {VehicleType.Car0 ,"SEDAN"},
        {VehicleType.Car1 ,"TOW TRUCK"},
        {VehicleType.Car2 ,"EXTREME SPORTS"},
        {VehicleType.Car3 ,"CAMPER VAN"},
        {VehicleType.Car4 ,"HATCHBACK"},
        {VehicleType.Car5 ,"VIP LIMO"},
        {VehicleType.Car6 ,"SUV"},
        {VehicleType.Car7 ,"CITY BUS"},
        {VehicleType.Car8 ,"SUPERCAR"},
        {VehicleType.Car9 ,"FREIGHT TRUCK"},
        {VehicleType.Car10 ,"FLATBED TRUCK"},
        {VehicleType.Car11 ,"RALLY CAR"},
        {VehicleType.Car12 ,"SCHOOL BUS"},
        {VehicleType.Car13 ,"CLASSIC SUPERCAR"},
        {VehicleType.Car14 ,"HEAVY TOW TRUCK"},
    };

    /// <summary>
    /// Set in Start; OpenCurrencyCommonMenu uses it to raise SpecificGarageVehicleBought.
    /// </summary>
    public static CurrencyMenus instance = null;

    /// <summary>
    /// The open and close handlers compare windows by reference against these two fields, so only
    /// the pair assigned to this component is set up.
    /// </summary>
    public MenuWindow EnoughCurrencyMenu;
    public MenuWindow NotEnoughCurrencyMenu;
    public DisplayIAPCurrencyCost notEnoughCurrencyIAPCurrencyCount;
    public CurrencyOnlyCondition unlockCarCurrencyCondition;
    public DisplayIAPCurrencyCost unlockCarDisplayIAPCurrencyCount;
    public Transform imagesParent;
    public Transform imagesParent1;
    public IAPCondition buyCoinsPackIAPCondition;
    public exSpriteFont vehicleNameTxt;
    public GameObject[] iapsGraphicObjects;

    /// <summary>
    /// Filled by the TryGetValue calls when a menu opens; a failed lookup overwrites it with the
    /// enum's default value.
    /// </summary>
    private IAP.IAPItemID currentIAP = (IAP.IAPItemID)(-1);

    /// <summary>
    /// A vehicle missing from the IAP map opens nothing and leaves the static vehicleType
    /// unchanged.
    /// </summary>
    public static void OpenCommon(VehicleType vehicleType)
    {
        IAP.IAPItemID iapID;
        if (IAP.IAPStoreData.vehiclesToIAPsMap.TryGetValue(vehicleType, out iapID))
        {
            CurrencyMenus.vehicleType = vehicleType;

            if (IAP.StoreManager.Instance.CanAffordCurrencyPurchase(iapID))
            {
                MenuManager.Instance.OpenMenu(CommonEnoughCurrencyMenuName);
            }
            else
            {
                MenuManager.Instance.OpenMenu(CommonNotEnoughCurrencyMenuName);
            }
        }
    }

    /// <summary>
    /// Same choice as OpenCommon, but it opens the end-screen pair of menus.
    /// </summary>
    public static void OpenEndScreen(VehicleType vehicleType)
    {
        IAP.IAPItemID iapID;
        if (IAP.IAPStoreData.vehiclesToIAPsMap.TryGetValue(vehicleType, out iapID))
        {
            CurrencyMenus.vehicleType = vehicleType;

            if (IAP.StoreManager.Instance.CanAffordCurrencyPurchase(iapID))
            {
                MenuManager.Instance.OpenMenu(EndScreenEnoughCurrencyMenuName);
            }
            else
            {
                MenuManager.Instance.OpenMenu(EndScreenNotEnoughCurrencyMenuName);
            }
        }
    }

    /// <summary>
    /// Checks MenuManager for null first, so the call can still run while the scene is being torn
    /// down.
    /// </summary>
    public static void CloseAll()
    {
        if (MenuManager.Instance != null)
        {
            MenuManager.Instance.CloseMenu(CommonEnoughCurrencyMenuName);
            MenuManager.Instance.CloseMenu(CommonNotEnoughCurrencyMenuName);
            MenuManager.Instance.CloseMenu(EndScreenEnoughCurrencyMenuName);
            MenuManager.Instance.CloseMenu(EndScreenNotEnoughCurrencyMenuName);
        }
    }

    /// <summary>
    /// Public entry point that lets other components raise SpecificGarageVehicleBought.
    /// </summary>
    public void OnVehicleBought()
    {
        OnSpecificGarageVehicleBought();
    }

    /// <summary>
    /// The static events are raised only when they have subscribers.
    /// </summary>
    public static event Action SpecificGarageVehicleBought;
    private void OnSpecificGarageVehicleBought()
    {
        if (SpecificGarageVehicleBought != null)
        {
            SpecificGarageVehicleBought.Invoke();
            Debug.LogError("specific vehicle bought ! ");
        }
    }

    public static event Action CurrencyPackContainingSpecificGarageVehicleBought;
    private void OnCurrencyPackContainingSpecificGarageVehicleBought()
    {
        if (CurrencyPackContainingSpecificGarageVehicleBought != null)
        {
            CurrencyPackContainingSpecificGarageVehicleBought.Invoke();
        }
    }

    public static event Action NothingBought;
    private void OnNothingBought()
    {
        if (NothingBought != null)
        {
            NothingBought.Invoke();
        }
    }

    /// <summary>
    /// Every CloseMenuCommand button under this object is treated as a cancel, which raises
    /// NothingBought.
    /// </summary>
    private void Start()
    {
        MenuManager.Instance.MenuOpen += HandleMenuOpen;
        MenuManager.Instance.MenuClose += HandleMenuClose;
        instance = this;

        foreach (var btn in transform.GetComponentsInChildren<CloseMenuCommand>())
        {
            btn.GetComponent<Button>().ButtonUp += CancelButtonClicked;
        }
    }

    private void HandleMenuOpen(MenuWindow obj)
    {
        if (obj == EnoughCurrencyMenu)
        {
            EnoughCurrencyMenuOpen();
        }
        else if (obj == NotEnoughCurrencyMenu)
        {
            NotEnoughCurrencyMenuOpen();
        }
    }

    private void HandleMenuClose(MenuWindow obj)
    {
        if (obj == EnoughCurrencyMenu)
        {
            EnoughCurrencyMenuClose();
        }
        else if (obj == NotEnoughCurrencyMenu)
        {
            NotEnoughCurrencyMenuClose();
        }
    }

    private void CancelButtonClicked(Button button)
    {
        OnNothingBought();
    }

    /// <summary>
    /// Looks up the display alias and falls back to the raw enum name.
    /// </summary>
    public void changeVehicleTxt(VehicleType obj)
    {
        Debug.LogError(obj.ToString());

        string alias;
        if (aliases.TryGetValue(obj, out alias))
        {
            Debug.LogError("--------------");
            Debug.LogError(vehicleNameTxt);
            Debug.LogError(vehicleNameTxt.name);
            Debug.LogError(vehicleNameTxt.text);
            Debug.LogError(alias);
            SetCarName(alias);
        }
        else
        {
            SetCarName(obj.ToString());
        }
        
    }

    /// <summary>
    /// A Label component on the text object takes priority; otherwise the sprite font text is
    /// written, but only if its current text is non-null.
    /// </summary>
    private void SetCarName(string s)
    {
        Label label = vehicleNameTxt.GetComponent<Label>();
        if (label != null)
        {
            label.Text = s;
        }
        else if (vehicleNameTxt.text != null)
        {
            vehicleNameTxt.text = s;
        }
    }

    /// <summary>
    /// The purchase handler is hooked before the vehicle lookup, so it stays attached even if the
    /// lookup fails, until the menu closes.
    /// </summary>
    private void EnoughCurrencyMenuOpen()
    {
        // Each open adds a handler and each close removes one, so opens and closes must pair, or
        // else the handler runs several times per purchase.
        StoreManager.Instance.InAppPurchuaseSuccess += EnoughCurrencyInAppSuccess;

        if (IAP.IAPStoreData.vehiclesToIAPsMap.TryGetValue(vehicleType, out this.currentIAP))
        {
            // The condition and the price display both track the vehicle's item, and Refresh
            // redraws the price for the newly assigned ID.
            this.unlockCarCurrencyCondition.itemID = this.currentIAP;
            this.unlockCarDisplayIAPCurrencyCount.itemID = this.currentIAP;
            this.unlockCarDisplayIAPCurrencyCount.Refresh();

            changeVehicleTxt(vehicleType);

            if (imagesParent != null)
            {
                foreach (Transform t in imagesParent)
                {
                    // Image children are matched by enum name, such as "Car3", so exactly the
                    // children with that name are shown.
                    if (t.name == vehicleType.ToString())
                    {
                        t.gameObject.SetActive(true);
                    }
                    else
                    {
                        t.gameObject.SetActive(false);
                    }
                }
            }
        
        }
    }

    /// <summary>
    /// StoreManager may already be gone when this runs from OnDestroy, hence the null check.
    /// </summary>
    private void EnoughCurrencyMenuClose()
    {
        if (StoreManager.Instance != null)
        {
            StoreManager.Instance.InAppPurchuaseSuccess -= EnoughCurrencyInAppSuccess;
        }
    }

    /// <summary>
    /// obj is the ID string of the purchased item. Ownership of the vehicle's item or its
    /// dependencies closes the menu first, and then the ID decides which outcome event is raised.
    /// </summary>
    private void EnoughCurrencyInAppSuccess(string obj)
    {
        if (StoreManager.Instance.ItemOrDependenciesPurchaseCheck(this.currentIAP))
        {
            MenuManager.Instance.CloseMenu(EnoughCurrencyMenu);
        }

        // IDs are compared as enum name strings; any other item, such as a coin pack, is reported
        // as a pack covering the vehicle.
        if (obj != currentIAP.ToString())
        {
            OnCurrencyPackContainingSpecificGarageVehicleBought();
        }
        else
        {
            // The garage selection changes only when no level is running or the game is on its end
            // screen.
            if(ParkingGame.Gameplay.GameManager.Instance == null || ParkingGame.Gameplay.GameManager.Instance.GameState == ParkingGame.Gameplay.GameState.EndGameScreen)
            {
                Garage.GarageConfigDataManager.Instance.Config.CurrentVehicleType = CurrencyMenus.vehicleType;
            }
            
            OnSpecificGarageVehicleBought();
            // mode is passed by reference, so GetNextLevelName may change it.
            GameMode mode = Settings.GameSettings.Instance.levelSettings.GameMode;

            if (ParkingGame.Gameplay.GameManager.Instance != null)
            {
                // Key is the next level name, then "isLockedState", then the difficulty name: next
                // level "L2" at difficulty "D" gives "L2isLockedStateD", which is set to
                // "unlocked".
                PluginAgents.RemotePrefsAgent.SetString((ParkingGame.Gameplay.GameManager.Instance.GetNextLevelName(ref mode, ParkingGame.Gameplay.GameManager.Instance.LevelIndex) +
                     "isLockedState" +
                     Settings.GameSettings.Instance.levelSettings.GameDifficulty.ToString()), "unlocked");
            }
        }
    }

    /// <summary>
    /// Listens for coin changes, so that it can switch to the enough menu, and for purchases, so
    /// that it can close. Both handlers are removed in NotEnoughCurrencyMenuClose.
    /// </summary>
    private void NotEnoughCurrencyMenuOpen()
    {
        StoreManager.Instance.CurrencyCountChanged += HandleCurrencyCountChanged;
        StoreManager.Instance.InAppPurchuaseSuccess += NotEnoughCurrencyInAppSuccess;

        if (IAP.IAPStoreData.vehiclesToIAPsMap.TryGetValue(vehicleType, out this.currentIAP))
        {
            changeVehicleTxt(vehicleType);

            // The buy button targets the coin pack that the store picks for this vehicle's item,
            // and the matching pack graphic below is keyed to the same ID.
            this.buyCoinsPackIAPCondition.itemID = IAP.StoreManager.Instance.GetLowestCurrencyPackAllowingToBuyItem(currentIAP);
            this.notEnoughCurrencyIAPCurrencyCount.itemID = this.currentIAP;
            this.notEnoughCurrencyIAPCurrencyCount.Refresh();

            if (iapsGraphicObjects.Length > 0)
            {
                IAP.IAPItemID coinPackID = buyCoinsPackIAPCondition.itemID;

                for (int i = 0; i < iapsGraphicObjects.Length; i++)
                {
                    // Pack graphics are matched by the pack's enum name, so only the graphic for
                    // the chosen pack is shown.
                    if (iapsGraphicObjects[i].name == coinPackID.ToString())
                    {
                        iapsGraphicObjects[i].SetActive(true);
                    }
                    else
                    {
                        iapsGraphicObjects[i].SetActive(false);
                    }
                }
            }

            if (imagesParent1 != null)
            {
                foreach (Transform t in imagesParent1)
                {
                    // Same image matching as the enough menu, but under the second image parent.
                    if (t.name == vehicleType.ToString())
                    {
                        t.gameObject.SetActive(true);
                    }
                    else
                    {
                        t.gameObject.SetActive(false);
                    }
                }
            }

        }

       


    }

    /// <summary>
    /// The new coin count is ignored, and affordability is checked again instead. Closing first
    /// runs NotEnoughCurrencyMenuClose, which unhooks these handlers before EnoughCurrencyMenuOpen
    /// hooks its own and reads the still-set static vehicleType.
    /// </summary>
    private void HandleCurrencyCountChanged(int obj)
    {
        if (StoreManager.Instance.CanAffordCurrencyPurchase(currentIAP))
        {
            MenuManager.Instance.CloseMenu(NotEnoughCurrencyMenu);
            MenuManager.Instance.OpenMenu(EnoughCurrencyMenu);
        }
    }

    private void NotEnoughCurrencyMenuClose()
    {
        if (StoreManager.Instance != null)
        {
            StoreManager.Instance.InAppPurchuaseSuccess -= NotEnoughCurrencyInAppSuccess;
            StoreManager.Instance.CurrencyCountChanged -= HandleCurrencyCountChanged;
        }
    }

    /// <summary>
    /// iapID is ignored; the menu closes only when the vehicle's item or its dependencies count as
    /// purchased.
    /// </summary>
    private void NotEnoughCurrencyInAppSuccess(string iapID)
    {
        if (StoreManager.Instance.ItemOrDependenciesPurchaseCheck(this.currentIAP))
        {
            OnCurrencyPackContainingSpecificGarageVehicleBought();
            MenuManager.Instance.CloseMenu(NotEnoughCurrencyMenu);
        }
    }

    /// <summary>
    /// Unhooks the store handlers even if a menu is still open; removing a handler that was never
    /// added does nothing in C#.
    /// </summary>
    private void OnDestroy()
    {
        EnoughCurrencyMenuClose();
        NotEnoughCurrencyMenuClose();

        if (MenuManager.Instance != null)
        {
            MenuManager.Instance.MenuClose -= HandleMenuClose;
            MenuManager.Instance.MenuOpen -= HandleMenuOpen;
        }

        // Only buttons that exist are unhooked; children without a Button are skipped.
        foreach (var btn in transform.GetComponentsInChildren<CloseMenuCommand>())
        {
            if (btn.GetComponent<Button>() != null)
            {
                btn.GetComponent<Button>().ButtonUp -= CancelButtonClicked;
            }
        }
    }
}
