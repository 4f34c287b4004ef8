/*
 * Stand-in for the Unity engine's player loop. Whoever plays the host (the example start or a
 * test) calls Frame to run one frame: Start, FixedUpdate, Update, coroutines, LateUpdate,
 * end-of-frame coroutines, delayed destroys and a pending scene load, in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal float WaitUntilTime;
        internal bool Done;
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSecondsRealtime(float time) { Seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public static class EngineHost
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object target, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();


        /// <summary>Every object is destroyed (OnDestroy runs), and the clocks, prefs, saved files and input start over.</summary>
        public static void Reset()
        {
            foreach (GameObject go in RootObjects().ToArray()) DestroyNow(go);
            foreach (GameObject go in objects.ToArray()) go.destroyed = true;
            objects.Clear(); coroutines.Clear(); pendingDestroys.Clear();
            Time.Reset(); Input.SetTouches(); PlayerPrefs.DeleteAll(); Resources.Clear();
            SceneManager.Reset(); AudioListener.volume = 1f; AudioListener.pause = false; NativeLayer.Reset();
            Graphics.activeTier = Rendering.GraphicsTier.Tier3;
            if (System.IO.Directory.Exists(Application.persistentDataPath)) System.IO.Directory.Delete(Application.persistentDataPath, true);
        }

        public static void RunFrames(int count, float deltaTime = 0.02f)
        {
            for (int i = 0; i < count; i++) Frame(deltaTime);
        }

        /// <summary>Runs frames until the condition holds; returns false when maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 1000, float deltaTime = 0.02f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame(deltaTime);
            }
            return condition();
        }

        public static void Frame(float deltaTime = 0.02f)
        {
            Time.Advance(deltaTime);
            foreach (Behaviour b in LiveBehaviours())
                if (!b.started && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
            // FixedUpdate and WaitForFixedUpdate coroutines run exactly once per frame whenever
            // timeScale is above zero, whatever deltaTime is. Unity instead steps them zero or
            // more times per frame on its fixed timestep. With the default 0.02 step, a 0.05 frame
            // gives two or three steps there but one here, and a 0.01 frame gives none or one
            // there but still one here.
            if (Time.timeScale > 0f)
            {
                foreach (Behaviour b in LiveBehaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "FixedUpdate");
                Resume(c => c.Waiting is WaitForFixedUpdate);
            }
            foreach (Behaviour b in LiveBehaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "Update");
            Resume(c => !(c.Waiting is YieldInstruction)
                || (c.Waiting is WaitForSeconds && Time.time >= c.WaitUntilTime)
                || (c.Waiting is WaitForSecondsRealtime && Time.realtimeSinceStartup >= c.WaitUntilTime)
                || (c.Waiting is Coroutine inner && inner.Done));
            foreach (Behaviour b in LiveBehaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            Resume(c => c.Waiting is WaitForEndOfFrame);
            foreach (var d in pendingDestroys.ToArray())
                if (d.time <= Time.time) { pendingDestroys.Remove(d); DestroyNow(d.target); }
            SceneManager.ProcessPendingLoad();
            Time.frameCount++;
        }

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static IEnumerable<GameObject> AllObjects() { return objects.Where(o => !o.destroyed).ToArray(); }

        internal static IEnumerable<GameObject> RootObjects() { return AllObjects().Where(o => o.transform.parent == null); }

        static Behaviour[] LiveBehaviours()
        {
            return objects.Where(o => !o.destroyed).SelectMany(o => o.components).OfType<Behaviour>().Where(b => !b.destroyed).ToArray();
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0);
            methods[(type, name)] = found;
            return found;
        }

        internal static void Call(Component c, string name)
        {
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m == null || c.destroyed) return;
            try
            {
                object result = m.Invoke(c, null);
                if (result is IEnumerator routine && c is MonoBehaviour mb && name == "Start") StartCoroutine(mb, routine, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && !b.onEnableCalled && b.gameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b) { b.onEnableCalled = true; Call(b, "OnEnable"); }

        internal static void Disable(Behaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Call(b, "OnDisable");
        }

        internal static void DisableHierarchy(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) DisableHierarchy(child.gameObject);
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b) Disable(b);
                if (c is MonoBehaviour mb) StopCoroutines(mb, r => true);
            }
        }

        internal static void ScheduleDestroy(Object target, float delay) { pendingDestroys.Add((target, Time.time + delay)); }

        internal static void DestroyNow(Object target)
        {
            if (target.destroyed) return;
            if (target is GameObject go)
            {
                if (go.activeInHierarchy) DisableHierarchy(go);
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray())
                {
                    if (c is Behaviour b && b.awoken) Call(c, "OnDestroy");
                    c.destroyed = true;
                }
                go.transform.SetParent(null, true);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (target is Component c && !(c is Transform))
            {
                if (c is Behaviour b) { Disable(b); if (c is MonoBehaviour mb) StopCoroutines(mb, r => true); if (b.awoken) Call(c, "OnDestroy"); }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else target.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { Owner = owner, Routine = routine, MethodName = methodName };
            if (routine == null) { c.Done = true; return c; }
            c.Stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in coroutines.Where(c => c.Owner == owner && match(c)).ToArray()) { c.Done = true; coroutines.Remove(c); }
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.Done && ready(c)) Step(c);
        }

        static void Step(Coroutine c)
        {
            while (c.Stack.Count > 0)
            {
                bool moved;
                try { moved = c.Stack.Peek().MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.Stack.Clear(); break; }
                if (c.Done) return;
                if (!moved) { c.Stack.Pop(); continue; }
                object current = c.Stack.Peek().Current;
                if (current is IEnumerator nested) { c.Stack.Push(nested); continue; }
                if (current is Coroutine inner && inner.Done) continue;
                c.Waiting = current;
                if (current is WaitForSeconds w) c.WaitUntilTime = Time.time + w.Seconds;
                if (current is WaitForSecondsRealtime r) c.WaitUntilTime = Time.realtimeSinceStartup + r.Seconds;
                return;
            }
            c.Done = true;
            coroutines.Remove(c);
        }
    }
}
