/*
 * Game prefs kept on the device and synced through the native save storage. A value never saved
 * falls back to the remote default the plug-in layer serves for that key, then to the caller's
 * default. When the storage finishes a sync (or resets), RemotePrefsLoadedHandler tells listeners
 * to reload what they read from prefs.
 */
using System;
using UnityEngine;
using ValtaRo.SDK;

namespace PluginAgents
{
    public enum PrefNames
    {
        Music,
        Sound,
        AllLevelUnlockedThisVersion
    }

    public enum PrefNamesInt
    {
        StarCount,
        FirstModeSelectLogged
    }

    public static class RemotePrefsAgent
    {
        public static event Action RemotePrefsLoadedHandler;

        static RemotePrefsAgent()
        {
            NativeDataStorage.StateChange += HandleStorageStateChange;
        }

        private static void HandleStorageStateChange(NativeDataStorage.SystemState state)
        {
            if ((state == NativeDataStorage.SystemState.Complete || state == NativeDataStorage.SystemState.Reset) && RemotePrefsLoadedHandler != null)
                RemotePrefsLoadedHandler();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return PlayerPrefs.GetInt(key, PluginManagerUtil.GetRemoteParameterInt(key, defaultValue));
        }

        public static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
            PlayerPrefs.Save();
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return PlayerPrefs.GetFloat(key, defaultValue);
        }

        public static void SetFloat(string key, float value)
        {
            PlayerPrefs.SetFloat(key, value);
            PlayerPrefs.Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            PlayerPrefs.Save();
        }
    }
}
