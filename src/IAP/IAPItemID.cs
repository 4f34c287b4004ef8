/*
 * The store's item IDs (their names are the store's product IDs) and the game items bought with
 * them; the conditions and price displays that menu buttons use for a store item.
 */
using UnityEngine;

namespace IAP
{
    public enum IAPItemID
    {
        iap_deluxe,
        iap_unlock_all_cars,
        iap_unlock_car_500,
        iap_unlock_car_800,
        iap_unlock_car_2800,
        iap_unlock_car_4000,
        iap_unlock_car_5200,
        iap_unlock_car_8700,
        iap_unlock_car_15000,
        iap_unlock_car_25000,
        iap_unlock_car_25000_second,
        iap_unlock_car_30000,
        iap_unlock_car_33000,
        iap_unlock_car_46000,
        iap_unlock_car_57000,
        iap_unlock_car_75000,
        iap_currency_pack_3k,
        iap_currency_pack_10k,
        iap_currency_pack_25k,
        iap_currency_pack_55k,
        iap_currency_pack_100k,
        iap_currency_pack_300k,
        iap_level_Baby,
        iap_level_Fun,
        iap_level_Hard,
        iap_level_Kids,
        iap_level_all,
        iap_level_singular,
        iap_no_ads,
        iap_skip_level,
        iap_unlimited_chances,
        iap_continue_level_pack_25
    }

    public enum GameItemID
    {
        continue_level
    }

    /// <summary>Buys its item through the store when the Button beside it is released.</summary>
    public class IAPCondition : ButtonCommand
    {
        public IAPItemID itemID;

        protected override void HandleButtonUp(Button sender)
        {
            StoreManager.Instance.TryPurchuase(itemID);
        }
    }

    /// <summary>Buys its item with the saved currency only, never with real money, and only when it is affordable.</summary>
    public class CurrencyOnlyCondition : IAPCondition
    {
        protected override void HandleButtonUp(Button sender)
        {
            if (StoreManager.Instance.CanAffordCurrencyPurchase(itemID))
            {
                StoreManager.Instance.TryCurrencyPurchase(itemID);
            }
        }
    }

    /// <summary>Shows the currency cost of its item on the Label or sprite text beside it.</summary>
    public class DisplayIAPCurrencyCost : MonoBehaviour
    {
        public IAPItemID itemID;

        private void OnEnable()
        {
            Refresh();
        }

        public void Refresh()
        {
            string cost = TextUtils.IntFormater(StoreManager.Instance.GetItemCurrencyCost(itemID));
            Label label = GetComponent<Label>();
            if (label != null)
            {
                label.Text = cost;
            }
            else if (GetComponent<exSpriteFont>() != null)
            {
                GetComponent<exSpriteFont>().text = cost;
            }
        }
    }
}

namespace DataManagement
{
    using System.IO;
    using System.Text.Json;

    /// <summary>Saves objects as JSON documents under the application's data path.</summary>
    public class DocsDataManager
    {
        private static string FullPath(string path)
        {
            return Path.Combine(Application.persistentDataPath, path + ".json");
        }

        protected void SaveData(string path, object data)
        {
            File.WriteAllText(FullPath(path), JsonSerializer.Serialize(data, data.GetType(), ParkingGame.GameConfiguration.GameConfigDataManager.JsonOptions));
        }

        /// <summary>The saved document, or null when none was saved.</summary>
        protected T LoadData<T>(string path) where T : class
        {
            string file = FullPath(path);
            return File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file), ParkingGame.GameConfiguration.GameConfigDataManager.JsonOptions) : null;
        }
    }
}

/// <summary>Offers the next garage vehicle for currency on the end screen.</summary>
public static class ShowCurrencyPopupAtEndScreen
{
    /// <summary>The first vehicle after the current one, in store order, that is not bought yet.</summary>
    public static bool TryGetNextVehicle(VehicleType currentVehicle, out VehicleType nextVehicle)
    {
        foreach (System.Collections.Generic.KeyValuePair<VehicleType, IAP.IAPItemID> vehicle in IAP.IAPStoreData.vehiclesToIAPsMap)
        {
            if (vehicle.Key > currentVehicle && !IAP.StoreManager.Instance.ItemPurchuaseCheck(vehicle.Value))
            {
                nextVehicle = vehicle.Key;
                return true;
            }
        }
        nextVehicle = currentVehicle;
        return false;
    }
}
