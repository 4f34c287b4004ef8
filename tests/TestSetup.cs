using System;
using System.Reflection;
using ParkingGame.Scoring;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one world per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test on an empty world, as a fresh start of the game would: no objects, prefs or
/// saved files, no listeners left on the game's static events, no failures counted, new stats,
/// icon and score services, and the shop data read again.
/// </summary>
public static class Game
{
    const BindingFlags Fields = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static void Reset()
    {
        EngineHost.Reset();
        UnityEngine.SceneManagement.SceneManager.SetStartScene(UnitySceneManager.MenuSceneName);
        foreach (Type type in typeof(ApplicationInitialization).Assembly.GetTypes())
        {
            if (!type.ContainsGenericParameters) ClearListeners(type, null, BindingFlags.Static);
        }
        ClearListeners(typeof(IAP.StoreManager), IAP.StoreManager.Instance, BindingFlags.Instance);
        ClearListeners(typeof(Settings.LevelSettings), Settings.GameSettings.Instance.levelSettings, BindingFlags.Instance);
        foreach (Type service in new[] { typeof(PluginAgents.StatsTrackingController), typeof(AdvertIconManager), typeof(LevelScoreDataManager) })
        {
            service.GetField("instance", Fields | BindingFlags.Static).SetValue(null, null);
        }
        ((System.Collections.IDictionary)typeof(ParkingGame.Gameplay.GameManager).GetField("levelFailedCounters", Fields | BindingFlags.Static).GetValue(null)).Clear();
        IAP.StoreManager.Instance.LoadStoreData();
        Settings.GameSettings.Instance.levelSettings.GameMode = GameMode.Parking;
        Settings.GameSettings.Instance.levelSettings.GameDifficulty = GameDifficulty.Normal;
        Settings.GameSettings.Instance.levelSettings.VehicleType = VehicleType.Car0;
        Settings.GameSettings.Instance.levelSettings.LevelName = "level1";
    }

    static void ClearListeners(Type type, object target, BindingFlags kind)
    {
        foreach (FieldInfo field in type.GetFields(Fields | kind))
        {
            if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly && !field.IsLiteral) field.SetValue(target, null);
        }
    }
}
