/*
 * Stand-in for the iTween tweening library: MoveTo moves a GameObject to a position (world or
 * local) over a time, once or looping, driven by the engine stand-in's frames.
 */
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum LoopType { none, loop }

    Vector3 from, to;
    bool isLocal;
    float duration = 1f, elapsed;
    LoopType loopType;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        foreach (iTween running in target.GetComponents<iTween>()) Destroy(running);
        iTween tween = target.AddComponent<iTween>();
        tween.isLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
        tween.from = tween.isLocal ? target.transform.localPosition : target.transform.position;
        tween.to = args.ContainsKey("position") ? (Vector3)args["position"] : tween.from;
        if (args.ContainsKey("time")) tween.duration = System.Convert.ToSingle(args["time"]);
        if (args.ContainsKey("looptype")) tween.loopType = (LoopType)args["looptype"];
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        float t = duration <= 0f ? 1f : elapsed / duration;
        if (t >= 1f && loopType == LoopType.none) t = 1f;
        else if (loopType == LoopType.loop) t %= 1f;
        // Moves linearly and reads only position, islocal, time and looptype, while real iTween
        // applies an ease curve by default and honors keys such as delay and speed.
        Vector3 position = Vector3.Lerp(from, to, t);
        if (isLocal) transform.localPosition = position; else transform.position = position;
        if (loopType == LoopType.none && elapsed >= duration) Destroy(this);
    }
}
