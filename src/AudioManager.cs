/*
 * Keeps a single audio object alive across levels. The first instance to wake claims the static
 * slot, and later copies destroy themselves. Volumes load from saved prefs at wake, default to
 * 0.5, and are written back whenever SetVolume changes one.
 */
using UnityEngine;

/// <summary>
/// Plays sounds and music through two sources, kept across levels; the volumes are saved as
/// "sfx vol" and "music vol".
/// </summary>
public class AudioManager : MonoBehaviour
{
    public enum AudioChannel
    {
        Sfx,
        Music
    }

    public static AudioManager instance;

    public Transform playerT;

    private AudioSource sfxSource;
    private AudioSource musicSource;

    void Awake()
    {
        if (instance != null)
        {
            // A copy from reloading a scene goes away, so the first instance's sources and volumes
            // stay.
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        sfxSource = gameObject.AddComponent<AudioSource>();
        sfxSource.volume = PlayerPrefs.GetFloat("sfx vol", 0.5f);
        musicSource = gameObject.AddComponent<AudioSource>();
        musicSource.volume = PlayerPrefs.GetFloat("music vol", 0.5f);
        // Music loops, while effects play once.
        musicSource.loop = true;
    }

    public void PlaySound2D(AudioClip clip)
    {
        sfxSource.PlayOneShot(clip, sfxSource.volume);
    }

    public void PlayMusic(AudioClip clip)
    {
        musicSource.clip = clip;
        musicSource.Play();
    }

    public void SetVolume(float value, AudioChannel channel)
    {
        if (channel == AudioChannel.Music)
        {
            musicSource.volume = value;
            PlayerPrefs.SetFloat("music vol", value);
        }
        else
        {
            sfxSource.volume = value;
            PlayerPrefs.SetFloat("sfx vol", value);
        }
        // Saves at once, so a changed volume persists even if the game stops right after.
        PlayerPrefs.Save();
    }
}
