/*
 * Applies the saved audio toggles, picks English or Russian from the system language, loads
 * localization from a CSV asset and swaps atlases for density-specific replacements. Start runs
 * these steps in order, so localization is loaded before atlas names are looked up through it.
 */
using UnityEngine;
using System.Collections.Generic;

public class Settings : MonoBehaviour {
	public TextAsset loc;

	public UISavedOption musicEnabled, sfxEnabled;

	private UIToggle musicState, sfxState;

	public bool doWork;

	public int highDensityWidth = 768;
	public string sdSuffix = "_SD";
	public string hdSuffix = "_HD";

	public string atlasesPath = "UI_Atlases";

	public List<UIAtlas> atlasRefs;
	public List<string> atlasNames;

	public void loadSettings()
	{
		musicState = musicEnabled.gameObject.GetComponent<UIToggle>();
		sfxState = sfxEnabled.gameObject.GetComponent<UIToggle>();
		
		// A missing key defaults to 1, so music and sound start enabled.
		var music = PlayerPrefs.GetInt(musicEnabled.keyName, 1) != 0;
		EnableMusic(music);
		
		var snd = PlayerPrefs.GetInt(sfxEnabled.keyName, 1) != 0;
		EnableSound(snd);
	}

	public void EnableMusic(bool enable)
	{
		// With doWork off, the toggles leave audio state unchanged.
		if (doWork)
			SoundManager.MuteMusic(!enable);
	}

	public void SwitchMusic()
	{
		EnableMusic(musicState.value);
	}

	public void EnableSound(bool enable)
	{
		if (doWork)
			SoundManager.MuteSFX(!enable);
	}

	public void SwitchSound()
	{
		EnableSound(sfxState.value);
	}

	public void DoNothing()
	{

	}

	public void SetEnglish()
	{
		Localization.language = "English";
	}

	public void SetRussian()
	{
		Localization.language = "Russian";
	}

	void Start()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		loadSettings();
		Localization.LoadCSV(loc);
		
		SelectLanguage();
		SelectDensity();
	}

	void SelectDensity()
	{
		// The two lists are parallel, so the atlas name at index i selects the replacement for the
		// reference at index i.
		if (atlasRefs.Count != atlasNames.Count)
		{
			Debug.LogError("Incorrect atlases data");
			return;
		}

		// Widths above highDensityWidth choose HD: with the defaults, 1080 gives _HD and 768 gives
		// _SD.
		var suffix = (Screen.width > highDensityWidth) ? hdSuffix : sdSuffix;

		for (int i = 0; i < atlasNames.Count; ++i)
		{
			// Each atlas name passes through Localization.Get, so the loaded path can differ by
			// language.
			var path = string.Format("{0}/{1}{2}", atlasesPath, Localization.Get(atlasNames[i]), suffix);
			var go = Resources.Load(path, typeof(GameObject)) as GameObject;

			// A missing resource leaves that atlas's replacement as it was.
			if (go != null)
			{
				atlasRefs[i].replacement = go.GetComponent<UIAtlas>();
			}
		}
	}

	void SelectLanguage()
	{
		if (Application.systemLanguage == SystemLanguage.Russian)
		{
			SetRussian();
		}
		else
		{
			SetEnglish();
		}
	}
}
