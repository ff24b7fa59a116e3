// Plain stand-in for SoundManager (audio): keeps the mute flags and sets clips on AudioSources; nothing is heard.
using UnityEngine;

namespace UnityEngine
{
    public class AudioClip : Object { }
}

public static class SoundManager
{
    private static bool musicMuted, sfxMuted;

    public static void MuteMusic(bool mute) { musicMuted = mute; }
    public static void MuteSFX(bool mute) { sfxMuted = mute; }
    public static bool IsMusicMuted() { return musicMuted; }
    public static bool IsSFXMuted() { return sfxMuted; }

    public static AudioClip Load(string clipName) { return new AudioClip { name = clipName }; }
    public static void PlaySFX(AudioClip clip) { }

    public static AudioSource PlaySFX(GameObject gameObject, string clipName)
    {
        var source = gameObject.GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
        PlaySFX(source, clipName);
        return source;
    }

    public static void PlaySFX(AudioSource source, string clipName) { source.clip = clipName; source.Play(); }
    public static void StopMusic(float fadeTime) { }
    public static void PlayConnection(string levelName, bool immediately, int connectionIndex) { }
}
