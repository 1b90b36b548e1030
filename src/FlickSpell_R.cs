/*
 * Plays a right-hand flick demonstration: the hand grows in and then plays its clip, while a fire
 * orb respawns on the hand and is flung off once the clip passes a set phase. Callers fade a stick
 * and caption in or out. After Initialize, a line grows from the left hand's spell position to
 * this object and then retracts.
 */
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;
using UnityEngine.SceneManagement;

public class RightFlickExample : MonoBehaviour
{
    Animation anim;
    /// <summary>
    /// 0 respawns the orb on the hand, 1 waits for the release phase, and 2 waits for the clip to
    /// wrap before returning to 0.
    /// </summary>
    int CurrentFlickState;
    Transform FireOrb;
    Transform FireOrbParent;
    Vector3 FireOrbScale;
    Vector3 FireOrbPos;
    Transform FlickText;
    TextMesh FlickTextMesh;
    Transform FlickStick;
    float FlickStickOriginalX;
    Transform RightHandAnchor;

    L_HandMovementV2 LeftHand;
    float HandToMeTimer = 0f;
    LineRenderer HandToMeLine;
    public TextMesh GetTextMesh(){
        return FlickTextMesh;
    }

    void Start()
    {
        RightHandAnchor = transform.FindRecurse("RightHandAnchor");
        anim = RightHandAnchor.GetComponent<Animation>();
        CurrentFlickState = 0;
        FireOrb = transform.FindRecurse("FireOrb");
        FireOrbParent = FireOrb.parent;
        FireOrbScale = FireOrb.localScale;
        FireOrb.localScale = Vector3.zero;
        FireOrb.DOScale(FireOrbScale, 0.5f).SetDelay(1);
        FireOrbPos = FireOrb.transform.localPosition;

        FlickText = transform.FindRecurse("FlickText");
        FlickTextMesh = FlickText.GetComponent<TextMesh>();
        FlickTextMesh.color = FlickTextMesh.color.CopyAndSetAlpha(0f);
        FlickStick = transform.FindRecurse("Stick");
        FlickStickOriginalX = FlickStick.localScale.x;
        FlickStick.localScale = FlickStick.localScale.ChangeX(0);

        RightHandAnchor.localScale = Vector3.zero;
        RightHandAnchor.DOScale(1, 2).OnComplete(()=>anim.Play());
        // Stopped here so the flick clip only starts from the OnComplete callback, once the hand
        // has finished growing.
        anim.Stop();
    }
    void DelayInit(){

    }
    public void Initialize(L_HandMovementV2 leftHand, R_HandMovementV2 rightHand){
        LeftHand = leftHand;
        HandToMeLine = GetComponent<LineRenderer>();
        // Runs the timer from 0 to 2.1 over 3 seconds; going past 2 lets Update reach the branch
        // that clears the line.
        DOTween.To(()=>HandToMeTimer, x=>HandToMeTimer = x, 2.1f, 3f);
    }

    public void ShowStick(){
        // Looked up again so this works even if it is called before Start has cached these.
        FlickStick = transform.FindRecurse("Stick");
        FlickText = transform.FindRecurse("FlickText");
        if(FlickStickOriginalX == 0) // else Start has kept the width before hiding the stick
            FlickStickOriginalX = FlickStick.localScale.x;
        FlickTextMesh = FlickText.GetComponent<TextMesh>();
        DOTween.ToAlpha(()=>FlickTextMesh.color, x=>FlickTextMesh.color = x, 1f, 1.5f);
        FlickStick.DOScaleX(FlickStickOriginalX, 2);
    }

    public void HideStick(){
        FlickStick.DOScaleX(0,0.5f);
        RightHandAnchor.DOScale(0, 1);

    }
    // Update is called once per frame
    void Update()
    {
        // Fractional part of the clip's normalized time, which is the phase within the current
        // loop: 2.6 gives 0.6.
        float t = anim["FlickExample"].normalizedTime - (int)anim["FlickExample"].normalizedTime;
        if(CurrentFlickState == 0){
            FireOrb.parent = FireOrbParent;
            FireOrb.localScale = Vector3.zero;
            FireOrb.localPosition = FireOrbPos;
            FireOrb.DOScale(FireOrbScale, 0.2f);
            CurrentFlickState = 1;
        }
        if(CurrentFlickState == 1 && t > 0.525f){
            var right = RightHandAnchor.right;
            // Detached so the hand does not carry the orb during its relative world-space move of
            // 2 units against the hand's right axis.
            FireOrb.parent = null;
            FireOrb.DOScale(0, 0.4f);
            FireOrb.DOMove(right * -2, 0.4f).SetRelative(true).SetEase(Ease.OutSine);
            
            CurrentFlickState = 2;
        }
        if(CurrentFlickState == 2){
            // Returns to 0 once the phase has wrapped into the start of the next loop.
            if(t >= 1 || t <= 0.2f){
                CurrentFlickState = 0;
            }
        }

        // Hand to me
        if(HandToMeLine && HandToMeTimer < 2){
            // During the first second the far end grows from the left hand toward this object; a
            // timer of 0.5 puts it at the midpoint.
            if(HandToMeTimer < 1){
                var a = LeftHand.GetSpellPositionObject().position;
                var b = transform.position;
                HandToMeLine.SetPosition(0, a);
                HandToMeLine.SetPosition(1, a + (b-a) * HandToMeTimer);
            }else{
                var a = LeftHand.GetSpellPositionObject().position;
                var b = transform.position;
                // During the second second the near end slides in: at 1.5 it sits halfway, and at
                // 2 both ends meet at this object.
                HandToMeLine.SetPosition(0, b + (a-b) * (2 - HandToMeTimer));
                HandToMeLine.SetPosition(1, b);
            }
        }else if(HandToMeLine){
            // Before Initialize the line is null and neither branch runs.
            HandToMeLine.positionCount = 0;
        }
    }
    public void Deinit(){
        FlickStick.DOScaleX(0,0.5f);
        RightHandAnchor.DOScale(0, 0.5f);
    }
}
