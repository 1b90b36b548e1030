/*
 * Plays two dissolving logos while the next scene loads in the background with its activation held
 * back. The first logo's timeline cannot be skipped. When it completes, the second logo's timeline
 * starts, and any button or Space jumps it to its end. After that, a mask fades in, and only then
 * may the loaded scene activate. Which scene loads depends on whether the PlayedTutorial key was
 * already set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

using UnityEngine.UI;

using UnityEngine.SceneManagement;

public class SplashLogic : MonoBehaviour
{
    public MeshRenderer digiLogo;
    public TextMesh copyright;
    public TextMesh snowballTitle;
    public MeshRenderer snowballLogo;
    public Image mask;
    private bool sceneDone = false;

    private bool skippableScene = false;
    private Sequence skippableSequence = null;

    AsyncOperation asyncLoad = null;
    private void Start()
    {
        StartCoroutine(LoadMenu());
        Sequence s = DOTween.Sequence();
        s.Append(digiLogo.material.DOFloat(0.01f, "_DissolveAmount", 1f));
        s.Append(digiLogo.material.DOFloat(0f, "_GlowSize", 0.2f));
        s.Append(digiLogo.material.DOFloat(0f, "_DissolveAmount", 0.1f));
        s.Append(DOTween.ToAlpha(() => copyright.color, x => copyright.color = x, 1, 0.2f));
        // Inserts use absolute times, so the logo holds from the end of the appended steps at 1.5
        // s until it fades out at 6 s.
        s.Insert(6f, DOTween.ToAlpha(() => copyright.color, x => copyright.color = x, 0, 0.2f));
        s.Insert(6f, digiLogo.material.DOFloat(0.01f, "_DissolveAmount", 0.1f));
        s.Insert(6.1f, digiLogo.material.DOFloat(0.14f, "_GlowSize", 0.2f));
        s.Insert(6.3f, digiLogo.material.DOFloat(1, "_DissolveAmount", 1f));
        s.onComplete += () =>
        {
            skippableScene = true;
            skippableSequence = DOTween.Sequence();
            skippableSequence.Append(snowballLogo.material.DOFloat(0.01f, "_DissolveAmount", 1f));
            skippableSequence.Append(snowballLogo.material.DOFloat(0f, "_GlowSize", 0.2f));
            skippableSequence.Append(snowballLogo.material.DOFloat(0f, "_DissolveAmount", 0.1f));
            skippableSequence.Append(DOTween.ToAlpha(() => snowballTitle.color, x => snowballTitle.color = x, 1, 0.5f));
            skippableSequence.Insert(3, snowballLogo.material.DOFloat(0.01f, "_DissolveAmount", 0.1f));
            skippableSequence.Insert(3.1f, snowballLogo.material.DOFloat(0.14f, "_GlowSize", 0.2f));
            skippableSequence.Insert(3.3f, snowballLogo.material.DOFloat(1, "_DissolveAmount", 1f));
            skippableSequence.Insert(3, DOTween.ToAlpha(() => snowballTitle.color, x => snowballTitle.color = x, 0, 1f));
            // This callback is appended after the last inserted tween ends at 4.3 s, so skipping
            // stays possible until the logo has fully dissolved.
            skippableSequence.AppendCallback(() =>
            {
                skippableScene = false;
            });
            skippableSequence.onComplete += () =>
            {
                Sequence s2 = DOTween.Sequence();
                s2.Append(mask.DOFade(1, 1));
                s2.onComplete += () =>
                {
                    // The scene activates only once the mask is fully opaque.
                    asyncLoad.allowSceneActivation = true;
                };
            };
        };
    }
    IEnumerator LoadMenu()
    {
        if (PlayerPrefs.HasKey("PlayedTutorial"))
        {
            asyncLoad = SceneManager.LoadSceneAsync("MainMenu");
        }
        else
        {
            asyncLoad = SceneManager.LoadSceneAsync("TutorialV2");
        }
        // The key is set as soon as loading starts, so the tutorial is chosen only on the first
        // launch that gets this far.
        PlayerPrefs.SetInt("PlayedTutorial",1);
        
        // While activation is held back, isDone stays false, so this loop keeps yielding until the
        // mask callback releases it.
        asyncLoad.allowSceneActivation = false;
        while (!asyncLoad.isDone)
        {
            yield return null;
        }
    }

    void Update()
    {
        if (skippableScene)
        {
            if (OVRInput.GetDown(OVRInput.Button.Any,OVRInput.Controller.Active) || Input.GetKeyDown(KeyCode.Space))
            {
                skippableScene = false;

                // Kill(true) completes the sequence first, so its tweens jump to their end values
                // and its completion callback still starts the mask fade.
                skippableSequence.Kill(true);
            }
        }
    }
}
