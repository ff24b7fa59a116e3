/*
 * Holds a fixed set of progress bars under this object, where any inactive bar counts as free.
 * GetFreeProgressBar takes the first inactive bar. It restyles the bar's "Icon" child from the
 * bonusSprites entry for the bonus type and activates the bar. Hiding a bar deactivates it, which
 * frees it for reuse.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ProgressBars : MonoBehaviour
{
    [Serializable]
    public class BonusSprite
    {
        /// <summary>
        /// This is the lookup key; when several entries share a type, the first one wins.
        /// </summary>
        public Item.TypeItem type;
        public string sprite;
        public UIAtlas atlas;
        /// <summary>
        /// topSize sets the relative value of the icon's top anchor, and aspect sets its aspect
        /// ratio.
        /// </summary>
        public float topSize = 1.6f;
        public float aspect = 1f;
    }


    public static ProgressBars instance;

    private UIProgressBar[] bars;
    
    public List<BonusSprite> bonusSprites = new List<BonusSprite>();


    void Start ()
    {
        // Passing true includes inactive children, which is required because free bars are the
        // inactive ones.
        bars = gameObject.GetComponentsInChildren<UIProgressBar>(true);
        if (bars == null)
        {
            Debug.LogException(new Exception("Cannot find progress bars"));
        }

        instance = this;
    }

    public UIProgressBar GetFreeProgressBar(Item.TypeItem bonusType)
    {
        UIProgressBar freeBar = null;
        if (bars != null)
        {
            for (int i = 0; i < bars.Length; i++)
            {
                if (!bars[i].gameObject.activeSelf)
                {
                    freeBar = bars[i];

                    var icon = freeBar.transform.FindChild("Icon").gameObject.GetComponent<UISprite>();
                    var bonusSprite = bonusSprites.Find(x => x.type == bonusType);
                    // Without a matching entry, the icon keeps whatever styling it had last.
                    if (bonusSprite != null)
                    {
                        icon.atlas = bonusSprite.atlas;
                        icon.spriteName = bonusSprite.sprite;
                        icon.aspectRatio = bonusSprite.aspect;
                        icon.topAnchor.relative = bonusSprite.topSize;
                    }
                    ShowProgressBar(freeBar);
                    break;
                }
            }
            if (freeBar == null)
            {
                // When every bar is active, this logs and returns null, and callers get null.
                Debug.LogException(new Exception("Too many progress bars are requested at the same time"));
            }
        }

        return freeBar;
    }

    public static void ShowProgressBar(UIProgressBar bar)
    {
        NGUITools.SetActive(bar.gameObject, true);
    }

    public static void HideProgressBar(UIProgressBar bar)
    {
        NGUITools.SetActive(bar.gameObject, false);
    }

    public void HideAllProgressBars()
    {
        // This deactivates every direct child of this object, not only the bars.
        NGUITools.SetActiveChildren(this.gameObject, false);
    }
}
