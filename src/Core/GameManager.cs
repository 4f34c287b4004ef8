/*
 * Runs one level in the game scene: reads the level chosen in the level settings, finds the
 * scene's vehicle, times the drive and, when the level ends, keeps the score, stars and the next
 * level's unlock through LevelScoreDataManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IAP;
using ParkingGame.Levels;
using ParkingGame.Scoring;
using ParkingGame.Waypoints;
using UnityEngine;

namespace ParkingGame.Gameplay
{
    public enum GameState { Loading, Ready, Playing, CheckingContinue, EndGameScreen }

    public enum GameResult { None, Complete, Failed }

    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance { get; private set; }

        /// <summary>Raised when a GameManager has started, so listeners can attach to its events.</summary>
        public static event Action InstanceInit;

        public event Action GameStarted;
        public event Action GameRestart;
        public event Action GameNextLevel;
        public event Action GameFinished;
        public event Action EndGameAnimationStarted;
        public event Action LevelLoaded;
        public event Action LevelDataReloaded;
        public event Action VehicleLoaded;

        private static readonly Dictionary<string, int> levelFailedCounters = new Dictionary<string, int>();

        public Vehicle Vehicle { get; private set; }
        public VehicleSize VehicleSize { get; private set; }
        public GameState GameState { get; private set; }
        public GameResult GameResult { get; private set; }
        public int LevelIndex { get; private set; }
        public float LevelTime { get; private set; }
        public LevelScoreData CurrentScoreData { get; private set; }
        public List<LevelScoreData> CurrentModeScoreData { get; private set; }

        private Settings.LevelSettings Level { get { return Settings.GameSettings.Instance.levelSettings; } }

        /// <summary>Failures are counted per mode and level, as modes share level names.</summary>
        private string FailedCounterKey { get { return Level.GameMode + "_" + Level.LevelName; } }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>The first load waits a frame step, until every object of the scene has woken and started.</summary>
        private IEnumerator Start()
        {
            yield return null;
            ReloadLevelData();
            if (InstanceInit != null) InstanceInit();
            LoadLevel();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            if (GameState == GameState.Playing)
            {
                LevelTime += Time.deltaTime;
            }
        }

        private void ReloadLevelData()
        {
            string[] levels = LevelDataManager.Instance.GetLevelList(Level.GameMode) ?? new string[0];
            LevelIndex = Mathf.Max(0, Array.IndexOf(levels, Level.LevelName));
            CurrentModeScoreData = LevelScoreDataManager.Instance.LoadModeScores(Level.GameMode, Level.GameDifficulty, Level.VehicleType);
            CurrentScoreData = LevelIndex < CurrentModeScoreData.Count ? CurrentModeScoreData[LevelIndex] : new LevelScoreData();
            if (LevelDataReloaded != null) LevelDataReloaded();
        }

        /// <summary>Sets the level up again: starts the waypoints from the first, restarts the rewind recording, finds the scene's vehicle and waits for StartGame.</summary>
        public void LoadLevel()
        {
            GameState = GameState.Loading;
            GameResult = GameResult.None;
            LevelTime = 0f;
            if (WaypointManager.Instance != null)
            {
                WaypointManager.Instance.ResetWaypoints();
            }
            if (GameStateRecorder.Instance != null)
            {
                GameStateRecorder.Instance.Reset();
            }
            if (LevelLoaded != null) LevelLoaded();
            Vehicle = FindObjectOfType<Vehicle>();
            if (Vehicle != null)
            {
                VehicleSize = Vehicle.GetComponent<VehicleSize>();
                if (VehicleLoaded != null) VehicleLoaded();
            }
            GameState = GameState.Ready;
        }

        public void StartGame()
        {
            GameState = GameState.Playing;
            if (GameStarted != null) GameStarted();
        }

        /// <summary>
        /// Ends the level. A completed level keeps its score and stars, opens the next level and
        /// adds the stars gained to the store's star count; a failed one counts another failure.
        /// </summary>
        public void FinishGame(GameResult result)
        {
            if (GameState == GameState.EndGameScreen)
            {
                return;
            }
            GameResult = result;
            if (result == GameResult.Complete)
            {
                int gained = LevelScoreDataManager.Instance.SaveLevelScore(Level.GameMode, Level.GameDifficulty, Level.VehicleType, LevelIndex, LevelTime);
                if (gained > 0 && StoreManager.Instance != null)
                {
                    StoreManager.Instance.SetCurencyStarCount(StoreManager.Instance.GetCurencyStarCount() + gained);
                }
            }
            else
            {
                levelFailedCounters[FailedCounterKey] = getLevelFailedCounter() + 1;
            }
            if (EndGameAnimationStarted != null) EndGameAnimationStarted();
            GameState = GameState.EndGameScreen;
            if (GameFinished != null) GameFinished();
        }

        public void RestartGame()
        {
            if (GameRestart != null) GameRestart();
            LoadLevel();
        }

        /// <summary>Moves the level settings on to the next level and loads the game scene for it.</summary>
        public void NextLevel()
        {
            if (GameNextLevel != null) GameNextLevel();
            GameMode mode = Level.GameMode;
            string next = GetNextLevelName(ref mode, LevelIndex);
            if (string.IsNullOrEmpty(next))
            {
                return;
            }
            Level.GameMode = mode;
            Level.LevelName = next;
            LevelLoader.LoadLevel(UnitySceneManager.GameSceneName);
        }

        /// <summary>
        /// The level after levelIndex in the mode; after the mode's last level, the first level of
        /// the next mode in the configured order, with gameMode moved on to it. Null when none.
        /// </summary>
        public string GetNextLevelName(ref GameMode gameMode, int levelIndex)
        {
            string[] levels = LevelDataManager.Instance.GetLevelList(gameMode);
            if (levels != null && levelIndex + 1 < levels.Length)
            {
                return levels[levelIndex + 1];
            }
            GameMode[] order = GameConfiguration.GameConfigDataManager.Instance.Config.GameModeOrder;
            int modeIndex = Array.IndexOf(order, gameMode);
            if (modeIndex >= 0 && modeIndex + 1 < order.Length)
            {
                string[] nextLevels = LevelDataManager.Instance.GetLevelList(order[modeIndex + 1]);
                if (nextLevels != null)
                {
                    gameMode = order[modeIndex + 1];
                    return nextLevels[0];
                }
            }
            return null;
        }

        /// <summary>How often the current level has been failed since the game started.</summary>
        public int getLevelFailedCounter()
        {
            int failed;
            levelFailedCounters.TryGetValue(FailedCounterKey, out failed);
            return failed;
        }
    }

    /// <summary>The player's controls, read from the InputControlls named Throttle, Brakes and Steer.</summary>
    public class PlayerInput
    {
        private static PlayerInput instance;
        public static PlayerInput Instance { get { return instance ?? (instance = new PlayerInput()); } }

        public float Throttle { get { return InputControll.GetValue("Throttle"); } }
        public float Brakes { get { return InputControll.GetValue("Brakes"); } }
        public float Steer { get { return InputControll.GetValue("Steer"); } }
    }
}

/// <summary>One analog control of the player; its GameObject-independent name says what it drives.</summary>
public class InputControll : MonoBehaviour
{
    private static readonly List<InputControll> controls = new List<InputControll>();
    private string controlName;

    public float Value { get; set; }

    /// <summary>The control's own name (Throttle, Brakes or Steer), apart from its GameObject's.</summary>
    public new string name { get { return controlName; } set { controlName = value; } }

    protected virtual void Awake()
    {
        controls.Add(this);
    }

    protected virtual void OnDestroy()
    {
        controls.Remove(this);
    }

    /// <summary>Sum of the enabled controls with the given name.</summary>
    public static float GetValue(string controlName)
    {
        float value = 0f;
        foreach (InputControll control in controls)
        {
            if (control.name == controlName && control.isActiveAndEnabled)
            {
                value += control.Value;
            }
        }
        return value;
    }
}

/// <summary>A drivable vehicle; subclasses hand the settings on to their controller.</summary>
public class Vehicle : MonoBehaviour
{
    private float steeringSensitivity = 1f;
    private bool manualReverse;

    public virtual float SteeringSensitivity { get { return steeringSensitivity; } set { steeringSensitivity = value; } }
    public virtual bool ManualReverse { get { return manualReverse; } set { manualReverse = value; } }
}

/// <summary>The vehicle's cab size, used to place the parking target.</summary>
public class VehicleSize : MonoBehaviour
{
    public Bounds cabBounds = new Bounds(Vector3.zero, Vector3.one);
}

/// <summary>Drives a boat from the player's input: throttle forward, brakes slow or reverse, steer turns.</summary>
public class BoatController : MonoBehaviour
{
    public static BoatController Instance { get; private set; }

    public float steerSensivity = 1f;
    public bool autoReverse = true;
    public float maxSpeed = 10f;
    public float turnSpeed = 45f;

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

    private void FixedUpdate()
    {
        ParkingGame.Gameplay.PlayerInput input = ParkingGame.Gameplay.PlayerInput.Instance;
        float drive = input.Throttle - (autoReverse ? input.Brakes : 0f);
        transform.Rotate(0f, input.Steer * steerSensivity * turnSpeed * Time.fixedDeltaTime, 0f);
        transform.position += transform.forward * drive * maxSpeed * Time.fixedDeltaTime;
    }
}
