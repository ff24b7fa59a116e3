/*
 * Tutorial overlay. ShowText shows localized text and hides the overlay after a scaled delay, and
 * ShowGUI re-enables the pause button after one. ShowDirection rotates the arrow and sets from,
 * to, mid, alphaStep and anchor. It then starts an endless real-time tween, and UpdateValue reads
 * those fields on each tick. Each pass moves one anchor offset from `from` to `to`, fading the
 * arrow in before mid and out after it.
 */
using UnityEngine;
using System.Collections;
using DirectionInput = Controller.DirectionInput;

public class TutorialGUI : MonoBehaviour {
	
	public UIWidget arrow;
	
	private DirectionInput direction;
	
	public UILabel label;
	
	public UIButton pauseBtn;

	
	private float alpha;
	
	
	private float from;
	private float to;
	
	private float fromLimit;
	private float toLimit;
	
	private float alphaStep;
	
	private UIRect.AnchorPoint anchor;
	
	private float mid;
    
    private int tweenId = -1;
		
	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
    }
	
	public void ShowText(string text, float duration) {
		NGUITools.SetActive(arrow.cachedGameObject, false);
		label.text = Localization.Get(text);
		StartCoroutine(DisplayText(duration));
	}
	
	IEnumerator DisplayText(float duration) {
		yield return new WaitForSeconds(duration);
		// Deactivating this object also stops any coroutine still running on it.
		NGUITools.SetActive(this.gameObject, false);
	}
    
    public void ShowGUI(float duration) {
        StartCoroutine(EnableGUI(duration));
    }
    
    IEnumerator EnableGUI(float duration) {
        yield return new WaitForSeconds(duration);
        NGUITools.SetActive(pauseBtn.gameObject, true);
    }
	
	public void ShowDirection(DirectionInput dir) {
		
		label.text = Localization.Get("swipe");
		NGUITools.SetActive(arrow.cachedGameObject, true);
		alpha = 0;
		arrow.color = new Color(arrow.color.r, arrow.color.g, arrow.color.b, alpha);
		
		// Left and Right move the arrow's left anchor, while Up and Down move its bottom anchor.
		// Each pass spans 300 units.
		switch (dir) {
			case DirectionInput.Left:
				Quaternion rotation = Quaternion.Euler(0, 0, 180);
				arrow.cachedTransform.rotation = rotation;
				arrow.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
				from = 100;
				to = -200;
				alphaStep = 0.1f;
				fromLimit = 99f;
				toLimit = -199f;
				anchor = arrow.leftAnchor;
				mid = -50;
				break;
			case DirectionInput.Down:
				rotation = Quaternion.Euler(0, 0, -90);
				arrow.cachedTransform.rotation = rotation;
				arrow.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
				from = 50;
				to = -250;
				alphaStep = 0.1f;
				fromLimit = 49f;
				toLimit = -249f;
				anchor = arrow.bottomAnchor;
				mid = -100;
				break;
			case DirectionInput.Right:
				rotation = Quaternion.Euler(0, 0, 0);
				arrow.cachedTransform.rotation = rotation;
				arrow.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
				from = -150;
				to = 150;
				alphaStep = 0.1f;
				fromLimit = -149f;
				toLimit = 149f;
				anchor = arrow.leftAnchor;
				mid = 0;
				break;
			case DirectionInput.Up:
				rotation = Quaternion.Euler(0, 0, 90);
				arrow.cachedTransform.rotation = rotation;
				arrow.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
				from = -200;
				to = 100;
				alphaStep = 0.1f;
				fromLimit = -199f;
				toLimit = 99f;
				anchor = arrow.bottomAnchor;
				mid = -50;
				break;
		}
        
        // Any running loop is cancelled so two tweens never drive the arrow at once.
        if (tweenId >= 0) {
            LeanTween.cancel(arrow.cachedGameObject, tweenId);
        }
        
        // All four offsets are reset so values left by the previous direction do not carry over.
        arrow.leftAnchor.absolute = - 45;
        arrow.rightAnchor.absolute = 45;
        arrow.bottomAnchor.absolute = -26;
        arrow.topAnchor.absolute = 26;
        
		// Estimated time keeps the loop running while the time scale is 0. A repeat of -1 loops
		// forever, and clamp restarts each pass at from.
		tweenId = LeanTween.value(arrow.cachedGameObject, UpdateValue, from, to, 1.6f)
		                                .setEase(LeanTweenType.linear).setLoopClamp().setRepeat(-1).setUseEstimatedTime(true).uniqueId;
	}
	
	void UpdateValue(float value) {
		anchor.absolute =  (int)value; 
		// For Right (-150→150, mid 0), alpha rises by 0.1 per tick below 0 and falls after. For
		// Left (100→-200, mid -50), the sign is -1, so alpha also rises first, while the value is
		// above -50.
		if (value < mid) {
			alpha += alphaStep * Mathf.Sign(to - from);
        } else {
			alpha -= alphaStep * Mathf.Sign(to - from);	
        }
        
		// Within 1 unit of either end, alpha is forced to 0, so each pass starts and ends
		// invisible.
		if (Mathf.Abs(value - from) < 1 || Mathf.Abs(value - to) < 1) { 
			alpha = 0;
        }
        
		// Alpha is kept within 0..1 whatever the accumulated steps.
		if (alpha > 1) alpha = 1;
		if (alpha < 0) alpha = 0;
		
		arrow.color = new Color(arrow.color.r, arrow.color.g, arrow.color.b, alpha);
	}

}
