/*
 * Plays background music through one AudioSource, using a static instance set in Awake so the
 * static Play methods work from anywhere after that. Each change fades the volume to zero, then
 * swaps the clip, starts it and fades back up to the saved "BGM Volume" preference. All fades
 * share one sequence that each new request kills first, so the latest request wins.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;


public class BGMManager : MonoBehaviour
{
    public static BGMManager instance { private set; get; }
    public AudioClip LobbyBGM;
    public List<AudioClip> InGameBGM;
    public AudioClip WinBGM;
    public AudioClip LoseBGM;
    public AudioClip AmbientBGM;
    AudioSource audioSource;

    Sequence fadingSequence;
    // Use this for initialization

    void Awake()
    {
        instance = this;    
    }
    void Start()
    {
        fadingSequence = DOTween.Sequence();
        audioSource = GetComponent<AudioSource>();
        audioSource.volume = PlayerPrefs.GetFloat("BGM Volume", 1f);
        Debug.Log("BGM Manager Initialized: Volume at " + audioSource.volume);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// The fade-in is built inside the fade-out's completion callback, replacing the sequence it
    /// belongs to, so killing during fade-out also cancels the clip switch.
    /// </summary>
    void ChangeBGM( float fadeOutTime, float fadeInTime, AudioClip toChangeTo )
    {
        fadingSequence.Kill();
        fadingSequence = DOTween.Sequence();
        fadingSequence.Append(DOTween.To(() => audioSource.volume, (float x) => audioSource.volume = x, 0f, fadeOutTime)
            .SetUpdate(true).OnComplete(() =>
            {
                fadingSequence.Kill();
                fadingSequence = DOTween.Sequence();
                fadingSequence.Append(
                DOTween.To(() => audioSource.volume, (float x) => audioSource.volume = x, PlayerPrefs.GetFloat("BGM Volume", 1f), fadeInTime)
                .SetUpdate(true));
                audioSource.clip = toChangeTo;
                audioSource.Play();
            }));
    }
    public static void PlayLobbyBGM(float fadeOutTime = 2f, float fadeInTime = 1f)
    {
        instance.ChangeBGM(fadeOutTime, fadeInTime, instance.LobbyBGM);
    }
    public static void PlayWinBGM(float fadeOutTime = 2f, float fadeInTime = 1f)
    {
        Debug.Log("Play");
        instance.ChangeBGM(fadeOutTime, fadeInTime, instance.WinBGM);
    }
    public static void PlayLoseBGM(float fadeOutTime = 2f, float fadeInTime = 1f)
    {
        instance.ChangeBGM(fadeOutTime, fadeInTime, instance.LoseBGM);
    }
    public static void PlayGameBGM(float fadeOutTime = 2f, float fadeInTime = 1f)
    {
        // Integer Random.Range excludes the upper bound, so any index from 0 to Count-1 can play;
        // the list needs at least one clip.
        instance.ChangeBGM(fadeOutTime, fadeInTime, instance.InGameBGM[UnityEngine.Random.Range(0, instance.InGameBGM.Count)]);
    }
    public static void PlayAmbientBGM(float fadeOutTime = 2f, float fadeInTime = 1f)
    {
        instance.ChangeBGM(fadeOutTime, fadeInTime, instance.AmbientBGM);
    }

    /// <summary>
    /// Leaves the clip playing at zero volume; a later Play call fades it back up.
    /// </summary>
    public static void FadeOut(float fadeOutTime = 1f)
    {
        instance.fadingSequence.Kill();
        instance.fadingSequence = DOTween.Sequence();
        instance.fadingSequence.Append(DOTween.To(() => instance.audioSource.volume, (float x) => instance.audioSource.volume = x, 0f, fadeOutTime)
              .SetUpdate(true));
    }

    /// <summary>
    /// Sets volume directly without saving it; a running fade keeps overwriting it until it ends.
    /// </summary>
    public static void UpdateBGMVolume(float vol)
    {
        instance.audioSource.volume = vol;
    }
}
