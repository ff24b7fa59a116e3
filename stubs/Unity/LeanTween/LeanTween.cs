// Replacement for LeanTween: value tweens (linear easing), looping and cancelling, stepped by the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear }

public class LTDescr
{
    internal GameObject target;
    internal Action<float> onUpdate;
    internal float from, to, time, passed;
    internal int loops = 1, startFrame;
    internal bool estimated, dead;
    public int uniqueId { get; internal set; }

    /// <summary>
    /// The ease is ignored, so every tween here runs linearly, while LeanTween offers many ease
    /// curves.
    /// </summary>
    public LTDescr setEase(LeanTweenType ease) { return this; }
    public LTDescr setUseEstimatedTime(bool useEstimatedTime) { estimated = useEstimatedTime; return this; }
    public LTDescr setLoopClamp() { if (loops == 1) loops = -1; return this; }
    public LTDescr setRepeat(int repeat) { loops = repeat == 0 ? 1 : repeat; return this; }

    // Advances one frame; false once finished.
    internal bool Step()
    {
        passed += estimated ? Time.unscaledDeltaTime : Time.deltaTime;
        bool end = passed >= time - 1e-5f;
        onUpdate(end ? to : from + (to - from) * (passed / time));
        if (!end) return true;
        if (loops < 0 || --loops > 0) { passed = 0f; return true; }
        return false;
    }
}

public static class LeanTween
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static GameObject updater;
    private static int lastId;

    private class Updater : MonoBehaviour
    {
        void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (t.dead || t.startFrame == Time.frameCount) continue;
                if (t.target == null || !t.Step()) { t.dead = true; tweens.Remove(t); }
            }
        }
    }

    /// <summary>
    /// The count is ignored and no pool is made; the tween list just grows as needed, unlike
    /// LeanTween, which sizes its pool from this value.
    /// </summary>
    public static void init(int maxSimultaneousTweens)
    {
        if (updater != null) return;
        updater = new GameObject("~LeanTween");
        updater.AddComponent<Updater>();
        UnityEngine.Object.DontDestroyOnLoad(updater);
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        init(0);
        var t = new LTDescr { target = gameObject, onUpdate = callOnUpdate, from = from, to = to, time = time, startFrame = Time.frameCount, uniqueId = ++lastId };
        tweens.Add(t);
        return t;
    }

    public static void cancel(GameObject gameObject) { Cancel(t => t.target == (object)gameObject); }
    public static void cancel(GameObject gameObject, int uniqueId) { Cancel(t => t.uniqueId == uniqueId); }

    private static void Cancel(Predicate<LTDescr> match)
    {
        foreach (var t in tweens) if (match(t)) t.dead = true;
        tweens.RemoveAll(match);
    }
}
