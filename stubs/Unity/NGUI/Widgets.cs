// Replacement for NGUI (the UI library): the widgets (UIRect and its anchors, UIWidget, UILabel, UISprite, UIAtlas, UITexture, UIPanel) and NGUIText's text metric.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRect : MonoBehaviour
{
    /// <summary>One edge: a point of the target's rect (0 = left/bottom, 1 = right/top) plus pixels.</summary>
    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;
        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }
        public void Set(float relative, float absolute) { this.relative = relative; this.absolute = Mathf.RoundToInt(absolute); }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f), rightAnchor = new AnchorPoint(1f), bottomAnchor = new AnchorPoint(0f), topAnchor = new AnchorPoint(1f);
    [SerializeField] float mAlpha = 1f;

    public virtual float alpha { get { return mAlpha; } set { mAlpha = value; } }
    public GameObject cachedGameObject { get { return gameObject; } }
    public Transform cachedTransform { get { return transform; } }

    /// <summary>The nearest UIRect above this one.</summary>
    public UIRect parent { get { var p = transform.parent; return p != null ? p.gameObject.GetComponentInParent<UIRect>() : null; } }

    bool anchored { get { return leftAnchor.target || rightAnchor.target || bottomAnchor.target || topAnchor.target; } }

    /// <summary>Anchored rects follow their targets every frame.</summary>
    void Update() { if (anchored) UpdateAnchors(); }

    /// <summary>
    /// The base does nothing in this stub, so an anchored UIPanel never moves, unlike NGUI, where
    /// panels follow their anchors too.
    /// </summary>
    public virtual void UpdateAnchors() { }
}

public class UIWidget : UIRect
{
    public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

    public Color color = Color.white;
    [SerializeField] int mWidth = 100, mHeight = 30;
    [SerializeField] float mAspect = 1f;
    [SerializeField] AspectRatioSource mKeep;

    public override float alpha { get { return color.a; } set { color.a = value; } }
    public int width { get { return mWidth; } set { mWidth = value; Fit(); } }
    public int height { get { return mHeight; } set { mHeight = value; Fit(); } }
    public float aspectRatio { get { return mAspect; } set { mAspect = value; Fit(); } }
    public AspectRatioSource keepAspectRatio { get { return mKeep; } set { mKeep = value; Fit(); } }
    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    void Fit()
    {
        if (mAspect <= 0f) return;
        if (mKeep == AspectRatioSource.BasedOnWidth) mHeight = Mathf.RoundToInt(mWidth / mAspect);
        else if (mKeep == AspectRatioSource.BasedOnHeight) mWidth = Mathf.RoundToInt(mHeight * mAspect);
    }

    /// <summary>Puts each anchored edge on its target's rect (the pivot is the centre); other edges stay.</summary>
    public override void UpdateAnchors()
    {
        // Anchors are worked out as if every widget's pivot were its centre, while NGUI widgets
        // take their own pivot into account.
        var p = transform.parent;
        Vector3 o = p != null ? p.position : Vector3.zero, lp = transform.localPosition;
        float l = Edge(leftAnchor, o, true, lp.x - mWidth / 2f), r = Edge(rightAnchor, o, true, lp.x + mWidth / 2f);
        float b = Edge(bottomAnchor, o, false, lp.y - mHeight / 2f), t = Edge(topAnchor, o, false, lp.y + mHeight / 2f);
        transform.localPosition = new Vector3((l + r) / 2f, (b + t) / 2f, lp.z);
        mWidth = Math.Max(0, Mathf.RoundToInt(r - l));
        mHeight = Math.Max(0, Mathf.RoundToInt(t - b));
        Fit();
    }

    static float Edge(AnchorPoint a, Vector3 origin, bool x, float current)
    {
        if (a.target == null) return current;
        var w = a.target.GetComponent<UIWidget>();
        // A target with no UIWidget counts as size zero here, so its relative part has no effect;
        // NGUI can also size anchors from panels and cameras.
        float size = w == null ? 0f : x ? w.width : w.height;
        var c = a.target.position - origin;
        return (x ? c.x : c.y) + (a.relative - 0.5f) * size + a.absolute;
    }
}

public class UILabel : UIWidget
{
    [SerializeField] string mText = string.Empty;
    public int fontSize = 32, defaultFontSize = 32;
    public NGUIText.Alignment alignment;

    public string text { get { return mText; } set { mText = value ?? string.Empty; } }

    /// <summary>The text's size at this label's font size (NGUIText.fontScale is set to fontSize / defaultFontSize).</summary>
    public Vector2 printedSize
    {
        get
        {
            NGUIText.fontScale = defaultFontSize > 0 ? (float)fontSize / defaultFontSize : 1f;
            return NGUIText.CalculatePrintedSize(mText);
        }
    }
}

[Serializable]
public class UISpriteData
{
    public string name;
    public int width, height;
}

public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();
    /// <summary>Set on a reference atlas: lookups go to this one.</summary>
    public UIAtlas replacement;

    public UISpriteData GetSprite(string name)
    {
        if (replacement != null && replacement != this) return replacement.GetSprite(name);
        return spriteList.Find(s => s.name == name);
    }
}

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName;

    public UISpriteData GetAtlasSprite() { return atlas != null ? atlas.GetSprite(spriteName) : null; }
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

public class UIPanel : UIRect
{
    public int depth;
}

/// <summary>A fixed-pitch text metric: glyphWidth by lineHeight pixels a character at fontScale 1.</summary>
public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }

    public static float fontScale = 1f, glyphWidth = 16f, lineHeight = 32f;

    /// <summary>
    /// Every character counts the same width and nothing is wrapped, unlike NGUI, which measures
    /// the font's own glyphs.
    /// </summary>
    public static Vector2 CalculatePrintedSize(string text)
    {
        if (string.IsNullOrEmpty(text)) return Vector2.zero;
        var lines = text.Split('\n');
        int longest = 0;
        foreach (var l in lines) longest = Math.Max(longest, l.TrimEnd('\r').Length);
        return new Vector2(longest * glyphWidth * fontScale, lines.Length * lineHeight * fontScale);
    }
}
