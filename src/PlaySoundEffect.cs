/*
 * Plays this object's AudioSource once, at Start when playOnStart is set or whenever PlayEffect is
 * called.
 */
using UnityEngine;

public class PlaySoundEffect : MonoBehaviour
{
    [SerializeField]
    private bool playOnStart = false;

    private AudioSource audioSource;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();

        if(!audioSource)
        {
            Debug.LogError(gameObject + " couldn't find AudioSource" );
        }
        if(playOnStart)
        {
            PlayEffect();
        }
    }

    public void PlayEffect()
    {
        // Stays silent while the saved SFX setting is off; loop is cleared so each call plays
        // once.
        if(PlayerPrefsManager.GetSFXSetting())
        {
            audioSource.loop = false;
            audioSource.Play();
        }
    }
}
