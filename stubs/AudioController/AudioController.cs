// Stand-in for the ClockStone Audio Toolkit's AudioController: plays nothing and keeps its settings
// (musicEnabled, DisableAudio).
using UnityEngine;

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    public bool DisableAudio;
    public bool musicEnabled = true;

    private void Awake()
    {
        if (!RegisterInstance())
        {
            Debug.Log("[AudioController] a second AudioController was made; the first one stays in use");
            return;
        }
        Object.DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        UnregisterInstance();
    }

    /// <summary>
    /// Play, Stop and the music and pause calls below do nothing here, where the toolkit plays,
    /// stops or fades audio.
    /// </summary>
    public static void Play(string audioId)
    {
    }

    public static void Stop(string audioId)
    {
    }

    public static void PlayMusic(string audioId)
    {
    }

    public static void StopMusic(float fadeOut)
    {
    }

    public static void PauseMusic(float fadeOut)
    {
    }

    public static void UnpauseMusic(float fadeIn)
    {
    }

    public static void PauseAll(float fadeOut)
    {
    }

    public static void UnpauseAll(float fadeIn)
    {
    }

    public static void EnableMusic(bool enabled)
    {
        Instance.musicEnabled = enabled;
    }
}
