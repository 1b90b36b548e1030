/*
 * Shows a short in-world error popup. The panel grows in sideways, its alert text blinks and its
 * message text pulses. After a hold, the panel slides up, fades out and destroys itself. A static
 * counter shared by every instance rotates the message between the prefab's own text and two
 * worded variants, picked by which alert flag is set. The two text children are unparented while
 * the panel grows and reattached when the hold ends, so only the panel is scaled. CloseAlert
 * shortens or cuts the hold, and it does nothing once the hold is over.
 */
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;
using UnityEngine.SceneManagement;

public class ThrowAlert : MonoBehaviour
{
    public bool IsPickAlert = false;
    public bool IsMergeAlert = false;
    public bool IsShieldAlert = false;
    /// <summary>
    /// Shared by all alerts and cycled 0, 1, 2. At 0 the message keeps the prefab's text; at 1 and
    /// 2 Start overwrites it. For example, the first alert shows the prefab text, the second the
    /// first variant, the third the second variant, and the fourth the prefab text again.
    /// </summary>
    static int MessageCounter = 0;

    /// <summary>
    /// Set when the hold before the exit ends; after that CloseAlert has nothing left to shorten.
    /// </summary>
    private bool delayOver = false;
    private bool finishedAppearing = false;
    private Sequence outSeq = null;
    /// <summary>
    /// Seconds the alert holds before moving and fading. It is read only when the grow-in
    /// completes, so CloseAlert can lower it before then.
    /// </summary>
    private float delayToUse = 1.3f;
    private Transform alertObject;
    private Transform messageObject;

    // Use this for initialization
    void Start()
    {
        float AnimationTime = 0.2f;
        // Children 2 and 3 are fetched before detaching, which leaves children 0 and 1 at their
        // indices for the fades below.
        alertObject = transform.GetChild(2);
        messageObject = transform.GetChild(3);
        // Unparented so the sideways scale from zero below does not squash the texts.
        alertObject.parent = null;
        TextMesh alertTM = alertObject.GetComponent<TextMesh>();
        alertTM.color = alertTM.color.CopyAndSetAlpha(0);
        messageObject.parent = null;
        TextMesh messageTM = messageObject.GetComponent<TextMesh>();
        // Flag precedence is merge, then pick, then shield, and with none set the throw wording is
        // used. Each variant sets its own scale to fit its text.
        if (MessageCounter == 1)
        {
            if (IsMergeAlert == true)
            {
                messageObject.localScale = new Vector3(0.0018f, 0.0018f, 1);
                messageTM.text = "'MERGE' COMMAND\nWRONG INPUT";
            }
            else if (IsPickAlert == true)
            {
                messageObject.localScale = new Vector3(0.0021f, 0.0021f, 1);
                messageTM.text = "'PICK' COMMAND\nFAILED";
            }
            else if (IsShieldAlert == true)
            {
                messageObject.localScale = new Vector3(0.004f, 0.004f, 1);
                messageTM.text = "SHIELD: TOO SMALL";
            }
            else
            {
                messageObject.localScale = new Vector3(0.0038f, 0.0038f, 1);
                messageTM.text = "PRIMITIVES CANNOT\nBE THROWN";
            }
            
        }
        else if (MessageCounter == 2)
        {
            if (IsMergeAlert == true)
            {
                messageObject.localScale = new Vector3(0.0018f, 0.0018f, 1);
                messageTM.text = "CANNOT MERGE\nPRIMITIVE W. SPELL";
            }
            else if (IsPickAlert == true)
            {
                messageObject.localScale = new Vector3(0.0023f, 0.0023f, 1);
                messageTM.text = "ORB ALREADY\nIN PALM";
            }
            else if (IsShieldAlert == true)
            {
                messageObject.localScale = new Vector3(0.0038f, 0.0038f, 1);
                messageTM.text = "INSUFFICENT SHIELD\nAREA";
            }
            else
            {
                messageObject.localScale = new Vector3(0.0042f, 0.0042f, 1);
                messageTM.text = "CANNOT THROW\nPRIMITIVE TYPES";
            }
        }

        // Advanced after the choice so the next alert gets the next variant.
        MessageCounter = (MessageCounter + 1) % 3;

        Sequence s = DOTween.Sequence();
        // Blinks the alert text: alpha goes to 1 then 0 at 0.1 s each, three times, then back to
        // 1, about 0.7 s in all.
        DOTween.Sequence().Append(s.Append(DOTween.ToAlpha(() => alertTM.color, x => alertTM.color = x, 1f, 0.1f))
                    .Append(DOTween.ToAlpha(() => alertTM.color, x => alertTM.color = x, 0f, 0.1f)).SetLoops(3))
                    .Append(DOTween.ToAlpha(() => alertTM.color, x => alertTM.color = x, 1f, 0.1f));

        Sequence sH = DOTween.Sequence();
        // Pulses the message toward messageTM.color.MulRGB(2f) and back to the starting color
        // captured here, three times, ending on the pulsed color.
        DOTween.Sequence().Append(sH.Append(DOTween.To(() => messageTM.color, x => messageTM.color = x, messageTM.color.MulRGB(2f), 0.1f))
                    .Append(DOTween.To(() => messageTM.color, x => messageTM.color = x, messageTM.color, 0.1f)).SetLoops(3))
                    .Append(DOTween.To(() => messageTM.color, x => messageTM.color = x, messageTM.color.MulRGB(2f), 0.1f));

        delayOver = false;
        finishedAppearing = false;
        // X starts at zero so the panel grows sideways into view over AnimationTime.
        this.transform.localScale = new Vector3(0, 1, 1);
        this.transform.DOScale(1, AnimationTime).SetEase(Ease.OutSine).OnComplete(() =>
        {
            finishedAppearing = true;
            outSeq = DOTween.Sequence();

            float FadeTime = 0.1f;
            // delayToUse is read here rather than in Start, so a CloseAlert during the grow-in
            // cuts the hold from 1.3 s to 0.1 s.
            float TimeTillMoveAndFade = delayToUse;
            outSeq.Append(this.transform.DOMoveY(0.2f, FadeTime).SetRelative(true).SetEase(Ease.OutSine).SetDelay(TimeTillMoveAndFade));
            Material childOneMaterial = this.transform.GetChild(0).GetComponent<MeshRenderer>().material;
            outSeq.Insert(0, childOneMaterial.DOColor(childOneMaterial.color.CopyAndSetAlpha(0f), FadeTime).SetDelay(TimeTillMoveAndFade));
            Material childTwoMaterial = this.transform.GetChild(1).GetComponent<MeshRenderer>().material;
            outSeq.Insert(0, childTwoMaterial.DOColor(childTwoMaterial.color.CopyAndSetAlpha(0f), FadeTime).SetDelay(TimeTillMoveAndFade));
            outSeq.Insert(0, DOTween.ToAlpha(() => alertTM.color, x => alertTM.color = x, 0f, FadeTime).SetDelay(TimeTillMoveAndFade));
            // A zero relative move lasting the whole hold acts as a timer. When it ends, the texts
            // are reparented so they rise with the panel during the 0.1 s exit.
            outSeq.Insert(0, this.transform.DOMoveY(0, TimeTillMoveAndFade).SetRelative(true).OnComplete(() => { delayOver = true; alertObject.parent = this.transform; messageObject.parent = this.transform; }));

            // Completing this message fade destroys the whole alert.
            outSeq.Insert(0, DOTween.ToAlpha(() => messageTM.color, x => messageTM.color = x, 0f, FadeTime).SetDelay(TimeTillMoveAndFade).OnComplete(()=> { Destroy(this.gameObject); }));
        });

        SFXManager.PlayError(this.gameObject);
    }

    public void CloseAlert()
    {
        // Once the hold has ended, the normal exit is already running.
        if (delayOver == true) { return; }
        if (finishedAppearing == false)
        {
            delayToUse = 0.1f;
        }
        else
        {
            float AnimationTime = 0.1f;
            // Killing outSeq drops its pending reparent and destroy, so both are done here
            // instead.
            outSeq.Kill();
            this.transform.DOMoveY(0.2f, AnimationTime).SetRelative(true).SetEase(Ease.OutSine);
            alertObject.parent = this.transform;
            messageObject.parent = this.transform;
            Material childOneMaterial = this.transform.GetChild(0).GetComponent<MeshRenderer>().material;
            childOneMaterial.DOColor(childOneMaterial.color.CopyAndSetAlpha(0f), AnimationTime);
            Material childTwoMaterial = this.transform.GetChild(1).GetComponent<MeshRenderer>().material;
            childTwoMaterial.DOColor(childTwoMaterial.color.CopyAndSetAlpha(0f), AnimationTime);
            TextMesh alertTM = alertObject.GetComponent<TextMesh>();
            DOTween.ToAlpha(() => alertTM.color, x => alertTM.color = x, 0f, AnimationTime);
            TextMesh messageTM = messageObject.GetComponent<TextMesh>();
            DOTween.ToAlpha(() => messageTM.color, x => messageTM.color = x, 0f, AnimationTime).OnComplete(() => { Destroy(this.gameObject); });
        }
        
    }

    // Update is called once per frame
    void Update()
    {

    }
}
