/*
 * Stand-ins for the native services under the plug-in layer: the device's save storage that syncs
 * with the cloud (ValtaRo.SDK.NativeDataStorage), the activity spinner (EtceteraWrapper), the app's
 * native utilities (Valtanix.Native) and the social sign-in service (PM.Social), where only the
 * host can have a player signed in.
 */
using System;
using UnityEngine;

namespace PM.Utils
{
    public class EtceteraWrapper
    {
        public static bool ActivityViewVisible { get; internal set; }
        public static void ShowActivityView() { ActivityViewVisible = true; }
        public static void HideActivityView() { ActivityViewVisible = false; }
    }
}

namespace ValtaRo.SDK
{
    public class EtceteraWrapper : PM.Utils.EtceteraWrapper { }

    /// <summary>Save storage: Synchronize starts a sync that ends, some frames later, complete or in error.</summary>
    public static class NativeDataStorage
    {
        public enum SystemState { Normal, Beginning, Complete, Reset, Error }
        public enum ErrorType { None, NoConnection, Conflict }

        public static event Action<SystemState> StateChange;
        public static event Action<ErrorType> ErrorOccurred;
        public static SystemState State { get; private set; }
        /// <summary>Frames a sync takes, and the error it ends with (None for a clean sync).</summary>
        public static int SyncFrames = 1;
        public static ErrorType SyncError = ErrorType.None;

        public static void Synchronize()
        {
            if (State == SystemState.Beginning) return;
            MoveTo(SystemState.Beginning);
            NativeLayer.Answer(SyncFrames, () =>
            {
                if (SyncError == ErrorType.None) { MoveTo(SystemState.Complete); return; }
                MoveTo(SystemState.Error);
                ErrorOccurred?.Invoke(SyncError);
            });
        }

        static void MoveTo(SystemState state)
        {
            State = state;
            StateChange?.Invoke(state);
        }

        internal static void Reset() { State = SystemState.Normal; SyncFrames = 1; SyncError = ErrorType.None; }
    }
}

namespace Valtanix.Native
{
    public static class PMNativeUtils
    {
        public static string GetAppVersion() { return Application.version; }
    }
}

namespace PM.Social
{
    /// <summary>The platform's sign-in and leaderboards; sign-in succeeds only once the host has signed a player in.</summary>
    public static class SocialPlatform
    {
        public static bool IsAuthenticated { get; private set; }
        /// <summary>Set by the host: a player is signed in on the device.</summary>
        public static bool PlayerSignedIn;
        public static void Authenticate(Action<bool> done) { IsAuthenticated = PlayerSignedIn; done?.Invoke(PlayerSignedIn); }
        internal static void Reset() { IsAuthenticated = PlayerSignedIn = false; }
    }
}
