// Replacement for NGUI (the UI library): the controls (UIButton, UIButtonScale, UIToggle, UISavedOption, UIProgressBar, UIScrollView, UITable) and NGUITools.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A tap is SendMessage("OnClick") on its object: when enabled, the button runs onClick.</summary>
public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    [SerializeField] string mNormalSprite;

    /// <summary>Also shown at once by the UISprite on the same object.</summary>
    public string normalSprite
    {
        get { return mNormalSprite; }
        set { mNormalSprite = value; var s = GetComponent<UISprite>(); if (s != null) s.spriteName = value; }
    }

    public bool isEnabled { get { return enabled; } set { enabled = value; } }

    void OnClick() { if (enabled) EventDelegate.Execute(onClick); }
}

public class UIButtonScale : MonoBehaviour { }

public class UIToggle : MonoBehaviour
{
    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] bool mValue;

    /// <summary>A change runs onChange; turning on a grouped toggle first turns off the others of its group
    /// (active and enabled ones).</summary>
    public bool value
    {
        get { return mValue; }
        set
        {
            if (mValue == value) return;
            if (value && group != 0)
                foreach (var go in Engine.Objects)
                    if (go.activeInHierarchy)
                        foreach (var t in go.GetComponents<UIToggle>())
                            if (t != this && t.group == group && t.enabled) t.value = false;
            mValue = value;
            EventDelegate.Execute(onChange);
        }
    }

    internal void SetSilently(bool state) { mValue = state; }

    void OnClick() { if (enabled) value = group != 0 || !mValue; }
}

/// <summary>Keeps the toggle on its object saved in PlayerPrefs under keyName as 1 or 0 (missing = 1).</summary>
public class UISavedOption : MonoBehaviour
{
    public string keyName;
    UIToggle mToggle;

    string key { get { return string.IsNullOrEmpty(keyName) ? "NGUI State: " + name : keyName; } }

    // The saved state is restored without running onChange; the game applies it itself (Settings).
    void OnEnable()
    {
        mToggle = GetComponent<UIToggle>();
        if (mToggle == null) return;
        mToggle.SetSilently(PlayerPrefs.GetInt(key, 1) != 0);
        EventDelegate.Add(mToggle.onChange, Save);
    }

    void OnDisable() { if (mToggle != null) EventDelegate.Remove(mToggle.onChange, Save); }

    void Save() { PlayerPrefs.SetInt(key, mToggle.value ? 1 : 0); }
}

public class UIProgressBar : MonoBehaviour
{
    [SerializeField] float mValue = 1f;
    public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

/// <summary>Scrolls by moving its own transform; ResetPosition goes back to the position it had at Awake.</summary>
public class UIScrollView : MonoBehaviour
{
    Vector3 mStart;
    void Awake() { mStart = transform.localPosition; }
    public void MoveRelative(Vector3 relative) { transform.localPosition += relative; }
    public void ResetPosition() { transform.localPosition = mStart; }
}

/// <summary>Lays out its active children in one column, sorted by name (ordinal): child i at
/// (padding.x, -(padding.y + i * (cellHeight + 2 * padding.y))).</summary>
public class UITable : MonoBehaviour
{
    public float cellHeight = 100f;
    public Vector2 padding;

    public void Reposition()
    {
        var list = new List<Transform>();
        foreach (Transform t in transform) if (t.gameObject.activeSelf) list.Add(t);
        list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        for (int i = 0; i < list.Count; i++)
            list[i].localPosition = new Vector3(padding.x, -(padding.y + i * (cellHeight + 2f * padding.y)), list[i].localPosition.z);
    }
}

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state) { if (go != null) go.SetActive(state); }

    public static void SetActiveChildren(GameObject go, bool state)
    {
        if (go != null) foreach (Transform t in go.transform) t.gameObject.SetActive(state);
    }

    public static T AddMissingComponent<T>(GameObject go) where T : Component
    {
        var c = go.GetComponent<T>();
        return c != null ? c : go.AddComponent<T>();
    }
}
