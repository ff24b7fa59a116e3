using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the editor does for a designer: makes objects, widgets and wired buttons.
/// </summary>
public static class Ui
{
	public static GameObject Obj(string name, GameObject parent = null, bool active = true)
	{
		var go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent.transform;
		go.SetActive(active);
		return go;
	}

	public static T Add<T>(GameObject parent, string name, bool active = true) where T : Component
	{
		return Obj(name, parent, active).AddComponent<T>();
	}

	public static UILabel Label(GameObject parent, string name, string text = "")
	{
		var label = Add<UILabel>(parent, name);
		label.text = text;
		return label;
	}

	public static UISprite Sprite(GameObject parent, string name, string spriteName, bool active = true)
	{
		var sprite = Add<UISprite>(parent, name, active);
		sprite.spriteName = spriteName;
		return sprite;
	}

	/// <summary>A button whose click runs target's method, wired as in the inspector.</summary>
	public static UIButton Button(GameObject parent, string name, MonoBehaviour target, string method, string sprite = null)
	{
		var go = Sprite(parent, name, sprite ?? "btn_" + name.ToLowerInvariant()).gameObject;
		var button = go.AddComponent<UIButton>();
		if (target != null)
			Wire(button.onClick, target, method);
		return button;
	}

	public static void Wire(List<EventDelegate> list, MonoBehaviour target, string method)
	{
		EventDelegate.Add(list, new EventDelegate(target, method));
	}

	/// <summary>A popup or panel: a widget with the alpha tween that shows it.</summary>
	public static GameObject Panel(GameObject parent, string name, bool active = false)
	{
		var go = Obj(name, parent, active);
		go.AddComponent<UIPanel>();
		return go;
	}

	public static TweenAlpha Tween(GameObject go, float from, float to, float duration, bool playing = false)
	{
		var tween = go.AddComponent<TweenAlpha>();
		tween.from = from;
		tween.to = to;
		tween.duration = duration;
		tween.enabled = playing;
		return tween;
	}
}
