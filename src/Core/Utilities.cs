/*
 * Small helpers the scripts share: text formats, data folders, a host for coroutines of plain
 * classes, debug drawing and device checks, the sounds the AudioManager plays, and the A/B test
 * and leaderboard queries.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public static class TextUtils
{
    /// <summary>An integer with thousands separators, e.g. 12500 as "12,500".</summary>
    public static string IntFormater(int value)
    {
        return value.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Seconds as minutes, seconds and hundredths, e.g. 75.5 as "01:15.50".</summary>
    public static string TimeFormater(float seconds)
    {
        TimeSpan time = TimeSpan.FromSeconds(seconds);
        return string.Format("{0:00}:{1:00}.{2:00}", (int)time.TotalMinutes, time.Seconds, time.Milliseconds / 10);
    }
}

public static class IOUtils
{
    /// <summary>Creates a folder under the application's data path and returns its full path.</summary>
    public static string CreateDirectoryInDataPath(string relativePath)
    {
        string path = Path.Combine(Application.persistentDataPath, relativePath);
        Directory.CreateDirectory(path);
        return path;
    }
}

/// <summary>Runs coroutines for classes that are not MonoBehaviours.</summary>
public class CoroutineHost : MonoBehaviour
{
    private static CoroutineHost instance;

    public static Coroutine HostCoroutine(IEnumerator routine)
    {
        if (instance == null)
        {
            instance = new GameObject("CoroutineHost").AddComponent<CoroutineHost>();
            DontDestroyOnLoad(instance.gameObject);
        }
        return instance.StartCoroutine(routine);
    }
}

/// <summary>The scene's one object of a manager type, found in the scene or created on first use.</summary>
public static class SceneSingleton
{
    public static T Get<T>(ref T instance) where T : MonoBehaviour
    {
        if (instance == null)
        {
            instance = UnityEngine.Object.FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
        }
        return instance;
    }
}

public enum Sound { Bong, Button, EngineStart, EngineStop, Fail, Highscore, Lowscore, MineExplode, Proximity, Star1, Star2, Star3, Star4, Unlock, Vroom }

[Serializable]
public class CarSettingBiasValue
{
    public VehicleType carSetting;
    public float biasValue;
}

/// <summary>The A/B test group of this install, served by the plug-in layer.</summary>
public class ABTestManager
{
    public enum ABTestVariant { VarControl, VarA, VarB }

    public static ABTestManager instance = new ABTestManager();

    public static string reportPrefix { get { return instance.getAbVariant().ToString(); } }

    public ABTestVariant getAbVariant()
    {
        return (ABTestVariant)PluginManagerUtil.GetRemoteParameterInt("AB_TEST_VARIANT", 0);
    }
}

public class LeaderboardManager
{
    private static LeaderboardManager instance;
    public static LeaderboardManager Instance { get { return instance ?? (instance = new LeaderboardManager()); } }

    public bool IsLeaderboardsAvailable()
    {
        return PM.Social.SocialPlatform.IsAuthenticated;
    }
}

namespace ParkingGame
{
    public static class Util
    {
        /// <summary>Draws the edges of the bounds in the editor view.</summary>
        public static void DrawBounds(Bounds bounds, Color color)
        {
            Vector3 min = bounds.min, max = bounds.max;
            Debug.DrawLine(new Vector3(min.x, min.y, min.z), new Vector3(max.x, min.y, min.z), color);
            Debug.DrawLine(new Vector3(max.x, min.y, min.z), new Vector3(max.x, max.y, min.z), color);
            Debug.DrawLine(new Vector3(max.x, max.y, min.z), new Vector3(min.x, max.y, min.z), color);
            Debug.DrawLine(new Vector3(min.x, max.y, min.z), new Vector3(min.x, min.y, min.z), color);
        }

        /// <summary>True on screens of HD size or more.</summary>
        public static bool IsScreenHD()
        {
            return Mathf.Max(Screen.width, Screen.height) >= 1280;
        }

        /// <summary>True when the device has less memory than the given megabytes.</summary>
        public static bool IsLoMemory(int megabytes)
        {
            return SystemInfo.systemMemorySize < megabytes;
        }
    }
}
