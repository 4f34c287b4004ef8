/*
 * The game's agents over the plug-in layer that start-up initialises: ads and video ads, device
 * performance, social and the small agents whose only call is their Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Banner and more-games ads; no ads are shown once they are bought away.</summary>
public static class AdManager
{
    public static event Action MoreGamesOpen;

    public static bool BannerVisible { get; private set; }

    public static void InitStatic()
    {
        BannerVisible = false;
    }

    public static void Init()
    {
        ShowProperBannerIfPossible();
    }

    /// <summary>True while ads are shown, that is until no-ads or deluxe has been bought.</summary>
    public static bool ShowAdsCheck()
    {
        return !IAP.StoreManager.Instance.ItemOrDependenciesPurchaseCheck(IAP.IAPItemID.iap_no_ads);
    }

    public static void HideBanner()
    {
        BannerVisible = false;
    }

    public static void ShowProperBannerIfPossible()
    {
        BannerVisible = ShowAdsCheck();
    }

    /// <summary>The more-games page is offered when the remote config switches it on.</summary>
    public static bool IsMoreGamesAvailable()
    {
        return PluginManagerUtil.GetRemoteParameterInt("MORE_GAMES_ENABLED", 0) == 1;
    }

    public static void OpenMoreGames()
    {
        if (MoreGamesOpen != null) MoreGamesOpen();
    }
}

/// <summary>Rewarded video ads per variant; the ad network reports availability and each cycle's end.</summary>
public static class VideoAdRequest
{
    public enum VideoAdVariant { CRASH, CURRENCY, SKIP_LEVEL }

    public static event Action<bool, VideoAdVariant> VideoAdAvailabilityChange;
    public static event Action<VideoAdVariant> VideoAdCycleStarted;
    public static event Action<VideoAdVariant> VideoAdCycleCompleted;
    public static event Action<VideoAdVariant> VideoAdCycleCanceled;
    public static event Action<VideoAdVariant> VideoAdCycleFailed;

    private static readonly HashSet<VideoAdVariant> available = new HashSet<VideoAdVariant>();

    public static void InitVideoAds()
    {
        available.Clear();
    }

    public static bool IsVideoAdAvailable(VideoAdVariant variant)
    {
        return available.Contains(variant);
    }

    /// <summary>Called when the ad network has, or no longer has, a video for the variant.</summary>
    public static void SetVideoAdAvailable(VideoAdVariant variant, bool isAvailable)
    {
        if (isAvailable ? available.Add(variant) : available.Remove(variant))
        {
            if (VideoAdAvailabilityChange != null) VideoAdAvailabilityChange(isAvailable, variant);
        }
    }

    /// <summary>Starts a video cycle; without a video ready it fails at once.</summary>
    public static void RequestVideoAd(VideoAdVariant variant)
    {
        if (VideoAdCycleStarted != null) VideoAdCycleStarted(variant);
        if (!IsVideoAdAvailable(variant) && VideoAdCycleFailed != null)
        {
            VideoAdCycleFailed(variant);
        }
    }
}

/// <summary>Raises the social events the stats log: the share panel and the rate-this-app dialog.</summary>
public static class SocialAgent
{
    public static event Action OpeningSharePanel;
    public static event Action OpeningRateThisApp;

    public static void Init()
    {
        PluginManager.RateThisAppWasOpenEvent -= HandleRateThisAppWasOpen;
        PluginManager.RateThisAppWasOpenEvent += HandleRateThisAppWasOpen;
        PM.Social.SocialPlatform.Authenticate(null);
    }

    private static void HandleRateThisAppWasOpen()
    {
        if (OpeningRateThisApp != null) OpeningRateThisApp();
    }

    public static void OpenSharePanel()
    {
        if (OpeningSharePanel != null) OpeningSharePanel();
    }
}

/// <summary>The IDs of the maker's other apps installed beside this one, from the remote config.</summary>
public class InstalledAppsBase
{
    private static InstalledAppsBase instance;
    public static InstalledAppsBase Instance { get { return instance ?? (instance = new InstalledAppsBase()); } }

    public int AppCount { get; private set; }

    public void InitIDList()
    {
        AppCount = PluginManagerUtil.GetRemoteParameterInt("INSTALLED_APPS_COUNT", 0);
    }
}

public static class CustomPluginAgent
{
    public static void Init()
    {
        Debug.Log("Custom plug-in agent ready");
    }
}

public static class GameStateAgent
{
    public static void Init()
    {
        Debug.Log("Game state agent ready");
    }
}

public class DevGUITools
{
    private static DevGUITools instance;
    public static DevGUITools Instance { get { return instance ?? (instance = new DevGUITools()); } }

    public void Init()
    {
        Debug.Log("Developer tools ready");
    }
}

namespace Performance
{
    public enum DevicePerformanceClass { Low, Medium, High }

    /// <summary>The device's performance class, from its memory and graphics tier.</summary>
    public class DevicePerformance
    {
        private static DevicePerformance instance;
        public static DevicePerformance Instance { get { return instance ?? (instance = new DevicePerformance()); } }

        public event Action PerformanceClassChanged;

        public DevicePerformanceClass PerformanceClass { get; private set; }

        public void InitPerformance()
        {
            PerformanceClass = SystemInfo.systemMemorySize < 1024 ? DevicePerformanceClass.Low
                : SystemInfo.systemMemorySize < 2048 ? DevicePerformanceClass.Medium : DevicePerformanceClass.High;
            if (PerformanceClassChanged != null) PerformanceClassChanged();
        }
    }
}

namespace ParkingGame.Statistics
{
    public class StatisticsManager
    {
        private static StatisticsManager instance;
        public static StatisticsManager Instance { get { return instance ?? (instance = new StatisticsManager()); } }

        public void Init()
        {
            Debug.Log("Statistics ready");
        }
    }
}

namespace ControllerMenuSupport
{
    public static class ControllerMenuSupportAgent
    {
        public static void Init()
        {
            Debug.Log("Controller menu support ready");
        }
    }
}

namespace PluginAgents.ValvitixAsyncMultiplayer
{
    public static class ValvitixAsyncMultiplayerManager
    {
        public static void Init()
        {
            Debug.Log("Async multiplayer ready");
        }
    }
}

namespace BuildVersionInfo
{
    public class BuildVersion
    {
        private static BuildVersion instance;
        public static BuildVersion Instance { get { return instance ?? (instance = new BuildVersion()); } }

        public string Version { get; private set; }

        public void Init()
        {
            Version = Valtanix.Native.PMNativeUtils.GetAppVersion();
        }
    }
}

namespace ExtensionMethods
{
}
