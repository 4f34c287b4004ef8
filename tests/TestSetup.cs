using ParkingGame.Scoring;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one world per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts each test on an empty world: no objects, prefs or saved files, and no cached scores or shop data.</summary>
public static class Game
{
    public static void Reset()
    {
        EngineHost.Reset();
        UnityEngine.SceneManagement.SceneManager.SetStartScene(UnitySceneManager.MenuSceneName);
        LevelScoreDataManager.Instance.ClearScoresCache();
        IAP.StoreManager.Instance.LoadStoreData();
        Settings.GameSettings.Instance.levelSettings.GameMode = GameMode.Parking;
        Settings.GameSettings.Instance.levelSettings.GameDifficulty = GameDifficulty.Normal;
        Settings.GameSettings.Instance.levelSettings.VehicleType = VehicleType.Car0;
        Settings.GameSettings.Instance.levelSettings.LevelName = "level1";
    }
}
