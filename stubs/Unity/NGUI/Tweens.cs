// Replacement for NGUI (the UI library): EventDelegate (callback lists) and the tweens, UITweener and TweenAlpha.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>A callback: a delegate, or a target and the name of its parameterless method (what a copy keeps).</summary>
[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    public MonoBehaviour target;
    public string methodName;
    public bool oneShot;
    [NonSerialized] Callback mCallback;

    public EventDelegate() { }

    public EventDelegate(Callback call)
    {
        mCallback = call;
        if (call != null && call.Target is MonoBehaviour mb) { target = mb; methodName = call.Method.Name; }
    }

    public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

    Callback Get()
    {
        if (mCallback == null && target != null && !string.IsNullOrEmpty(methodName))
            for (var t = target.GetType(); t != null && mCallback == null; t = t.BaseType)
            {
                var m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null && m.ReturnType == typeof(void)) mCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), target, m);
            }
        return mCallback;
    }

    public bool Execute()
    {
        var call = Get();
        if (call == null) return false;
        call();
        return true;
    }

    bool Same(EventDelegate o)
    {
        var a = Get();
        return a != null && a.Equals(o.Get());
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        return Add(list, new EventDelegate(callback) { oneShot = oneShot });
    }

    /// <summary>Adds the delegate unless an equal one (same method and target) is there; returns the one in the list.</summary>
    public static EventDelegate Add(List<EventDelegate> list, EventDelegate ev)
    {
        if (list == null || ev == null) return null;
        var old = list.Find(ev.Same);
        if (old != null) return old;
        list.Add(ev);
        return ev;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        int i = list.FindIndex(new EventDelegate(callback).Same);
        if (i < 0) return false;
        list.RemoveAt(i);
        return true;
    }

    /// <summary>Runs the delegates that were in the list when it began, in order, skipping any that an earlier one
    /// removed; a one-shot delegate leaves the list as it runs. Delegates added meanwhile wait for the next call.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var d in list.ToArray())
        {
            if (!list.Contains(d)) continue;
            if (d.oneShot) list.Remove(d);
            try { d.Execute(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}

/// <summary>Moves a factor from 0 to 1 (forward) or 1 to 0 (reverse) over duration seconds while enabled.</summary>
public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f, delay;
    public bool ignoreTimeScale = true;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float mFactor, mWait;
    bool mForward = true, mStarted;

    void OnEnable() { mStarted = false; }

    void Update()
    {
        float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (!mStarted) { mStarted = true; mWait = delay; }
        if (mWait > 1e-4f) { mWait -= dt; return; }
        float step = duration > 0f ? dt / duration : 1f;
        mFactor = Mathf.Clamp01(mFactor + (mForward ? step : -step));
        bool end = mForward ? mFactor >= 1f - 1e-4f : mFactor <= 1e-4f;
        if (end) mFactor = mForward ? 1f : 0f;
        OnUpdate(mFactor);
        if (!end) return;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    protected abstract void OnUpdate(float factor);

    public void Play(bool forward) { mForward = forward; enabled = true; }
    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    /// <summary>Back to the start of the current direction, sampled there; the delay starts again.</summary>
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mForward ? 0f : 1f;
        OnUpdate(mFactor);
    }
}

/// <summary>Tweens the alpha of the UIRect (widget or panel) on its object.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f, to = 1f;
    float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set { mValue = value; var rect = GetComponent<UIRect>(); if (rect != null) rect.alpha = value; }
    }

    protected override void OnUpdate(float factor) { value = Mathf.Lerp(from, to, factor); }
}
