/*
 * Keeps a sprite's aspect ratio equal to its atlas entry's width over height, and recomputes it on
 * Start, on later re-enables and on OnLocalize calls.
 */
using UnityEngine;

/// <summary>
/// Localize SpriteNames
/// </summary>
[RequireComponent(typeof(UISprite))]
[ExecuteInEditMode]
public class LocalizeAspect : MonoBehaviour
{
	private UISprite sprite;
	private bool mStarted = false;

	void Awake()
	{
		sprite = GetComponent<UISprite>();
	}

	void OnEnable()
	{
		if (mStarted)
			OnLocalize();
	}

	void Start()
	{
		mStarted = true;
		OnLocalize();
	}

	void OnLocalize()
	{
		if (sprite == null)
			return;

		var data = sprite.GetAtlasSprite();
		if (data == null)
		{
			Debug.LogWarning("Sprite " + sprite.spriteName + " not found");
			return;
		}
		// The float cast avoids integer division, so a 300 by 200 entry gives 1.5.
		sprite.aspectRatio = (float)data.width / data.height;
	}
}
