/*
 * Scores, stars and unlocks of every level, per mode, difficulty and vehicle, kept in the prefs.
 * The first level of a list is always open; a passed level opens the next one. A level's score
 * comes from its time against the level's par time: at or under par earns three stars, up to half
 * as long again two, anything slower one.
 */
using System;
using System.Collections.Generic;
using PluginAgents;

namespace ParkingGame.Scoring
{
    public enum LevelState { Locked, Unlocked, Passed }

    public class LevelScoreData
    {
        public string LevelName;
        public LevelState LevelState;
        public int StarCount;
        public int ScoreBest;
        public float TimeBest;
    }

    public class LevelScoreDataManager
    {
        /// <summary>Par time of a level in seconds.</summary>
        public const float ParTime = 60f;

        private static LevelScoreDataManager instance;
        public static LevelScoreDataManager Instance { get { return instance ?? (instance = new LevelScoreDataManager()); } }

        public event Action<GameMode, GameDifficulty, VehicleType, int> LevelUnlocked;
        public event Action AllLevelsUnlocked;

        /// <summary>
        /// Lists are cached by mode, difficulty and vehicle, and the same list objects go to every
        /// caller, so changes made by SaveLevelScore show at once in lists already handed out.
        /// </summary>
        private readonly Dictionary<string, List<LevelScoreData>> cache = new Dictionary<string, List<LevelScoreData>>();

        private static string Key(GameMode mode, GameDifficulty difficulty, VehicleType vehicle, string level)
        {
            // For Parking, Normal, Car0 and level "L1" this gives "Parking_Normal_Car0_L1_", to
            // which the suffixes Stars, Score, Time and Unlocked are added.
            return mode + "_" + difficulty + "_" + vehicle + "_" + level + "_";
        }

        public List<LevelScoreData> LoadModeScores(GameMode mode, GameDifficulty difficulty, VehicleType vehicle)
        {
            string cacheKey = mode + "_" + difficulty + "_" + vehicle;
            List<LevelScoreData> scores;
            if (cache.TryGetValue(cacheKey, out scores))
            {
                return scores;
            }
            scores = new List<LevelScoreData>();
            string[] levels = Levels.LevelDataManager.Instance.GetLevelList(mode) ?? new string[0];
            // A global flag in the prefs that opens every level of every list.
            bool allUnlocked = RemotePrefsAgent.GetInt(PrefNames.AllLevelUnlockedThisVersion.ToString()) == 1;
            for (int i = 0; i < levels.Length; i++)
            {
                string key = Key(mode, difficulty, vehicle, levels[i]);
                LevelScoreData data = new LevelScoreData
                {
                    LevelName = levels[i],
                    StarCount = RemotePrefsAgent.GetInt(key + "Stars"),
                    ScoreBest = RemotePrefsAgent.GetInt(key + "Score"),
                    TimeBest = RemotePrefsAgent.GetFloat(key + "Time")
                };
                // Stars take precedence, so a level with stars counts as passed whatever its
                // unlock flag says. Otherwise it is open when it is first, all levels are
                // unlocked, its own Unlocked pref is set, or the level before it has been passed;
                // i == 0 is tested first, so scores[i - 1] is only read for i of 1 or more. Any
                // other level keeps the default Locked.
                if (data.StarCount > 0)
                {
                    data.LevelState = LevelState.Passed;
                }
                else if (i == 0 || allUnlocked || RemotePrefsAgent.GetInt(key + "Unlocked") == 1 || scores[i - 1].LevelState == LevelState.Passed)
                {
                    data.LevelState = LevelState.Unlocked;
                }
                scores.Add(data);
            }
            cache[cacheKey] = scores;
            return scores;
        }

        public static int CalculateScore(float time)
        {
            // Ten points for each second under twice the par time: 45 s gives (120 - 45) * 10 =
            // 750, and 130 s gives -100, clamped to 0.
            return Math.Max(0, (int)Math.Round((ParTime * 2f - time) * 10f));
        }

        public static int CalculateStars(float time)
        {
            // 60 s earns 3 stars, 75 s earns 2 (up to 90 s), and 100 s earns 1; a finish never
            // earns 0, so a saved level always reloads as Passed.
            return time <= ParTime ? 3 : time <= ParTime * 1.5f ? 2 : 1;
        }

        /// <summary>
        /// Keeps the better score, stars and time of a passed level and opens the next level.
        /// Returns the stars gained over the level's previous best.
        /// </summary>
        public int SaveLevelScore(GameMode mode, GameDifficulty difficulty, VehicleType vehicle, int levelIndex, float time)
        {
            List<LevelScoreData> scores = LoadModeScores(mode, difficulty, vehicle);
            // levelIndex has to lie within the mode's list, as the List indexer throws for any
            // other value.
            LevelScoreData data = scores[levelIndex];
            string key = Key(mode, difficulty, vehicle, data.LevelName);
            int stars = CalculateStars(time);
            // With 2 stars saved before, a 3-star drive gains 1 and a 1-star drive gains 0; the
            // saved stars are never lowered.
            int gained = Math.Max(0, stars - data.StarCount);
            data.StarCount = Math.Max(data.StarCount, stars);
            data.ScoreBest = Math.Max(data.ScoreBest, CalculateScore(time));
            // A TimeBest of zero counts as no time recorded yet, so the first finish is taken as
            // it is.
            data.TimeBest = data.TimeBest > 0f ? Math.Min(data.TimeBest, time) : time;
            data.LevelState = LevelState.Passed;
            RemotePrefsAgent.SetInt(key + "Stars", data.StarCount);
            RemotePrefsAgent.SetInt(key + "Score", data.ScoreBest);
            RemotePrefsAgent.SetFloat(key + "Time", data.TimeBest);
            // Only a Locked next level is opened and announced; a next level that is already open
            // or passed raises no event, and the last level of the list opens nothing.
            if (levelIndex + 1 < scores.Count && scores[levelIndex + 1].LevelState == LevelState.Locked)
            {
                scores[levelIndex + 1].LevelState = LevelState.Unlocked;
                RemotePrefsAgent.SetInt(Key(mode, difficulty, vehicle, scores[levelIndex + 1].LevelName) + "Unlocked", 1);
                if (LevelUnlocked != null) LevelUnlocked(mode, difficulty, vehicle, levelIndex + 1);
            }
            return gained;
        }

        public void UnlockAllLevels()
        {
            // LoadModeScores reads this flag, and clearing the cache makes the next call rebuild
            // every list with it.
            RemotePrefsAgent.SetInt(PrefNames.AllLevelUnlockedThisVersion.ToString(), 1);
            ClearScoresCache();
            if (AllLevelsUnlocked != null) AllLevelsUnlocked();
        }

        /// <summary>Opens every level played with the given vehicle in every mode and difficulty.</summary>
        public void UnlockLevelsWithVehicleType(VehicleType vehicleType)
        {
            foreach (KeyValuePair<GameMode, GameConfiguration.GameModeConfig> mode in GameConfiguration.GameConfigDataManager.Instance.Config.ModeConfigs)
            {
                foreach (string level in mode.Value.Levels)
                {
                    GameConfiguration.ModeLevelConfig levelConfig;
                    // The level's own entry in LevelsConfig decides its vehicle; without one, the
                    // mode's vehicle is used.
                    VehicleType levelVehicle = mode.Value.LevelsConfig.TryGetValue(level, out levelConfig) ? levelConfig.VehicleType : mode.Value.VehicleType;
                    if (levelVehicle != vehicleType)
                    {
                        continue;
                    }
                    foreach (GameDifficulty difficulty in Enum.GetValues(typeof(GameDifficulty)))
                    {
                        // The level is opened in every difficulty, not only the current one.
                        RemotePrefsAgent.SetInt(Key(mode.Key, difficulty, vehicleType, level) + "Unlocked", 1);
                    }
                }
            }
            // Lists handed out earlier keep their old states; LoadModeScores builds fresh ones
            // from the prefs on its next call.
            ClearScoresCache();
            if (AllLevelsUnlocked != null) AllLevelsUnlocked();
        }

        public void ClearScoresCache()
        {
            cache.Clear();
        }
    }
}
