/*
 * Button command that buys its configured vehicle straight away with coins when it is affordable,
 * and otherwise opens the common unlock pop-up through CurrencyMenus.OpenCommon. Either way, it
 * hooks the store's purchase-success event and removes that hook on the first success event it
 * receives.
 */
using IAP;
using UnityEngine;

public class OpenCurrencyCommonMenu : ButtonCommand
{
    public VehicleType vehicleType;

    private IAPItemID currentIAP;


    protected override void HandleButtonUp(Button button)
    {
        base.HandleButtonUp(button);

        // A vehicle without an IAP item makes the button do nothing.
        if (IAPStoreData.vehiclesToIAPsMap.TryGetValue(vehicleType, out currentIAP))
        {
            // Hooked even when the pop-up opens instead, so a later purchase made from that pop-up
            // also reaches the handler; a press hooks it once, whatever earlier presses left.
            StoreManager.Instance.InAppPurchuaseSuccess -= EnoughCurrencyInAppSuccess;
            StoreManager.Instance.InAppPurchuaseSuccess += EnoughCurrencyInAppSuccess;
            if (StoreManager.Instance.CanAffordCurrencyPurchase(currentIAP))
            {
                StoreManager.Instance.TryCurrencyPurchase(currentIAP);
            }
            else
            {
                CurrencyMenus.OpenCommon(vehicleType);
            }
        }
        
    }

    private void EnoughCurrencyInAppSuccess(string obj)
    {
        // Purchases of other items change nothing, but they still end this subscription below.
        if (obj != currentIAP.ToString())
        {
            // Do nothing
        }
        else
        {
            // Unlike CurrencyMenus, this selects the vehicle in the garage whatever the game state
            // is.
            Garage.GarageConfigDataManager.Instance.Config.CurrentVehicleType = vehicleType;

            if (CurrencyMenus.instance != null)
            {
                Debug.LogError("currencymenus - onvehiclebought");
                CurrencyMenus.instance.OnVehicleBought();
            }

            GameMode mode = Settings.GameSettings.Instance.levelSettings.GameMode;
            if (ParkingGame.Gameplay.GameManager.Instance != null)
            {
                PluginAgents.RemotePrefsAgent.SetString((ParkingGame.Gameplay.GameManager.Instance.GetNextLevelName(ref mode, ParkingGame.Gameplay.GameManager.Instance.LevelIndex) +
               "isLockedState" +
               Settings.GameSettings.Instance.levelSettings.GameDifficulty.ToString()), "unlocked");
            }
        }

        // Unhooks after the first success event of any item, so each press leads to at most one
        // handled purchase.
        StoreManager.Instance.InAppPurchuaseSuccess -= EnoughCurrencyInAppSuccess;

    }
}
