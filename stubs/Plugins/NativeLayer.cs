/*
 * Stand-in for the native side of the plug-in layer: the device answers requests (storage sync,
 * plug-in start, store calls) a number of frames later, as the native callbacks would. The host
 * runs frames; this object delivers each pending answer when its frame comes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NativeLayer : MonoBehaviour
{
    static NativeLayer instance;
    readonly List<(int frame, Action answer)> pending = new List<(int, Action)>();

    /// <summary>Queues a native answer that arrives after the given number of frames.</summary>
    internal static void Answer(int frames, Action answer)
    {
        if (instance == null)
        {
            var go = new GameObject("NativeLayer");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<NativeLayer>();
        }
        instance.pending.Add((Time.frameCount + Math.Max(frames, 1), answer));
    }

    void Update()
    {
        foreach (var p in pending.ToArray())
            if (p.frame <= Time.frameCount) { pending.Remove(p); p.answer(); }
    }

    internal static void Reset()
    {
        instance = null;
        PluginManager.Reset();
        ValtaRo.SDK.NativeDataStorage.Reset();
        PM.Social.SocialPlatform.Reset();
        PM.Utils.EtceteraWrapper.ActivityViewVisible = false;
    }
}
