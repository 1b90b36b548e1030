using UnityEngine;

public class MenuSFXManager : MonoBehaviour
{
    public AudioClip lockSound;
    public AudioClip sliderBeep;

    private float SFXVolume;

    public static MenuSFXManager instance;

    private void Awake()
    {
        // Last instance to wake wins. Callers reach the sounds only through this reference.
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    { }

    // Update is called once per frame
    void Update()
    { }

    /// <summary>
    /// Plays through SFXManager on the given object, so the sound comes from that object.
    /// </summary>
    public void PlayLockSound(GameObject go)
    {
        SFXVolume = PlayerPrefs.GetFloat("SFX Volume");
        SFXManager.PlaySFX(go, lockSound);
    }

    public void PlaySliderBeepSound(GameObject go)
    {
        SFXVolume = PlayerPrefs.GetFloat("SFX Volume");
        SFXManager.PlaySFX(go, sliderBeep);
    }
}
