/*
 * Decides when ad icon spots placed in scenes are reported to the plugin layer as screen positions
 * with a pixel size, and when they are withdrawn. Placements register themselves by variant. Menu
 * open and close events, scene loads, store purchase events and rate-prompt events then change
 * per-variant visibility flags and a popup nesting counter. Showing converts a placement's world
 * position and bounds to screen pixels and registers them with PluginManager. Hiding unregisters
 * by the stored pixel position. The constructor subscribes to store and rate events, but menu and
 * scene events are only handled after InitIcons is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Gameplay.Level;
using ParkingGame.GameConfiguration;
using ParkingGame.Scoring;
using ParkingGame.Gameplay;
using Settings;
using UnityEngine;

public class AdvertIconManager
{
    /// <summary>
    /// Placements grouped by variant, re-sorted by ascending priority after each registration.
    /// </summary>
    Dictionary<IconPlacementVariant, List<AdvertIconPlacement>> iconPlacements;
    /// <summary>
    /// True while the menu hosting a variant is open, even when a popup currently hides its icons;
    /// popup closes rely on this to know what to restore. Cleared on scene load.
    /// </summary>
    Dictionary<IconPlacementVariant, bool> variantState;
    /// <summary>
    /// Nesting depth of open hiding popups: icons are hidden only on the 0 to 1 step and shown
    /// again only on the 1 to 0 step.
    /// </summary>
    int hidePopupCounter;
    /// <summary>
    /// Set when a purchase start hid the icons, so the purchase result restores them once and a
    /// second start does not count as another popup.
    /// </summary>
    bool hidenByStore=false;
    /// <summary>
    /// Matched against MenuWindow.name; opening any of these hides every visible variant.
    /// </summary>
    private List<string> hideIconsMenus;

    /// <summary>
    /// Links menu names to variants; a null scene name matches in any scene.
    /// </summary>
    List<MenuVariantData> menuVariants;

    private static AdvertIconManager instance;

    public class MenuVariantData
    {
        public string menuName;
        public IconPlacementVariant variant;
        public string sceneName;

        public MenuVariantData(string menuName, IconPlacementVariant variant, string sceneName)
        {
            this.menuName = menuName;
            this.variant = variant;
            this.sceneName = sceneName;
        }
    }

    private AdvertIconManager()
    {
        iconPlacements = new Dictionary<IconPlacementVariant, List<AdvertIconPlacement>>();
        variantState = new Dictionary<IconPlacementVariant, bool>();

        hideIconsMenus = new List<string>();
        hideIconsMenus.Add("SkipLevel");
        hideIconsMenus.Add("UnlockLevel");
        hideIconsMenus.Add("Settings");
        hideIconsMenus.Add("VideoAdCanceledMenu");
        hideIconsMenus.Add("VideoAdNotAvailableMenu");
        hideIconsMenus.Add("CongratulationsMenu");
        hideIconsMenus.Add("CloudInfo");
        hideIconsMenus.Add("DailyReward");
        
        menuVariants = new List<MenuVariantData>();
        menuVariants.Add(new MenuVariantData("Play", IconPlacementVariant.MenuScenePlayMenu, UnitySceneManager.MenuSceneName));
        menuVariants.Add(new MenuVariantData("Levels", IconPlacementVariant.CommonSceneLevelsMenu, null));
        menuVariants.Add(new MenuVariantData("EndGameMenu", IconPlacementVariant.GameSceneEndGameMenu, UnitySceneManager.GameSceneName));
        menuVariants.Add(new MenuVariantData("Garage", IconPlacementVariant.MenuSceneGarageMenu, UnitySceneManager.MenuSceneName));
        menuVariants.Add(new MenuVariantData("CongratulationsMenu", IconPlacementVariant.GameSceneEndGameMenu, UnitySceneManager.GameSceneName));

        // A purchase start is treated like opening a popup, and either purchase outcome like
        // closing it.
        IAP.StoreManager.Instance.InAppPurchuaseStarted += HandleInAppPurchuaseStarted;
        IAP.StoreManager.Instance.InAppPurchuaseStoreKitStarted += HandleInAppPurchuaseStarted;

        IAP.StoreManager.Instance.InAppPurchuaseSuccess += RestoreIconsOnFinishedPurchase;
        IAP.StoreManager.Instance.InAppPurchuaseFail += RestoreIconsOnFinishedPurchase;

        PluginManager.RateThisAppWasOpenEvent += HandleRateThisAppOpenEvent;
        PluginManager.RateThisAppSuccessEvent += HandleRateThisAppSuccessEvent;
        PluginManager.RateThisAppFailEvent += HandleRateThisAppFailEvent;
    }

    /// <summary>
    /// Acts only if the start handler hid the icons; if a hiding menu is open, that menu's close
    /// handles restoring.
    /// </summary>
    void RestoreIconsOnFinishedPurchase(string item)
    {
        if (hidenByStore && !IsHideMenuOpen())
        {
            CoroutineHost.HostCoroutine(WaitAndRestoreIcons());
        }
    }

    private IEnumerator WaitAndRestoreIcons()
    {
        // Waits one frame through the coroutine host before clearing the flag and closing the
        // popup level.
        yield return 0;

        hidenByStore = false;
        TryShowIconsOnClosePopup();
    }

    void HandleInAppPurchuaseStarted(string obj)
    {
        // If a hiding menu is already open, the counter is not raised and hidenByStore stays
        // false, so the later purchase result does not lower it either.
        if (!hidenByStore && !IsHideMenuOpen())
        {
            hidenByStore = true;
            TryHideIconsOnOpenPopup();
        }
    }

    /// <summary>
    /// Menus that GetMenu does not find are skipped; the first listed menu in the Open state
    /// returns true.
    /// </summary>
    bool IsHideMenuOpen()
    {
        for (int i = 0; i < hideIconsMenus.Count; i++)
        {
            var menu = MenuManager.Instance.GetMenu(hideIconsMenus[i]);
            if (menu != null && menu.CurrentMenuState == MenuWindow.MenuState.Open)
            {
                return true;
            }
        }

        return false;
    }

    public static AdvertIconManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new AdvertIconManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Replays the current menu as opened, so a menu that was already open before this call still
    /// gets its variant flagged.
    /// </summary>
    public void InitIcons()
    {
        MenuManager.Instance.MenuOpened += HandleMenuOpened;
        MenuManager.Instance.MenuOpen += HandleMenuOpen;

        if (MenuManager.Instance.CurrentMenu != null)
        {
            HandleMenuOpened(MenuManager.Instance.CurrentMenu);
        }

        MenuManager.Instance.MenuClose += HandleMenuClose;
        MenuManager.Instance.MenuClosed += HandleMenuClosed;
        
        UnitySceneManager.LoadSceneStarted += HandleLoadSceneStarted;
    }

    /// <summary>
    /// With a GameManager present, availability depends on the failed-level count; without one, on
    /// the passed-level count. Both cases also need the CacheTitle functionality enabled.
    /// </summary>
    public bool IconsAvailable()
    {
        if (GameManager.Instance != null)
        {
            if (FailedMoreLevelsThanDefinedInConfig())
            {
                return PluginManager.IsFunctionalityEnable(PMFunctionality.CacheTitle);
            }

            return false;
        }
        else
        {
            if (PassedMoreLevelsThanDefinedInConfig())
            {
                return PluginManager.IsFunctionalityEnable(PMFunctionality.CacheTitle);
            }

            return false;
        }
    }

    /// <summary>
    /// Opening the rate prompt counts as one popup level, and its success or failure closes that
    /// level.
    /// </summary>
    void HandleRateThisAppOpenEvent()
    {
        TryHideIconsOnOpenPopup();
    }

    void HandleRateThisAppFailEvent()
    {
        TryShowIconsOnClosePopup();
    }

    void HandleRateThisAppSuccessEvent()
    {
        TryShowIconsOnClosePopup();
    }

    /// <summary>
    /// Only popup hiding reacts to MenuOpen; per-menu variant showing waits for MenuOpened.
    /// </summary>
    void HandleMenuOpen(MenuWindow menu)
    {
        if (hideIconsMenus.Contains(menu.name))
        {
            TryHideIconsOnOpenPopup();
        }
    }

    void HandleMenuClosed(MenuWindow menu)
    {
        if (hideIconsMenus.Contains(menu.name))
        {
            TryShowIconsOnClosePopup();
        }
    }

    /// <summary>
    /// Every entry whose scene matches is tried, but only entries whose menuName equals this menu's
    /// name act. For example, "EndGameMenu" opening in the game scene flags GameSceneEndGameMenu.
    /// </summary>
    void HandleMenuOpened(MenuWindow menu)
    {
        for (int i = 0; i < menuVariants.Count; i++)
        {
            if (menuVariants[i].sceneName == null || UnitySceneManager.CurrentSceneEquals(menuVariants[i].sceneName))
            {
                TryShowIconsOnMenu(menu, menuVariants[i].menuName, menuVariants[i].variant);
            }
        }
    }

    void HandleMenuClose(MenuWindow menu)
    {
        for (int i = 0; i < menuVariants.Count; i++)
        {
            if (menuVariants[i].sceneName == null || UnitySceneManager.CurrentSceneEquals(menuVariants[i].sceneName))
            {
                TryHideIconsOnMenu(menu, menuVariants[i].menuName, menuVariants[i].variant);
            }
        }
    }

    /// <summary>
    /// The variant is flagged even with no placements yet, so placements that register later are
    /// shown at once by RegisterClient.
    /// </summary>
    void TryShowIconsOnMenu(MenuWindow menu, string menuName, IconPlacementVariant placementVariant)
    {
        if (menu.name == menuName)
        {
            variantState[placementVariant] = true;
            if (iconPlacements.ContainsKey(placementVariant))
            {
                ShowIcons(placementVariant);
            }
        }
    }
    
    /// <summary>
    /// Example: with two popups open the counter is 2. The first close shows nothing and lowers it
    /// to 1; the second close shows the flagged variants and lowers it to 0. If no variant is
    /// flagged with placements, the counter is left alone.
    /// </summary>
    void TryShowIconsOnClosePopup()
    {
        bool visibilityChanged = false;
        foreach (IconPlacementVariant placementVariant in Enum.GetValues(typeof(IconPlacementVariant)))
        {
            bool iconVisible;
            if (variantState.TryGetValue(placementVariant, out iconVisible) && iconVisible && iconPlacements.ContainsKey(placementVariant))
            {
                visibilityChanged = true;
                if (hidePopupCounter == 1)
                {
                    ShowIcons(placementVariant);
                }
            }
        }

        // The greater-than-zero guard keeps a close without a matching open from driving the
        // counter negative.
        if (visibilityChanged && hidePopupCounter > 0)
        {
            hidePopupCounter--;
        }
    }
    
    void TryHideIconsOnMenu(MenuWindow menu, string menuName, IconPlacementVariant placementVariant)
    {
        if (menu.name == menuName)
        {
            // Clearing the flag keeps a later popup close from restoring icons for a menu that is
            // no longer open.
            variantState[placementVariant] = false;
            if (iconPlacements.ContainsKey(placementVariant))
            {
                HideIcons(placementVariant, 0);
            }
        }
    }

    /// <summary>
    /// Example: the first popup finds the counter at 0, hides the icons and raises it to 1. A
    /// second popup raises it to 2 without hiding again. Nothing counts unless some variant is
    /// flagged and has placements.
    /// </summary>
    void TryHideIconsOnOpenPopup()
    {
        bool visibilityChanged = false;
        foreach (IconPlacementVariant placementVariant in Enum.GetValues(typeof(IconPlacementVariant)))
        {
            bool iconVisible;
            if (variantState.TryGetValue(placementVariant, out iconVisible) && iconVisible && iconPlacements.ContainsKey(placementVariant))
            {
                visibilityChanged = true;
                if (hidePopupCounter == 0)
                {
                    HideIcons(placementVariant, 0);
                }
            }
        }

        if (visibilityChanged)
        {
            hidePopupCounter++;
        }
    }

    /// <summary>
    /// A scene load drops all visibility and popup state. Placements stay listed until their own
    /// OnDestroy calls RemoveClient.
    /// </summary>
    void HandleLoadSceneStarted(string obj)
    {
        HideAllIcons(0);
        variantState.Clear();
        hidePopupCounter = 0;
        hidenByStore = false;
    }

    /// <summary>
    /// Creates the variant's list on first use, shows the placement immediately if its variant is
    /// flagged, no hiding popup is open and the level gate of ShowIcons passes, then sorts.
    /// List.Sort does not keep the order of equal priorities.
    /// </summary>
    public void RegisterClient(AdvertIconPlacement placement)
    {
        List<AdvertIconPlacement> iconPlacementList;

        if (!iconPlacements.TryGetValue(placement.iconVariant, out iconPlacementList))
        {
            iconPlacementList = new List<AdvertIconPlacement>();
            iconPlacements[placement.iconVariant] = iconPlacementList;
        }

        iconPlacementList.Add(placement);

        bool iconVisible;
        if (variantState.TryGetValue(placement.iconVariant, out iconVisible) && iconVisible && hidePopupCounter == 0
            && (GameManager.Instance != null ? FailedMoreLevelsThanDefinedInConfig() : PassedMoreLevelsThanDefinedInConfig()))
        {
            ShowIcon(placement);
        }

        iconPlacementList.Sort((a, b) => a.priority.CompareTo(b.priority));
    }

    public void RemoveClient(AdvertIconPlacement placement)
    {
        List<AdvertIconPlacement> iconPlacementList;
        if (iconPlacements.TryGetValue(placement.iconVariant, out iconPlacementList))
        {
            // The dictionary key is kept after the list empties, so HasIconVarian and ContainsKey
            // checks still see the variant.
            if (iconPlacementList.Contains(placement))
            {
                HideIcon(placement, 0);
                iconPlacementList.Remove(placement);
            }

            if (iconPlacementList.Count == 0)
            {
                HideIcon(placement, 0);
                iconPlacementList.Remove(placement);
            }
        }
    }

    /// <summary>
    /// Counts levels of the first mode in GameModeOrder, for the current difficulty and that mode's
    /// vehicle type, that are not Locked and have at least one star. For example, 3 such levels
    /// against a remote value of 5 gives false; with the default of 0, any count passes.
    /// </summary>
    private bool PassedMoreLevelsThanDefinedInConfig()
    {
        int passedLevels = 0;

        foreach (var gameModeConfig in GameConfigDataManager.Instance.Config.ModeConfigs)
        {
            if (gameModeConfig.Key == GameConfigDataManager.Instance.Config.GameModeOrder[0])
            {
                List<LevelScoreData> levelStars =
                    LevelScoreDataManager.Instance.LoadModeScores(gameModeConfig.Key,
                        GameSettings.Instance.levelSettings.GameDifficulty, gameModeConfig.Value.VehicleType);

                if (levelStars != null)
                {
                    foreach (LevelScoreData scoreData in levelStars)
                    {
                        if (scoreData.LevelState != LevelState.Locked && scoreData.StarCount > 0)
                        {
                            passedLevels++;
                        }
                    }
                }
            }
        }

        if (passedLevels >= PluginManagerUtil.GetRemoteParameterInt("LEVEL_PASSED_TO_SHOW_CP", 0))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Compares the game's failed-level counter with a remote value defaulting to 5: 4 failures
    /// give false, 5 give true.
    /// </summary>
    private bool FailedMoreLevelsThanDefinedInConfig()
    {
        if (GameManager.Instance.getLevelFailedCounter() >=
            PluginManagerUtil.GetRemoteParameterInt("LEVEL_FAILED_TO_SHOW_CP", 5))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same scene-dependent level gate as IconsAvailable but does not check the
    /// functionality flag. The variant flag is not changed here.
    /// </summary>
    public void ShowIcons(IconPlacementVariant placementVariant)
    {
        if (GameManager.Instance != null)
        {
            if (FailedMoreLevelsThanDefinedInConfig())
            {
                Debug.LogError("++++++++++ "+ placementVariant);
                List<AdvertIconPlacement> iconPlacementList;
                if (iconPlacements.TryGetValue(placementVariant, out iconPlacementList))
                {
                    for (int i = 0; i < iconPlacementList.Count; i++)
                    {
                        ShowIcon(iconPlacementList[i]);
                    }
                }
            }
        }
        else
        {
            if (PassedMoreLevelsThanDefinedInConfig())
            {
                List<AdvertIconPlacement> iconPlacementList;
                if (iconPlacements.TryGetValue(placementVariant, out iconPlacementList))
                {
                    for (int i = 0; i < iconPlacementList.Count; i++)
                    {
                        ShowIcon(iconPlacementList[i]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Projects the world position through PlacementManager's camera and truncates it to whole
    /// pixels. These stored values are also what HideIcon unregisters by, so they must match
    /// between show and hide.
    /// </summary>
    void ShowIcon(AdvertIconPlacement iconPlacement)
    {
        Vector2 iconScreenPos = PlacementManager.Instance.Cam.WorldToScreenPoint(iconPlacement.transform.position);
        iconPlacement.PositionX = (int)iconScreenPos.x;
        iconPlacement.PositionY = (int)iconScreenPos.y;

        int iconScreenSize = CalculateIconScreenSize(iconPlacement);

        PluginManager.RegisterInteractiveIconPlace(iconPlacement.PositionX, iconPlacement.PositionY, iconScreenSize);
    }

    public void HideIcons(IconPlacementVariant placementVariant, float hideAnimationTime)
    {
        List<AdvertIconPlacement> iconPlacementList;
        if (iconPlacements.TryGetValue(placementVariant, out iconPlacementList))
        {
            for (int i = 0; i < iconPlacementList.Count; i++)
            {
                HideIcon(iconPlacementList[i], hideAnimationTime);
            }
        }
    }
	
    /// <summary>
    /// Unregisters at the last stored pixel position; a placement never shown still has the default
    /// 0, 0.
    /// </summary>
    void HideIcon(AdvertIconPlacement iconPlacement, float hideAnimationTime)
    {
        PluginManager.UnregisterInteractiveIconPlace(iconPlacement.PositionX, iconPlacement.PositionY, hideAnimationTime);
    }
	
    /// <summary>
    /// The keys are copied first because assigning through the indexer while enumerating a
    /// Dictionary's Keys invalidates the enumerator.
    /// </summary>
    public void HideAllIcons(float hideAnimationTime)
    {
        foreach (KeyValuePair<IconPlacementVariant, List<AdvertIconPlacement>> kvp in iconPlacements)
        {
            for (int i = 0; i < kvp.Value.Count; i++)
            {
                PluginManager.UnregisterInteractiveIconPlace(kvp.Value[i].PositionX, kvp.Value[i].PositionY, hideAnimationTime);
            }
        }

        List<IconPlacementVariant> keysList = new List<IconPlacementVariant>(variantState.Keys);
        foreach (IconPlacementVariant key in keysList)
        {
            variantState[key] = false;
        }
    }

    /// <summary>
    /// extents.y is half the icon height and orthographicSize is half the view height, so their
    /// ratio is the icon's share of the screen height. For example, extents 1, size 5 and a
    /// 1080-pixel screen give 0.2 × 1080 = 216 pixels.
    /// </summary>
    private int CalculateIconScreenSize(AdvertIconPlacement iconPlacement)
    {
        float height = PlacementManager.Instance.Cam.orthographicSize;
        float iconHeight = iconPlacement.Bounds.extents.y;

        float camScreenRatio = iconHeight / height;

        int screenCalculatedSize = (int)(Screen.height * camScreenRatio);

        return screenCalculatedSize;
    }

    public int GetVariantIconCount(IconPlacementVariant variant)
    {
        List<AdvertIconPlacement> iconPlacementList;
        if (iconPlacements.TryGetValue(variant, out iconPlacementList))
        {
            return iconPlacementList.Count;
        }

        return 0;
    }

    public bool HasIconVarian(IconPlacementVariant variant)
    {
        return iconPlacements.ContainsKey(variant);
    }

    /// <summary>
    /// All always matches; otherwise the screen aspect ratio picks one variant. For example,
    /// 1920/1080 ≈ 1.78 selects Aspect_16x9, and 1024/768 ≈ 1.33 selects Aspect_4x3.
    /// </summary>
    public bool ScreenVariantMatch(AdIconScreenVariant iconScreenVariant)
    {
        if (iconScreenVariant == AdIconScreenVariant.All)
        {
            return true;
        }
        else
        {
            float aspectRatio = PlacementManager.ScreenWidth / PlacementManager.ScreenHeight;
            if (aspectRatio >= 1.7277777f)
            {
                return iconScreenVariant == AdIconScreenVariant.Aspect_16x9;
            }
            else
            {
                return iconScreenVariant == AdIconScreenVariant.Aspect_4x3;
            }
        }
    }
}
