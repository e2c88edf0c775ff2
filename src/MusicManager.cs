/*
 * Keeps a single music player alive across scene loads and plays a looping clip chosen by the
 * build index of the loaded scene. The first instance sets a static flag and survives scene loads,
 * while later copies destroy themselves. The music-on setting is read once from
 * PlayerPrefsManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MusicManager : MonoBehaviour
{
    public AudioClip[] levelMusicChangeArray;

    private AudioSource audioSource;
    private bool isMusicOn;
    static bool spawned;

    void Awake()
    {
        if (!spawned)
        {
            spawned = true;
            DontDestroyOnLoad(gameObject);
            isMusicOn = PlayerPrefsManager.GetMusicSetting();
        }
        else
        {
            // DestroyImmediate removes the copy at once, so its Start never runs and it never
            // subscribes to sceneLoaded.
            DestroyImmediate(gameObject);
        }
    }

    void Start()
    {
        SceneManager.sceneLoaded += OnLoadCallback;
        audioSource = GetComponent<AudioSource>();
        AudioClip music = levelMusicChangeArray[0];
        // The clip is set even while music is off, so that ToggleMusic has one to play.
        audioSource.clip = music;
        audioSource.loop = true;

        if (music && isMusicOn)
        {
            Debug.Log("Playing clip: " + music);
            audioSource.Play();
        }
    }

    void OnLoadCallback(Scene scene, LoadSceneMode sceneMode)
    {
        // Every build index needs an entry in this array. While music is off, the clip is not
        // swapped, so a later toggle resumes the last clip assigned.
        AudioClip music = levelMusicChangeArray[scene.buildIndex];

        if (audioSource.clip != music)
        {
            Debug.Log("Playing clip: " + music);
            if (music && isMusicOn)
            {
                audioSource.clip = music;
                audioSource.loop = true;
                audioSource.Play();
            }
        }
    }

    public void ToggleMusic()
    {
        isMusicOn = !isMusicOn;

        if (isMusicOn)
        {
            audioSource.Play();
        }
        else
        {
            audioSource.Stop();
        }
    }
}
