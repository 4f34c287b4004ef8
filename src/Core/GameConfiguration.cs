/*
 * The game's configuration, read from Resources/GameConfig.json: the order of the modes, each
 * mode's vehicle and per-level vehicles, each mode's level list and the garage's vehicle.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

namespace ParkingGame.GameConfiguration
{
    /// <summary>
    /// A level listed in its mode's LevelsConfig drives this vehicle instead of the mode's own
    /// VehicleType.
    /// </summary>
    public class ModeLevelConfig
    {
        public VehicleType VehicleType;
    }

    public class GameModeConfig
    {
        public VehicleType VehicleType;
        public Dictionary<string, ModeLevelConfig> LevelsConfig = new Dictionary<string, ModeLevelConfig>();
        /// <summary>
        /// Play order; the empty default keeps Levels from being null when the JSON leaves it out.
        /// </summary>
        public string[] Levels = new string[0];
    }

    public class GameConfig
    {
        /// <summary>
        /// GetNextLevelName moves on to the first level of the mode that follows the current one
        /// here; a mode absent from this order never leads on.
        /// </summary>
        public GameMode[] GameModeOrder = new GameMode[0];
        public Dictionary<GameMode, GameModeConfig> ModeConfigs = new Dictionary<GameMode, GameModeConfig>();
        public Garage.GarageConfig Garage = new Garage.GarageConfig();
    }

    public class GameConfigDataManager
    {
        private static GameConfigDataManager instance;
        public static GameConfigDataManager Instance { get { return instance ?? (instance = new GameConfigDataManager()); } }

        /// <summary>
        /// Every config class uses public fields rather than properties, so IncludeFields is needed
        /// for them to be read at all; the string enum converter lets modes and vehicles be written
        /// by name in the JSON.
        /// </summary>
        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() }
        };

        public GameConfig Config { get; private set; }

        /// <summary>
        /// Runs once, on the first use of Instance; without a GameConfig asset in Resources the
        /// game runs on an empty default configuration with no modes or levels.
        /// </summary>
        private GameConfigDataManager()
        {
            TextAsset asset = Resources.Load<TextAsset>("GameConfig");
            Config = asset != null ? JsonSerializer.Deserialize<GameConfig>(asset.text, JsonOptions) : new GameConfig();
        }

        /// <summary>The configuration of the mode chosen in the level settings, or null.</summary>
        public GameModeConfig ModeConfig
        {
            get
            {
                GameModeConfig config;
                // TryGetValue leaves config null when the chosen mode has no entry.
                Config.ModeConfigs.TryGetValue(Settings.GameSettings.Instance.levelSettings.GameMode, out config);
                return config;
            }
        }
    }
}

namespace Garage
{
    public class GarageConfig
    {
        public VehicleType CurrentVehicleType;
    }

    public class GarageConfigDataManager
    {
        private static GarageConfigDataManager instance;
        public static GarageConfigDataManager Instance { get { return instance ?? (instance = new GarageConfigDataManager()); } }

        /// <summary>
        /// Garage settings live inside the shared game config, so both managers read and change the
        /// same object.
        /// </summary>
        public GarageConfig Config { get { return ParkingGame.GameConfiguration.GameConfigDataManager.Instance.Config.Garage; } }
    }
}

namespace ParkingGame.Levels
{
    using ParkingGame.GameConfiguration;

    public class LevelDataManager
    {
        private static LevelDataManager instance;
        public static LevelDataManager Instance { get { return instance ?? (instance = new LevelDataManager()); } }

        /// <summary>The level names of the mode in play order, or null for a mode with no levels.</summary>
        public string[] GetLevelList(GameMode gameMode)
        {
            GameModeConfig config;
            // A mode with no entry and a mode with an empty list both give null, which callers
            // turn into an empty array with ??.
            if (GameConfigDataManager.Instance.Config.ModeConfigs.TryGetValue(gameMode, out config) && config.Levels.Length > 0)
            {
                return config.Levels;
            }
            return null;
        }
    }
}
