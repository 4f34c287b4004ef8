/*
 * Holds the store catalogue as static lookup tables, along with the dialog and pack data types
 * they use. A car's price is found in two steps: vehiclesToIAPsMap turns a VehicleType into an
 * IAPItemID, and iapCurrencyCost gives that item's price. A consumable is described by
 * consumablePackSize, and what one pack grants is then read from either iapGameItemPacks or
 * iapCurrencyPacks. Dialog texts come from popupQuestions, which is keyed by the item's enum name,
 * or from the PopupContent presets. iapUnlockDependencies lists, for each item, the broader
 * purchases named alongside it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IAP {
public static class IAPStoreData {
    /// <summary>
    /// Starts empty; nothing in these initializers adds entries to it.
    /// </summary>
    public static readonly Dictionary<IAPItemID, int> starRequirements = new Dictionary<IAPItemID, int>();

    /// <summary>
    /// Each car unlock's price equals the number in its name, so iap_unlock_car_8700 costs 8700.
    /// The two 25000 items share one price, so a price cannot be mapped back to a single item.
    /// </summary>
    public static readonly Dictionary<IAPItemID, int> iapCurrencyCost = new Dictionary<IAPItemID, int>() {
        { IAPItemID.iap_unlock_car_500       , 500},
        { IAPItemID.iap_unlock_car_800       , 800},
        { IAPItemID.iap_unlock_car_2800      , 2800},
        { IAPItemID.iap_unlock_car_4000      , 4000},
        { IAPItemID.iap_unlock_car_5200      , 5200},
        { IAPItemID.iap_unlock_car_8700      , 8700},
        { IAPItemID.iap_unlock_car_15000     , 15000},
        { IAPItemID.iap_unlock_car_25000     , 25000},
        { IAPItemID.iap_unlock_car_30000     , 30000},
        { IAPItemID.iap_unlock_car_25000_second, 25000},
        { IAPItemID.iap_unlock_car_33000     , 33000},
        { IAPItemID.iap_unlock_car_46000     , 46000},
        { IAPItemID.iap_unlock_car_57000     , 57000},
        { IAPItemID.iap_unlock_car_75000     , 75000},
    };

    /// <summary>
    /// One continue_level game item is priced at 1.
    /// </summary>
    public static readonly Dictionary<GameItemID, int> gameItemCurrencyCost = new Dictionary<GameItemID, int>()
    {
        { GameItemID.continue_level               , 1}
    };

    /// <summary>
    /// Every entry is 1, counting purchases in whole packs. The amount a pack grants is held
    /// elsewhere: iap_currency_pack_10k counts as 1 here and maps to 10000 in iapCurrencyPacks, and
    /// the continue pack maps to 25 items in iapGameItemPacks.
    /// </summary>
    public static readonly Dictionary<IAPItemID, int> consumablePackSize = new Dictionary<IAPItemID, int>()
    {
        { IAPItemID.iap_level_singular, 1},
        { IAPItemID.iap_skip_level, 1},
        { IAPItemID.iap_continue_level_pack_25, 1},
        { IAPItemID.iap_currency_pack_3k, 1},
        { IAPItemID.iap_currency_pack_10k, 1},
        { IAPItemID.iap_currency_pack_25k, 1},
        { IAPItemID.iap_currency_pack_55k, 1},
        { IAPItemID.iap_currency_pack_100k, 1},
        { IAPItemID.iap_currency_pack_300k, 1},
    };

    /// <summary>
    /// The value is an array, so one pack can grant several item types. The only pack listed grants
    /// a single entry of 25 continue_level items.
    /// </summary>
    public static readonly Dictionary<IAPItemID, IAPGameItemPackData[]> iapGameItemPacks = new Dictionary<IAPItemID, IAPGameItemPackData[]>()
    {
        { IAPItemID.iap_continue_level_pack_25, new IAPGameItemPackData[] { new IAPGameItemPackData() { itemID = GameItemID.continue_level, count = 25 } } }
    };

    /// <summary>
    /// The six currency packs listed here match the six currency entries in consumablePackSize.
    /// Each amount matches its name, for example 3k gives 3000 and 300k gives 300000.
    /// </summary>
    public static readonly Dictionary<IAPItemID, int> iapCurrencyPacks = new Dictionary<IAPItemID, int>()
    {
        { IAPItemID.iap_currency_pack_3k, 3000},
        { IAPItemID.iap_currency_pack_10k, 10000},
        { IAPItemID.iap_currency_pack_25k, 25000},
        { IAPItemID.iap_currency_pack_55k, 55000},
        { IAPItemID.iap_currency_pack_100k, 100000},
        { IAPItemID.iap_currency_pack_300k, 300000},
    };

    /// <summary>
    /// Keys are enum names produced by ToString, so IAPItemID.iap_no_ads is looked up as
    /// "iap_no_ads" and callers must build the key the same way. Seven items have a Yes/No question
    /// here; the car unlocks have none.
    /// </summary>
    public static readonly Dictionary<string, PopupContent> popupQuestions = new Dictionary<string, PopupContent>()
    {
        { IAPItemID.iap_no_ads.ToString(),          new PopupContent("Remove Ads", "Would you like to Remove Ads?", new string[] { "Yes", "No" } ) },
        { IAPItemID.iap_level_Fun.ToString(),       new PopupContent("Would you like to unlock Fun Mode?", "In Fun Mode you get More Time, a FREE Second Chance if you crash & No Ads for FREE.", new string[] { "Yes", "No" }) },
        { IAPItemID.iap_level_Kids.ToString(),      new PopupContent("Would you like to unlock Easy Mode?", "Easy Mode gives you More Time to get 3 Stars, Steering Assistance and protection against gentle Crashes.", new string[] { "Yes", "No" }) },
        { IAPItemID.iap_level_Hard.ToString(),      new PopupContent("Would you like to unlock Hard Mode?", "Hard Mode includes Realistic Driving and you have Less Time to get 3 Stars.", new string[] { "Yes", "No" }) },
        { IAPItemID.iap_level_Baby.ToString(),      new PopupContent("Would you like to unlock Invincible Mode?", "In Invincible Mode you never fail the Missions if you crash & you'll get Unlimited Time Rewinds. Also removes Ads for FREE. It's the Perfect distraction for your Toddler.", new string[] { "Yes", "No" }) },
        { IAPItemID.iap_unlock_all_cars.ToString(), new PopupContent("Would you like to unlock the Deluxe Mode?", "The Deluxe Pack unlocks ALL cars & All Features. Also removes Ads for FREE.", new string[] { "Yes", "No" }) },
        { IAPItemID.iap_deluxe.ToString(),          new PopupContent("Would you like to unlock the Deluxe Pack?", "The Deluxe Pack unlocks ALL Game Modes, ALL Levels & ALL Features. This offers by far the Best Value.", new string[] { "Yes", "No" })}
    };


	/// <summary>
	/// Every car unlock, iap_no_ads and iap_unlimited_chances list both iap_deluxe and
	/// iap_unlock_all_cars. The level modes and iap_unlock_all_cars list only iap_deluxe, and
	/// iap_deluxe appears as a value but never as a key. This matches the dialog texts, where
	/// Deluxe covers all modes and the all-cars pack removes ads.
	/// </summary>
	public static readonly Dictionary<IAPItemID, IAPItemID[]> iapUnlockDependencies = new Dictionary<IAPItemID, IAPItemID[]>()
	{
		{ IAPItemID.iap_level_all,       new IAPItemID[] { IAPItemID.iap_deluxe } },
		{ IAPItemID.iap_level_Baby,      new IAPItemID[] { IAPItemID.iap_deluxe } },
		{ IAPItemID.iap_level_Fun,       new IAPItemID[] { IAPItemID.iap_deluxe } },
		{ IAPItemID.iap_level_Kids,      new IAPItemID[] { IAPItemID.iap_deluxe } },
		{ IAPItemID.iap_level_Hard,      new IAPItemID[] { IAPItemID.iap_deluxe } },
		{ IAPItemID.iap_no_ads,          new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlimited_chances, new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_500,  new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_800,  new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_2800, new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_4000, new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_5200, new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_8700, new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_15000, new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_25000, new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_30000, new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_25000_second, new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_33000, new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_46000, new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_57000, new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },
		{ IAPItemID.iap_unlock_car_75000, new IAPItemID[] { IAPItemID.iap_deluxe, IAPItemID.iap_unlock_all_cars} },

		{ IAPItemID.iap_unlock_all_cars, new IAPItemID[] { IAPItemID.iap_deluxe} },

	};

    /// <summary>
    /// Combine this with iapCurrencyCost to price a car. For example, Car10 maps to
    /// iap_unlock_car_25000_second, which costs 25000, the same price as Car8.
    /// </summary>
    public static readonly Dictionary<VehicleType, IAPItemID> vehiclesToIAPsMap = new Dictionary<VehicleType, IAPItemID>() {
        { VehicleType.Car1,  IAPItemID.iap_unlock_car_500      },
        { VehicleType.Car2,  IAPItemID.iap_unlock_car_800      },
        { VehicleType.Car3,  IAPItemID.iap_unlock_car_2800      },
        { VehicleType.Car4,  IAPItemID.iap_unlock_car_4000   },
        { VehicleType.Car5,  IAPItemID.iap_unlock_car_5200     },
        { VehicleType.Car6,  IAPItemID.iap_unlock_car_8700     },
        { VehicleType.Car7,  IAPItemID.iap_unlock_car_15000     },
        { VehicleType.Car8,  IAPItemID.iap_unlock_car_25000   },
        { VehicleType.Car9,  IAPItemID.iap_unlock_car_30000    },
        { VehicleType.Car10, IAPItemID.iap_unlock_car_25000_second},
        { VehicleType.Car11, IAPItemID.iap_unlock_car_33000   },
        { VehicleType.Car12, IAPItemID.iap_unlock_car_46000   },
        { VehicleType.Car13, IAPItemID.iap_unlock_car_57000   },
        { VehicleType.Car14, IAPItemID.iap_unlock_car_75000   },
    };
}

/// <summary>
/// Title, message and button labels for one dialog; the number of entries in buttons sets how many
/// choices it offers.
/// </summary>
[Serializable]
public class PopupContent {
    public string title;
    public string message;
    public string[] buttons;

    /// <summary>
    /// These preset dialogs are shared static instances, so any change to their fields is seen by
    /// every later user.
    /// </summary>
    public static PopupContent contentPurchuaseQuery = new PopupContent("Content Purchase", "Not yet unlocked. Would you like to unlock it now?", new string[] { "Yes", "No" });
    public static PopupContent contentPurchuaseFail = new PopupContent("Purchase Failed", "Purchase failed. Please try again.", new string[] { "OK" });
    public static PopupContent contentPurchuaseSuccess = new PopupContent("Purchase Successful", "Purchase was successful. Thank you!", new string[] { "OK" });
    /// <summary>
    /// The {0} placeholder is filled in by GetPopupMessage.
    /// </summary>
    public static PopupContent contentPurchuaseAlreadyDone = new PopupContent("Purchase Already Done", "You have already purchased {0}. Thank you!", new string[] { "OK" });
    public static PopupContent restoreFail = new PopupContent("Restore Failed", "Restore failed. Please try again.", new string[] { "OK" });
    public static PopupContent restoreSuccess = new PopupContent("Restore Successful", "Restore was successful.", new string[] { "OK" });
    public static PopupContent storeNotReady = new PopupContent("Store not ready", "In app store is not yet ready. Please try again in a minute or check internet connection.", new string[] { "OK" });

    public PopupContent(string title, string message, string[] buttons)
    {
        this.title = title;
        this.message = message;
        this.buttons = buttons;
    }

    /// <summary>
    /// Leaves buttons null rather than an empty array.
    /// </summary>
    public PopupContent() : this(string.Empty, string.Empty, null) {}

    /// <summary>
    /// Uses string.Format with a single argument. For example, contentPurchuaseAlreadyDone with
    /// "Remove Ads" gives "You have already purchased Remove Ads. Thank you!". A message without
    /// {0} comes back unchanged, and a stray brace would throw FormatException; none of the texts
    /// here contain one.
    /// </summary>
    public string GetPopupMessage(string param)
    {
        return string.Format(this.message, param);
    }
}

/// <summary>
/// One item type and its quantity inside a purchasable pack.
/// </summary>
[Serializable]
public class IAPGameItemPackData { 
    public GameItemID itemID; 
    public int count; 
}

}
