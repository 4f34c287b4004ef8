// The start: plays the engine's part. It opens the loading scene with the object that scene holds,
// runs frames until start-up has finished and the menu scene is loaded, builds the menu scene's
// objects when it loads, and prints what the game logs along the way.
using System;
using ParkingGame.Scoring;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main()
    {
        EngineHost.Reset();
        SceneManager.SetStartScene(UnitySceneManager.LoadingSceneName);
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            Console.WriteLine("Scene loaded: " + scene.name);
            if (scene.name == UnitySceneManager.MenuSceneName)
            {
                new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
                new GameObject("Levels", typeof(MenuWindow));
            }
        };
        ApplicationInitialization.InitializedEvent += () => Console.WriteLine("Start-up finished");

        new GameObject("ApplicationInitialization", typeof(ApplicationInitialization));
        bool reached = EngineHost.RunUntil(() => ApplicationInitialization.IsInitialized && UnitySceneManager.CurrentSceneEquals(UnitySceneManager.MenuSceneName));
        EngineHost.RunFrames(2);

        MenuManager.Instance.OpenMenu("Levels");
        Console.WriteLine("Menu open: " + MenuManager.Instance.CurrentMenu.name);
        foreach (LevelScoreData level in LevelScoreDataManager.Instance.LoadModeScores(GameMode.Parking, GameDifficulty.Normal, VehicleType.Car0))
        {
            Console.WriteLine("  " + level.LevelName + ": " + level.LevelState);
        }
        Console.WriteLine(reached ? "The game reached the menu." : "The game did not reach the menu.");
        return reached ? 0 : 1;
    }
}
