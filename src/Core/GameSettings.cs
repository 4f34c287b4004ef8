/*
 * Settings shared across scenes: the level chosen in the menu (mode, difficulty, vehicle and level
 * name) travels to the game scene through GameSettings.Instance.levelSettings.
 */
using System;

namespace Settings
{
    public class GameSettings
    {
        private static GameSettings instance;
        public static GameSettings Instance { get { if (instance == null) instance = new GameSettings(); return instance; } }

        public LevelSettings levelSettings = new LevelSettings();
    }

    /// <summary>
    /// The change events fire only when the value really changes.
    /// </summary>
    public class LevelSettings
    {
        public event Action<GameMode> GameModeChanged;
        public event Action<GameDifficulty> GameDifficultyChanged;

        private GameMode gameMode;
        private GameDifficulty gameDifficulty;

        public VehicleType VehicleType { get; set; }
        public string LevelName { get; set; }

        public GameMode GameMode
        {
            get { return gameMode; }
            set
            {
                if (gameMode == value) return;
                gameMode = value;
                if (GameModeChanged != null) GameModeChanged(value);
            }
        }

        public GameDifficulty GameDifficulty
        {
            get { return gameDifficulty; }
            set
            {
                if (gameDifficulty == value) return;
                gameDifficulty = value;
                if (GameDifficultyChanged != null) GameDifficultyChanged(value);
            }
        }

        public bool IsModeSandbox()
        {
            return gameMode == GameMode.Sandbox;
        }
    }
}
