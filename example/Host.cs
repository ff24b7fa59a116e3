/*
 * Runs the game headless from text commands. Start resets the engine, registers the three scenes
 * and loads the splash. Execute turns each command into simulated input followed by one or more
 * engine frames. Show prints the visible object tree and then the wallet, reading the live
 * MoneyManager or the saved amounts.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Unity's part: loads the scenes, runs the frames and turns typed lines into the player's input.
/// </summary>
public static class Host
{
	/// <summary>
	/// This is computed once, when the class is first used, with integer division: a width of 1001
	/// gives 500.
	/// </summary>
	static readonly Vector2 screenCentre = new Vector2(Screen.width / 2, Screen.height / 2);

	public static void Start(string prefsPath, int seed = 1)
	{
		// The Ground layer is named before any scene loads because the transition prefab looks it
		// up by name when the splash builds it. The seed makes the random sequence repeat from run
		// to run.
		Engine.Reset();
		PlayerPrefs.path = prefsPath;
		UnityEngine.Random.InitState(seed);
		LayerMask.AddLayer(8, "Ground");
		Splash.Register();
		Title.Register();
		GamePlay.Register();
		Engine.LoadScene("Splash");
	}

	/// <summary>Runs one typed command; false on quit.</summary>
	public static bool Execute(string line)
	{
		// The line splits into at most two parts, the command and the rest. The rest is trimmed
		// because extra spaces can remain at its start.
		var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		var argument = words.Length > 1 ? words[1].Trim() : string.Empty;
		switch (words.Length > 0 ? words[0] : string.Empty)
		{
			case "tap": Tap(argument); break;
			case "swipe": Swipe(argument); break;
			// The argument is ignored: "key" always presses Escape.
			case "key": Input.Press(KeyCode.Escape); Engine.Step(); break;
			// The invariant culture makes "0.5" parse the same in every locale. An empty or
			// non-numeric argument makes float.Parse throw.
			case "wait": Engine.Run(float.Parse(argument, CultureInfo.InvariantCulture)); break;
			case "background": Engine.Pause(true); break;
			case "foreground": Engine.Pause(false); break;
			case "show": Console.Write(Show()); break;
			case "quit": Engine.Quit(); return false;
			case "": break;
			default: Console.WriteLine("commands: tap NAME, swipe up|down|left|right, key escape, wait SECONDS, background, foreground, show, quit"); break;
		}
		return true;
	}

	/// <summary>A click on an active object, as NGUI's camera and Unity's mouse events send it.</summary>
	public static void Tap(string name)
	{
		var go = GameObject.Find(name);
		if (go == null)
		{
			Console.WriteLine("nothing active is named " + name);
			return;
		}
		// Both messages are sent, so NGUI widgets (OnClick) and plain mouse handlers
		// (OnMouseUpAsButton) both react. The step that follows lets the click take effect in a
		// frame.
		go.SendMessage("OnClick");
		go.SendMessage("OnMouseUpAsButton");
		Engine.Step();
	}

	public static void Swipe(string direction)
	{
		Vector2 delta;
		switch (direction)
		{
			case "up": delta = new Vector2(0, 200); break;
			case "down": delta = new Vector2(0, -200); break;
			case "left": delta = new Vector2(-200, 0); break;
			case "right": delta = new Vector2(200, 0); break;
			default: Console.WriteLine("swipe up|down|left|right"); return;
		}
		// A swipe is two touches on consecutive frames: one begins at the centre and one ends 200
		// pixels away.
		Input.AddTouch(new Touch { position = screenCentre, phase = TouchPhase.Began });
		Engine.Step();
		Input.AddTouch(new Touch { position = screenCentre + delta, deltaPosition = delta, phase = TouchPhase.Ended });
		Engine.Step();
	}

	/// <summary>The active screen: each active object with its text or sprite, then the wallet.</summary>
	public static string Show()
	{
		var text = new StringBuilder("scene " + Application.loadedLevelName + "\n");
		foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
			if (t.parent == null)
				Describe(t, 1, text);
		var money = MoneyManager.instance;
		// Without a MoneyManager, as in the splash scene, the saved amounts are shown instead.
		text.AppendFormat("coins {0}, milk {1}\n", money != null ? money.coin : MoneyManager.GetSavedCoin(), money != null ? money.milk : MoneyManager.GetSavedMilk());
		return text.ToString();
	}

	// Widgets faded out to nothing are not on screen; an object is listed when it or a child shows something.
	static void Describe(Transform t, int depth, StringBuilder text)
	{
		var rect = t.GetComponent<UIRect>();
		// A name starting with "~" hides that object and its whole subtree.
		if (!t.gameObject.activeInHierarchy || t.name.StartsWith("~") || rect != null && rect.alpha < 0.01f)
			return;
		var label = t.GetComponent<UILabel>();
		var sprite = t.GetComponent<UISprite>();
		var guiText = t.GetComponent<GUIText>();
		var toggle = t.GetComponent<UIToggle>();
		// Indentation is two spaces per level, and roots start at depth 1.
		var line = new StringBuilder(new string(' ', depth * 2)).Append(t.name);
		if (label != null && label.enabled && label.text != string.Empty)
			line.Append(": \"" + label.text + "\"");
		else if (guiText != null && guiText.text != string.Empty)
			line.Append(": \"" + guiText.text + "\"");
		if (sprite != null && sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName))
			line.Append(" [" + sprite.spriteName + "]");
		if (toggle != null)
			line.Append(toggle.value ? " (on)" : " (off)");
		// Children are written to a separate builder and kept only if this node is printed. A
		// plain container with nothing visible below it is dropped.
		var children = new StringBuilder();
		foreach (Transform child in t)
			Describe(child, depth + 1, children);
		if (rect != null || guiText != null || t.GetComponent<UIButton>() != null || children.Length > 0)
			text.Append(line).Append('\n').Append(children);
	}
}
