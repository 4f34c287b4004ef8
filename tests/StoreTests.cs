/*
 * Drives the store through its coin and real-money paths and checks balances, owned items, menus
 * and dependent elements. MakeButton and Press build and press ButtonCommand objects. StoreReady
 * moves the app to the menu scene, sets the native store's private PaymentsApproved flag so
 * purchases succeed or fail, and registers every IAPItemID name as a product. AcceptPopups and
 * AnswerPopup answer the native popups that purchases raise, and BuildCurrencyMenus wires the
 * enough and not-enough coin menus. Tests that change shared cost tables or subscribe to store
 * events undo this in finally.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using IAP;
using ParkingGame.Scoring;
using UnityEngine;
using Xunit;

public class StoreTests
{
    static StoreManager Store { get { return StoreManager.Instance; } }

    /// <summary>
    /// The ObserverCollider is added because Press reaches the command through
    /// GetComponent&lt;ObserverCollider&gt;, and a Button goes on the same object before the
    /// command T.
    /// </summary>
    internal static T MakeButton<T>() where T : ButtonCommand
    {
        var go = new GameObject(typeof(T).Name);
        go.AddComponent<ObserverCollider>();
        go.AddComponent<Button>();
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The touch-up runs at once and no frame is stepped; tests that need later frames run them
    /// after pressing.
    /// </summary>
    internal static void Press(Component c) { c.GetComponent<ObserverCollider>().OnTouchUp(new ObserverTouch()); }

    // The app runs in its menu scene; the native store registers the products, as after the app's store init.
    internal static void StoreReady(bool paid)
    {
        UnityEngine.SceneManagement.SceneManager.SetStartScene(UnitySceneManager.MenuSceneName);
        // PaymentsApproved is a private static field, so it is set by reflection. True lets
        // purchases go through, and false makes them end in Purchase Failed.
        typeof(PluginManager.Store).GetField("PaymentsApproved", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, paid);
        // Every IAPItemID name is registered, so any item a test tries to buy is a known product.
        PluginManager.Store.InitInapps(Enum.GetNames(typeof(IAPItemID)));
        EngineHost.RunFrames(2);
    }

    // Accepts every popup that comes up until none follows.
    internal static void AcceptPopups()
    {
        while (EngineHost.RunUntil(() => PluginManager.CurrentPopup != null, 10)) PluginManager.ClickPopupButton(0);
    }

    /// <summary>
    /// Waits up to 10 frames for a popup and fails the test if none appears. The title is read
    /// before the click, then the given button index is clicked and the title returned so the
    /// caller can check which popup it was.
    /// </summary>
    internal static string AnswerPopup(int button)
    {
        Assert.True(EngineHost.RunUntil(() => PluginManager.CurrentPopup != null, 10));
        string title = PluginManager.CurrentPopup.Value.title;
        PluginManager.ClickPopupButton(button);
        return title;
    }

    /// <summary>
    /// The cache is cleared first so the check reflects saved scores, e.g. after
    /// PlayerPrefs.DeleteAll. Index 2 is Car1's third Parking level on Normal.
    /// </summary>
    static bool Car1LevelUnlocked()
    {
        LevelScoreDataManager.Instance.ClearScoresCache();
        return LevelScoreDataManager.Instance.LoadModeScores(GameMode.Parking, GameDifficulty.Normal, VehicleType.Car1)[2].LevelState == LevelState.Unlocked;
    }

    // A menu window inside the currency menus, with its close button.
    static MenuWindow Window(string name, Component menus)
    {
        MenuWindow window = new GameObject(name).AddComponent<MenuWindow>();
        window.transform.parent = menus.transform;
        MakeButton<CloseMenuCommand>().transform.parent = window.transform;
        return window;
    }

    /// <summary>
    /// Both windows are parented under the CurrencyMenus object, each with its own close button.
    /// Costs, the coin pack condition, the name label and an empty graphics array are assigned
    /// before one frame runs, so the menus start with every field set.
    /// </summary>
    static CurrencyMenus BuildCurrencyMenus(string enoughMenu, string notEnoughMenu)
    {
        var menus = new GameObject("CurrencyMenus").AddComponent<CurrencyMenus>();
        menus.EnoughCurrencyMenu = Window(enoughMenu, menus);
        menus.NotEnoughCurrencyMenu = Window(notEnoughMenu, menus);
        menus.unlockCarCurrencyCondition = MakeButton<CurrencyOnlyCondition>();
        menus.unlockCarDisplayIAPCurrencyCount = menus.unlockCarCurrencyCondition.gameObject.AddComponent<DisplayIAPCurrencyCost>();
        menus.notEnoughCurrencyIAPCurrencyCount = new GameObject("Cost").AddComponent<DisplayIAPCurrencyCost>();
        menus.buyCoinsPackIAPCondition = MakeButton<IAPCondition>();
        menus.vehicleNameTxt = new GameObject("Name").AddComponent<exSpriteFont>();
        menus.iapsGraphicObjects = new GameObject[0];
        EngineHost.RunFrames(1);
        return menus;
    }

    /// <summary>
    /// With 1200 coins, opening the common menu for Car1 buys iap_unlock_car_500 within three
    /// frames: 1200 - 500 = 700. The car becomes the current vehicle and its third Parking level
    /// opens. Reloading store data still gives 700, so the balance was saved. A 100-coin price for
    /// iap_skip_level then leaves 600 and one skip.
    /// </summary>
    [Fact]
    public void CoinPurchaseTakesThePriceFromTheSavedBalanceAndGrantsTheCar()
    {
        Game.Reset();
        var garage = Garage.GarageConfigDataManager.Instance.Config;
        Performance.DevicePerformance.Instance.InitPerformance();
        var career = new GameObject("Career", typeof(MeshRenderer)).AddComponent<ShowElementWithCarrerCompleted>();
        career.gameMode = GameMode.Sandbox;
        career.normalMaterial = new Material();
        career.dissabledMaterial = new Material();
        try
        {
            Store.SetCurrencyCount(1200);
            var open = MakeButton<OpenCurrencyCommonMenu>();
            open.vehicleType = VehicleType.Car1;
            Press(open);
            EngineHost.RunFrames(3);
            Assert.Equal(700, Store.CurrencyCount);
            Assert.True(Store.ItemPurchuaseCheck(IAPItemID.iap_unlock_car_500));
            Assert.Equal(VehicleType.Car1, garage.CurrentVehicleType);
            Assert.True(Car1LevelUnlocked());
            Store.LoadStoreData();
            Assert.Equal(700, Store.CurrencyCount);

            // A consumable with a coin price is granted when bought with coins.
            IAPStoreData.iapCurrencyCost[IAPItemID.iap_skip_level] = 100;
            Assert.True(Store.TryCurrencyPurchase(IAPItemID.iap_skip_level));
            Assert.Equal(600, Store.CurrencyCount);
            Assert.Equal(1, Store.GetConsumableItemsCount(IAPItemID.iap_skip_level));
            // The purchase event keeps the career element in its normal material.
            Assert.Same(career.normalMaterial, career.GetComponent<Renderer>().material);
        }
        finally
        {
            // Puts back the current vehicle and removes the added price so the garage and cost
            // table are left as the test found them.
            garage.CurrentVehicleType = VehicleType.Car0;
            IAPStoreData.iapCurrencyCost.Remove(IAPItemID.iap_skip_level);
        }
    }

    /// <summary>
    /// 300 coins fall short of the 500 for Car1, so the end-screen button opens the not-enough menu
    /// and offers iap_currency_pack_3k. Spending 301 coins on continue_level and buying the
    /// 500-coin car both return false, and a Purchase Failed popup follows. The balance stays 300
    /// and nothing is owned.
    /// </summary>
    [Fact]
    public void TooFewCoinsBuyNothingAndTheEndScreenOffersTheNextCarWithACoinPack()
    {
        Game.Reset();
        var menus = BuildCurrencyMenus(CurrencyMenus.EndScreenEnoughCurrencyMenuName, CurrencyMenus.EndScreenNotEnoughCurrencyMenuName);
        Store.SetCurrencyCount(300);
        Press(MakeButton<OpenCurrencyEndScreenMenu>());
        Assert.Equal(VehicleType.Car1, CurrencyMenus.vehicleType);
        Assert.Equal(MenuWindow.MenuState.Open, menus.NotEnoughCurrencyMenu.CurrentMenuState);
        Assert.Equal(IAPItemID.iap_currency_pack_3k, menus.buyCoinsPackIAPCondition.itemID);
        Assert.False(Store.TryCurrencyPurchase(GameItemID.continue_level, 301));
        Assert.False(Store.TryCurrencyPurchase(IAPItemID.iap_unlock_car_500));
        Assert.Equal("Purchase Failed", AnswerPopup(0));
        Assert.Equal(300, Store.CurrencyCount);
        Assert.Equal(0, Store.GetGameItemCount(GameItemID.continue_level));
        Assert.False(Store.ItemPurchuaseCheck(IAPItemID.iap_unlock_car_500));
    }

    /// <summary>
    /// Opening the Car2 menu with 300 coins shows the not-enough menu, and raising the balance to
    /// 1000 swaps it for the enough menu while it is open. Its button buys iap_unlock_car_800
    /// within three frames, 1000 - 800 = 200, and closes the menu.
    /// </summary>
    [Fact]
    public void EarningEnoughCoinsSwapsToTheEnoughMenuWhoseButtonBuysTheCarAndClosesIt()
    {
        Game.Reset();
        var menus = BuildCurrencyMenus(CurrencyMenus.CommonEnoughCurrencyMenuName, CurrencyMenus.CommonNotEnoughCurrencyMenuName);
        Store.SetCurrencyCount(300);
        CurrencyMenus.OpenCommon(VehicleType.Car2);
        Store.SetCurrencyCount(1000);
        Assert.Equal(MenuWindow.MenuState.Closed, menus.NotEnoughCurrencyMenu.CurrentMenuState);
        Assert.Equal(MenuWindow.MenuState.Open, menus.EnoughCurrencyMenu.CurrentMenuState);
        Press(menus.unlockCarCurrencyCondition);
        EngineHost.RunFrames(3);
        Assert.Equal(200, Store.CurrencyCount);
        Assert.True(Store.ItemPurchuaseCheck(IAPItemID.iap_unlock_car_800));
        Assert.Equal(MenuWindow.MenuState.Closed, menus.EnoughCurrencyMenu.CurrentMenuState);
    }

    /// <summary>
    /// Pressing the close button inside the not-enough window closes that window and raises
    /// NothingBought exactly once.
    /// </summary>
    [Fact]
    public void TheCloseButtonOfACurrencyMenuReportsNothingBought()
    {
        Game.Reset();
        var menus = BuildCurrencyMenus(CurrencyMenus.CommonEnoughCurrencyMenuName, CurrencyMenus.CommonNotEnoughCurrencyMenuName);
        int nothingBought = 0;
        CurrencyMenus.NothingBought += () => nothingBought++;
        Store.SetCurrencyCount(300);
        CurrencyMenus.OpenCommon(VehicleType.Car2);
        Press(menus.NotEnoughCurrencyMenu.GetComponentInChildren<CloseMenuCommand>());
        Assert.Equal(MenuWindow.MenuState.Closed, menus.NotEnoughCurrencyMenu.CurrentMenuState);
        Assert.Equal(1, nothingBought);
    }

    /// <summary>
    /// With payments declined, the first press shows the Remove Ads popup. Button 0 leads to
    /// Purchase Failed and one InAppPurchuaseFail carrying the item id, and the item stays unowned.
    /// A second press answered with button 1 raises InAppPurchuaseFail again, giving two entries.
    /// </summary>
    [Fact]
    public void UnpaidRealMoneyPurchaseFailsAndLeavesTheItemUnbought()
    {
        Game.Reset();
        StoreReady(false);
        var failed = new List<string>();
        Action<string> onFail = id => failed.Add(id);
        Store.InAppPurchuaseFail += onFail;
        try
        {
            var buy = MakeButton<IAPCondition>();
            buy.itemID = IAPItemID.iap_no_ads;
            Press(buy);
            Assert.Equal("Remove Ads", AnswerPopup(0));
            Assert.Equal("Purchase Failed", AnswerPopup(0));
            Assert.Equal(new[] { "iap_no_ads" }, failed);
            Assert.False(Store.ItemOrDependenciesPurchaseCheck(IAPItemID.iap_no_ads));
            Press(buy);
            Assert.Equal("Remove Ads", AnswerPopup(1));
            Assert.Equal(new[] { "iap_no_ads", "iap_no_ads" }, failed);
        }
        finally { Store.InAppPurchuaseFail -= onFail; }
    }

    /// <summary>
    /// A paid 25-continue pack adds 25 continue_level items and hides the element set to show only
    /// without the required count. After reloading store data the count is still 25 and the pack
    /// still reads as really purchased.
    /// </summary>
    [Fact]
    public void PaidContinuePackGrantsItsItemsAndIsKeptInTheSavedShopData()
    {
        Game.Reset();
        StoreReady(true);
        var hideWhenOwned = new GameObject("BuyContinues").AddComponent<ShowElementWithGameItemCount>();
        hideWhenOwned.stateWithRequiredCount = false;
        Store.TryPurchuase(IAPItemID.iap_continue_level_pack_25);
        Assert.Equal("Purchase Successful", AnswerPopup(0));
        Assert.Equal(25, Store.GetGameItemCount(GameItemID.continue_level));
        Assert.False(hideWhenOwned.gameObject.activeSelf);
        Store.LoadStoreData();
        Assert.Equal(25, Store.GetGameItemCount(GameItemID.continue_level));
        Assert.True(Store.ItemRealPurchuaseCheck(IAPItemID.iap_continue_level_pack_25.ToString(), false));
    }

    /// <summary>
    /// After a paid Car1 unlock, PlayerPrefs.DeleteAll wipes the saved state so the level reads
    /// locked. Restore then raises RestoreSuccess and unlocks the level again within three frames,
    /// with no popup left open.
    /// </summary>
    [Fact]
    public void RestoreReappliesABoughtCarWithoutPopups()
    {
        Game.Reset();
        StoreReady(true);
        Store.TryPurchuase(IAPItemID.iap_unlock_car_500);
        AnswerPopup(0);
        PlayerPrefs.DeleteAll();
        Assert.False(Car1LevelUnlocked());
        bool restored = false;
        Action onRestore = () => restored = true;
        Store.RestoreSuccess += onRestore;
        try
        {
            Store.Restore();
            EngineHost.RunFrames(3);
            Assert.True(restored);
            Assert.Null(PluginManager.CurrentPopup);
            Assert.True(Car1LevelUnlocked());
        }
        finally { Store.RestoreSuccess -= onRestore; }
    }

    /// <summary>
    /// Buying iap_unlock_all_cars goes through two popups. Afterwards the element bound to
    /// iap_no_ads and the element shown with ads are both hidden, even though iap_no_ads itself was
    /// not bought.
    /// </summary>
    [Fact]
    public void BuyingACoveringPackSwitchesADependentElement()
    {
        Game.Reset();
        StoreReady(true);
        var adSpot = new GameObject("AdSpot").AddComponent<ShowElementWithIAP>();
        adSpot.itemID = IAPItemID.iap_no_ads;
        GameObject adsBanner = new GameObject("AdsBanner");
        adsBanner.SetActive(false);
        adsBanner.AddComponent<ShowElementWithAds>().stateWithAds = true;
        adsBanner.SetActive(true);
        Assert.True(adSpot.gameObject.activeSelf && adsBanner.activeSelf);
        Store.TryPurchuase(IAPItemID.iap_unlock_all_cars);
        AnswerPopup(0);
        Assert.Equal("Purchase Successful", AnswerPopup(0));
        Assert.False(adSpot.gameObject.activeSelf);
        Assert.False(adsBanner.activeSelf);
    }

    /// <summary>
    /// Kids needs 2 stars and Hard needs 5. From a starting count of 0 the totals go 3, 6, 7: the
    /// first update crosses 2 and reports Kids, the second crosses 5 and reports Hard, and the
    /// third crosses nothing and reports nothing. The Hard button, inactive at the start, ends up
    /// shown.
    /// </summary>
    [Fact]
    public void StarThresholdUnlocksItsItemOnlyOnTheUpdateThatCrossesIt()
    {
        Game.Reset();
        IAPStoreData.starRequirements[IAPItemID.iap_level_Hard] = 5;
        IAPStoreData.starRequirements[IAPItemID.iap_level_Kids] = 2;
        var unlocked = new List<IAPItemID>();
        Action<IAPItemID> onUnlock = id => unlocked.Add(id);
        Store.ItemUnlockedWithStars += onUnlock;
        try
        {
            var hardButton = new GameObject("Hard").AddComponent<ShowElementWithIAPAndStars>();
            hardButton.itemID = IAPItemID.iap_level_Hard;
            hardButton.stateWithIAP = true;
            hardButton.gameObject.SetActive(false);
            var kidsButton = new GameObject("Kids").AddComponent<ShowElementWithIAPAndStars>();
            kidsButton.itemID = IAPItemID.iap_level_Kids;
            kidsButton.stateWithIAP = true;
            foreach (int gained in new[] { 3, 3, 1 })
                Store.SetCurencyStarCount(Store.GetCurencyStarCount() + gained);
            Assert.Equal(new[] { IAPItemID.iap_level_Kids, IAPItemID.iap_level_Hard }, unlocked);
            Assert.True(hardButton.gameObject.activeSelf);
            Assert.True(kidsButton.gameObject.activeSelf);
        }
        finally
        {
            Store.ItemUnlockedWithStars -= onUnlock;
            IAPStoreData.starRequirements.Remove(IAPItemID.iap_level_Hard);
            IAPStoreData.starRequirements.Remove(IAPItemID.iap_level_Kids);
        }
    }
}
