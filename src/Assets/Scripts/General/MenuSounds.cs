/*
 * Holds the menu's sound clips behind a static instance set in Awake, and plays any clip at the
 * saved "SFX Volume" (default 1) through the given object's AudioSource.
 */
using UnityEngine;

public class MenuSounds : MonoBehaviour
{
    public AudioClip MonolithMoveOut;
    public AudioClip MonolithMoveTowards;
    public AudioClip OrbEnteredCircle;
    public AudioClip MenuConfirmation;
    public AudioClip OrbsShrink;

    public static MenuSounds instance;

    private void Awake()
    {
        instance = this;
    }

    public static void PlayMenuSFX(GameObject gameObject, AudioClip clip)
    {
        float volume = PlayerPrefs.GetFloat("SFX Volume", 1f);
        AudioSource audio = gameObject.GetComponent<AudioSource>();
        if (audio)
        {
            audio.volume = volume;
            audio.PlayOneShot(clip);
        }
        else
        {
            // Without an AudioSource on the object, Unity makes a temporary one at its position.
            AudioSource.PlayClipAtPoint(clip, gameObject.transform.position, volume);
        }
    }
}
