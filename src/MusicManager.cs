using UnityEngine;

/// <summary>
/// The game's music, kept across levels: menuTheme[0] plays at the start, menuTheme[1] in the last
/// seconds of a round, one of mainTheme during a round.
/// </summary>
public class MusicManager : MonoBehaviour
{
    public static MusicManager singleton;

    public AudioClip[] menuTheme;
    public AudioClip[] mainTheme;

    void Awake()
    {
        if (singleton != null)
        {
            Destroy(gameObject);
            return;
        }
        singleton = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        AudioManager.instance.PlayMusic(menuTheme[0]);
    }
}
