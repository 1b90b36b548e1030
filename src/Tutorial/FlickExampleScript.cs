/*
 * Runs a looping tutorial demo of a hand flicking a fire orb beside the player's hands and counts
 * the player's own flicks. Start grows the hand and orb from zero; when the hand finishes,
 * DelayInit starts the animation and fades in the caption and bar. Update drives the orb through a
 * small state machine keyed to the animation's loop fraction and watches both hands' held lists;
 * Initialize must supply the hands before the first Update.
 */
using DG.Tweening;
using UnityEngine;
using ExtensionMethods;

public class FlickExampleScript : MonoBehaviour {

    Animation anim;
    int CurrentFlickState;
    Transform FireOrb;
    Transform FireOrbParent;
    Transform RightHandAnchor;
    Vector3 FireOrbScale;
    Vector3 FireOrbPos;
    Transform FlickText;
    TextMesh FlickTextMesh;
    Transform FlickStick;
    float FlickStickOriginalX;
    L_HandMovementV2 LeftHand;
    R_HandMovementV2 RightHand;
    bool HasBall;
    int flickCount;

    void Start() {


        RightHandAnchor = transform.FindRecurse("RightHandAnchor");
        anim = RightHandAnchor.GetComponent<Animation>();
        CurrentFlickState = -1;
        FireOrb = transform.FindRecurse("FireOrb");
        FireOrbParent = FireOrb.parent;
        FireOrbScale = FireOrb.localScale;
        FireOrb.localScale = Vector3.zero;
        FireOrb.DOScale(FireOrbScale, 0.4f);
        FireOrbPos = FireOrb.transform.localPosition;

        RightHandAnchor.localScale = Vector3.zero;
        RightHandAnchor.DOScale(1f, 0.5f).OnComplete(DelayInit);
        
        FlickText = transform.FindRecurse("FlickText");
        FlickTextMesh = FlickText.GetComponent<TextMesh>();
        FlickTextMesh.color = FlickTextMesh.color.CopyAndSetAlpha(0f);

        FlickStick = transform.FindRecurse("Stick");
        FlickStickOriginalX = FlickStick.localScale.x;
        FlickStick.localScale = FlickStick.localScale.ChangeX(0f);
    }

    void DelayInit() {
        anim.Play();
        CurrentFlickState = 0;
        FlickTextMesh.color = FlickTextMesh.color.CopyAndSetAlpha(0f);
        FlickStick.localScale = FlickStick.localScale.ChangeX(0f);
        DOTween.ToAlpha(() => FlickTextMesh.color, x => FlickTextMesh.color = x, 1f, 0.3f);
        FlickStick.DOScaleX(FlickStickOriginalX, 0.3f);
    }    

    public void Initialize(L_HandMovementV2 leftHand, R_HandMovementV2 rightHand) {
        LeftHand = leftHand;
        RightHand = rightHand;
        HasBall = false;
    }
	
	void Update () {

        // Fractional part of normalizedTime, the position inside the current loop; 2.75 gives
        // 0.75.
        float f = anim["FlickExample"].normalizedTime - (int)anim["FlickExample"].normalizedTime;
        // State -1 waits for DelayInit; 0 resets the orb onto its parent, 1 waits to throw it, 2
        // waits for the loop to wrap.
        if (CurrentFlickState == 0) {
            FireOrb.parent = FireOrbParent;
            FireOrb.localScale = Vector3.zero;
            FireOrb.localPosition = FireOrbPos;
            FireOrb.DOScale(FireOrbScale, 0.2f);
            CurrentFlickState = 1;
        }

        if (CurrentFlickState == 1 && f > 0.7f) {
            
            Vector3 force = RightHandAnchor.up;
            FireOrb.parent = null;
            FireOrb.DOScale(0f, 0.4f);
            // Detached from the hand, the orb travels 2 units opposite the hand's up axis while
            // shrinking away.
            FireOrb.DOMove(force * -2f, 0.4f).SetRelative().SetEase(Ease.OutSine);
            CurrentFlickState = 2;
        }

        // f = 1, reset
        if (CurrentFlickState == 2) {
            // Returns to state 0 once the new loop starts, with f at 0.2 or below.
            if (f >= 1f || f <= 0.2f)
                CurrentFlickState = 0;
        }

        Vector3 handPos = (LeftHand.transform.position + RightHand.transform.position) * 0.5f;
        // Follows the midpoint of both hands, offset by 1 in x and y; z stays unchanged.
        transform.position = transform.position.ChangeY(1 + handPos.y);
        transform.position = transform.position.ChangeX(1 + handPos.x);

        if (HasBall) {
            // A flick counts when something was held and both lists are now empty; the third one
            // removes the demo after 0.5 s.
            if (LeftHand.GetHeldElements().Count == 0 && RightHand.GetHeldElements().Count==0) {
                HasBall = false;
                DOTween.To(() => FlickTextMesh.color, x => FlickTextMesh.color = x, Color.green, 0.3f);
                FlickTextMesh.text = "Flick Example\nTry it again!";
                flickCount++;

                if (flickCount > 2)
                    Invoke("DeleteThis", 0.5f);
            }
        } else {
            if (LeftHand.GetHeldElements().Count > 0 || RightHand.GetHeldElements().Count > 0) {
                HasBall = true;
                DOTween.To(() => FlickTextMesh.color, x => FlickTextMesh.color = x, Color.white, 0.3f);
                FlickTextMesh.text = "Flick Example";
            }
        }

    }

    void DeleteThis() {
        Destroy(gameObject);
    }


}
