/*
 * Covers start-up order, ad icon registration, analytics events, and elements that follow sign-in
 * and video ad availability. StartGame points the scene manager at the loading scene, zeroes the
 * counter and subscribes CountInitialized to InitializedEvent after first removing it, so the
 * handler is attached once across tests and initialized counts only the current test's events.
 * Tests set NativeDataStorage.SyncFrames and PluginManager.StartFrames to fix how many frames each
 * start-up step takes, then step the engine and check what has finished at each point.
 */
using System.Linq;
using IAP;
using ParkingGame.Gameplay;
using UnityEngine;
using UnityEngine.SceneManagement;
using ValtaRo.SDK;
using Xunit;

public class StartupTests
{
    /// <summary>
    /// Counts InitializedEvent raisings since the last StartGame; the tests expect exactly 1.
    /// </summary>
    static int initialized;

    static void StartGame()
    {
        SceneManager.SetStartScene(UnitySceneManager.LoadingSceneName);
        initialized = 0;
        ApplicationInitialization.InitializedEvent -= CountInitialized;
        ApplicationInitialization.InitializedEvent += CountInitialized;
        new GameObject("ApplicationInitialization", typeof(ApplicationInitialization));
    }

    static void CountInitialized() { initialized++; }

    /// <summary>
    /// Storage finishes after 3 frames and the plugin manager after 10. At frame 6 storage is
    /// Complete but initialisation is still waiting, and it finishes within 10 more frames, raising
    /// the event once. One further frame makes the menu scene current.
    /// </summary>
    [Fact]
    public void StartUpWaitsForStorageAndPluginManagerThenLoadsTheMenu()
    {
        Game.Reset();
        NativeDataStorage.SyncFrames = 3;
        PluginManager.StartFrames = 10;
        StartGame();
        EngineHost.RunFrames(6);
        Assert.Equal(NativeDataStorage.SystemState.Complete, NativeDataStorage.State);
        Assert.False(ApplicationInitialization.IsInitialized);
        Assert.True(EngineHost.RunUntil(() => ApplicationInitialization.IsInitialized, 10));
        Assert.Equal(1, initialized);
        EngineHost.Frame();
        Assert.True(UnitySceneManager.CurrentSceneEquals(UnitySceneManager.MenuSceneName));
    }

    /// <summary>
    /// Storage takes 8 frames and ends with NoConnection. At frame 4 the plugin manager is ready
    /// but initialisation is still waiting. Once storage ends in Error, start-up still completes
    /// and raises the event once.
    /// </summary>
    [Fact]
    public void StartUpContinuesAfterAStorageError()
    {
        Game.Reset();
        NativeDataStorage.SyncFrames = 8;
        NativeDataStorage.SyncError = NativeDataStorage.ErrorType.NoConnection;
        StartGame();
        EngineHost.RunFrames(4);
        Assert.True(PluginManager.IsReady);
        Assert.False(ApplicationInitialization.IsInitialized);
        Assert.True(EngineHost.RunUntil(() => ApplicationInitialization.IsInitialized, 10));
        Assert.Equal(NativeDataStorage.SystemState.Error, NativeDataStorage.State);
        Assert.Equal(1, initialized);
    }

    /// <summary>
    /// The placement registers its spot with the plugin manager only while the levels menu is open.
    /// Its 1 by 1 bounds at the origin are reported as the tuple (640, 360, 72), and the entry is
    /// removed again when the menu closes.
    /// </summary>
    [Fact]
    public void AdIconIsRegisteredWhileItsMenuIsOpen()
    {
        Game.Reset();
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        AdvertIconManager.Instance.InitIcons();
        new GameObject("Levels", typeof(MenuWindow));
        GameObject spot = new GameObject("Icon", typeof(DrawBounds), typeof(AdvertIconPlacement));
        spot.GetComponent<DrawBounds>().bounds = new Bounds(Vector3.zero, Vector3.one);
        spot.GetComponent<AdvertIconPlacement>().iconVariant = IconPlacementVariant.CommonSceneLevelsMenu;
        EngineHost.Frame();
        Assert.Empty(PluginManager.InteractiveIconPlaces);

        MenuManager.Instance.OpenMenu("Levels");
        Assert.Equal((640f, 360f, 72f), PluginManager.InteractiveIconPlaces.Single());
        MenuManager.Instance.CloseMenu("Levels");
        Assert.Empty(PluginManager.InteractiveIconPlaces);
    }

    /// <summary>
    /// Opening a popup menu over the levels menu withdraws the registered icon, and closing it
    /// brings the icon back. A native store popup raised by a purchase attempt does the same until
    /// it is accepted.
    /// </summary>
    [Fact]
    public void AHidingPopupTakesTheIconsAwayUntilItCloses()
    {
        Game.Reset();
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        AdvertIconManager.Instance.InitIcons();
        new GameObject("Levels", typeof(MenuWindow));
        new GameObject("Settings", typeof(MenuWindow)).GetComponent<MenuWindow>().isPopup = true;
        new GameObject("Icon", typeof(DrawBounds), typeof(AdvertIconPlacement));
        EngineHost.Frame();
        MenuManager.Instance.OpenMenu("Levels");
        Assert.Single(PluginManager.InteractiveIconPlaces);

        MenuManager.Instance.OpenMenu("Settings");
        Assert.Empty(PluginManager.InteractiveIconPlaces);
        MenuManager.Instance.CloseMenu("Settings");
        Assert.Single(PluginManager.InteractiveIconPlaces);

        StoreManager.Instance.TryPurchuase(IAPItemID.iap_no_ads);
        Assert.True(EngineHost.RunUntil(() => PluginManager.CurrentPopup != null, 10));
        Assert.Empty(PluginManager.InteractiveIconPlaces);
        StoreTests.AcceptPopups();
        Assert.Single(PluginManager.InteractiveIconPlaces);
    }

    /// <summary>
    /// For CarWash level2, the CRASHED event carries GameMode, a Level value and the joined
    /// GameMode_Level key, and a STARTED event is logged as well.
    /// </summary>
    [Fact]
    public void EndOfALevelIsLoggedWithItsParameters()
    {
        Game.Reset();
        Settings.GameSettings.Instance.levelSettings.GameMode = GameMode.CarWash;
        Settings.GameSettings.Instance.levelSettings.LevelName = "level2";
        PluginAgents.StatsTrackingController.Instance.Init();
        new GameObject("Recorder", typeof(GameStateRecorder));
        GameManager game = new GameObject("Game", typeof(GameManager)).GetComponent<GameManager>();
        EngineHost.Frame();
        game.StartGame();
        game.FinishGame(GameResult.Failed);

        var crashed = PluginManager.LoggedEvents.Last(e => e.name == "CRASHED");
        Assert.Equal("CarWash", crashed.parameters["GameMode"]);
        Assert.Equal("5", crashed.parameters["Level"]);
        Assert.Equal("CarWash_level2", crashed.parameters["GameMode_Level"]);
        Assert.Contains(PluginManager.LoggedEvents, e => e.name == "STARTED");

        // Passed, then left for another level: the passed level is not reported as skipped.
        game.RestartGame();
        game.StartGame();
        game.FinishGame(GameResult.Complete);
        // The level name changes before LoadLevel, so the load counts as leaving the passed level2
        // for another level.
        Settings.GameSettings.Instance.levelSettings.LevelName = "level1";
        game.LoadLevel();
        Assert.Contains(PluginManager.LoggedEvents, e => e.name == "TRIES_FINISHED_LEVEL");
        Assert.DoesNotContain(PluginManager.LoggedEvents, e => e.name == "TRIES_SKIPPED_LEVEL");
    }

    /// <summary>
    /// With AB_TEST_VARIANT set to 1 before the tracker is initialised, a level unlocked while the
    /// levels menu is open is logged as VarA_VIDEO_AD_UNLOCK, with no game played.
    /// </summary>
    [Fact]
    public void AnUnlockInTheLevelsMenuIsLoggedUnderTheTestVariantBeforeAnyGame()
    {
        Game.Reset();
        PluginManager.RemoteParameters["AB_TEST_VARIANT"] = "1";
        PluginAgents.StatsTrackingController.Instance.Init();
        new GameObject("Levels", typeof(MenuWindow));
        EngineHost.Frame();
        MenuManager.Instance.OpenMenu("Levels");
        ParkingGame.Scoring.LevelScoreDataManager.Instance.SaveLevelScore(GameMode.Parking, GameDifficulty.Normal, VehicleType.Car0, 0, 80f);
        Assert.Contains(PluginManager.LoggedEvents, e => e.name == "VarA_VIDEO_AD_UNLOCK");
    }

    /// <summary>
    /// The platform reports a signed-in player before start-up. Once start-up has finished the
    /// player is authenticated, and the element set to show only without Game Center is hidden.
    /// </summary>
    [Fact]
    public void TheGameCenterElementFollowsASignedInPlayer()
    {
        Game.Reset();
        PM.Social.SocialPlatform.PlayerSignedIn = true;
        GameObject noLeaderboards = new GameObject("NoLeaderboards");
        noLeaderboards.AddComponent<ShowElementWithGameCenterAvailable>().stateWithGameCenter = false;
        Assert.True(EngineHost.RunUntil(() => ApplicationInitialization.IsInitialized, 10));
        Assert.True(PM.Social.SocialPlatform.IsAuthenticated);
        Assert.False(noLeaderboards.activeSelf);
    }

    /// <summary>
    /// After start-up the element is hidden. It shows once both variants are available, stays shown
    /// when CURRENCY goes off, and hides only when CRASH goes off, so its state tracks CRASH.
    /// </summary>
    [Fact]
    public void AVideoElementFollowsOnlyItsOwnAdVariant()
    {
        Game.Reset();
        GameObject watchVideo = new GameObject("WatchVideo");
        watchVideo.SetActive(false);
        watchVideo.AddComponent<ShowElementWithVideoAdAvailable>().stateWithVideoAdSupport = true;
        watchVideo.SetActive(true);
        Assert.True(EngineHost.RunUntil(() => ApplicationInitialization.IsInitialized, 10));
        Assert.False(watchVideo.activeSelf);

        VideoAdRequest.SetVideoAdAvailable(VideoAdRequest.VideoAdVariant.CURRENCY, true);
        VideoAdRequest.SetVideoAdAvailable(VideoAdRequest.VideoAdVariant.CRASH, true);
        Assert.True(watchVideo.activeSelf);
        VideoAdRequest.SetVideoAdAvailable(VideoAdRequest.VideoAdVariant.CURRENCY, false);
        Assert.True(watchVideo.activeSelf);
        VideoAdRequest.SetVideoAdAvailable(VideoAdRequest.VideoAdVariant.CRASH, false);
        Assert.False(watchVideo.activeSelf);
    }
}
