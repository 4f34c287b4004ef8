/*
 * Scene and level loading on top of the engine's scene manager, and the level helpers of the
 * menus: the highlighted mission and the unlock menu for a locked level.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class UnitySceneManager
{
    public const string LoadingSceneName = "Loading";
    public const string MenuSceneName = "Menu";
    public const string GameSceneName = "Game";

    /// <summary>Raised with the scene's name before a scene load starts.</summary>
    public static event Action<string> LoadSceneStarted;

    public static string CurrentSceneName { get; private set; }

    public static void InitScenes()
    {
        CurrentSceneName = SceneManager.GetActiveScene().name;
        SceneManager.sceneLoaded -= HandleSceneLoaded;
        SceneManager.sceneLoaded += HandleSceneLoaded;
    }

    private static void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        CurrentSceneName = scene.name;
    }

    public static bool CurrentSceneEquals(string sceneName)
    {
        return SceneManager.GetActiveScene().name == sceneName;
    }

    public static void LoadUnityScene(string sceneName)
    {
        if (LoadSceneStarted != null) LoadSceneStarted(sceneName);
        SceneManager.LoadScene(sceneName);
    }
}

public interface ILevelButton
{
    void LoadLevel();
}

public enum missionButtonState { unlocked, unlockedDrivenBronze, unlockedDrivenSilver, unlockedDrivenGold, unlockedSelected }

namespace ParkingGame.Levels
{
    public static class LevelLoader
    {
        public static void LoadLevel(string sceneName)
        {
            UnitySceneManager.LoadUnityScene(sceneName);
        }
    }

    public class MissionsManager
    {
        private static MissionsManager singleton;
        public static MissionsManager instance { get { return singleton ?? (singleton = new MissionsManager()); } }

        public string CurrentHighlightMission { get; private set; }

        public void SetCurrentHighlightMission(string levelName)
        {
            CurrentHighlightMission = levelName;
        }
    }

    /// <summary>The menu that offers a locked level; LevelID is the level it was opened for.</summary>
    public class UnlockLevel : MonoBehaviour
    {
        public static UnlockLevel Instance { get; private set; }

        public string menuName = "UnlockLevel";

        public int LevelID { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void OpenMenu(int levelID)
        {
            LevelID = levelID;
            MenuManager.Instance.OpenMenu(menuName);
        }
    }
}
