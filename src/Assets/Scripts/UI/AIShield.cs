/*
 * Sizes a shield between two tracked points while it is forming, then runs it as a timed,
 * damageable shield with a floating status display. SetToForming must be called first, because it
 * creates the status object that Update, FinalizeShield, PushShield and TakeDamage all use. While
 * IsForming is set, Update keeps placing and scaling the shield from LeftPoint, RightPoint,
 * Forward and Up. FinalizeShield switches it to activated, and Update then counts ShieldTime down
 * to zero, fades every part and destroys the object. TakeDamage and PushShield play DOTween
 * effects on the same children, and TakeDamage also takes time off the countdown.
 */
using DG.Tweening;
using ExtensionMethods;
using UnityEngine;

public class AIShield : MonoBehaviour
{
    public GameObject ShieldStatusPrefab;

    public Color RedActivatedColor;

    /// <summary>
    /// World positions of the two ends of the shield, read only in the forming branch of Update.
    /// </summary>
    [HideInInspector] public Vector3 LeftPoint;
    [HideInInspector] public Vector3 RightPoint;
    /// <summary>
    /// Forward and Up feed Quaternion.LookRotation, so Forward sets the direction the shield faces
    /// while forming.
    /// </summary>
    [HideInInspector] public Vector3 Forward; //Player pos
    [HideInInspector] public Vector3 Up;
    /// <summary>
    /// IsForming and IsActivated are set as a pair and choose which Update branch runs; when both
    /// are false, Update does nothing.
    /// </summary>
    [HideInInspector] public bool IsActivated;
    [HideInInspector] public bool IsForming;
    /// <summary>
    /// Seconds of shield life left, lowered every frame and by each hit; the default of 5 applies
    /// unless it is changed before FinalizeShield.
    /// </summary>
    [HideInInspector] public float ShieldTime = 5;
    /// <summary>
    /// Copied from ShieldTime at FinalizeShield and used as the denominator of the percentage shown
    /// on the status.
    /// </summary>
    private float InitialShieldTime;
    /// <summary>
    /// Created in SetToForming, then made a child of the shield in MoveToCenter, so it moves with
    /// pushes and is destroyed together with the shield.
    /// </summary>
    private GameObject ShieldStatus;

    private AudioSource ShieldAudio;

    private bool FinishedMoving;
    private Sequence moveSeq;
    private bool hasBeenPushed;
    /// <summary>
    /// Counts hits taken while activated; it sets how far the damage material dissolves.
    /// </summary>
    private int hitCount;

    void Start()
    {
    }

    /// <summary>
    /// Instantiates a new status object on every call, so it is meant to run once for each shield.
    /// </summary>
    public void SetToForming()
    {
        IsForming = true;
        IsActivated = false;

        ShieldStatus = Instantiate(ShieldStatusPrefab);
    }

    public void FinalizeShield()
    {
        IsActivated = true;
        IsForming = false;
        // Captured here because ShieldTime starts shrinking on the next activated Update.
        InitialShieldTime = ShieldTime;

        MoveToCenter();

        Color colorToUse = RedActivatedColor.CopyAndSetAlpha(0.7f);
        foreach (MeshRenderer mr in transform.GetChild(3).GetComponentsInChildren<MeshRenderer>()) //Second row is the Shield itself
        {
            // The tween runs for the whole lifetime, so the shield reaches the 0.7-alpha red as
            // ShieldTime would run out without hits.
            mr.material.DOColor(colorToUse, ShieldTime);
        }

        Material miniMat = transform.GetChild(0).GetComponent<MeshRenderer>().material;
        // Flashes the small mesh to 0.9 alpha in 0.1 s, then settles it at 0.3 alpha over 0.3 s.
        miniMat.DOColor(colorToUse.CopyAndSetAlpha(0.9f), 0.1f).OnComplete(() => 
        {
            miniMat.DOColor(colorToUse.CopyAndSetAlpha(0.3f), 0.3f);
        });


        // SetRelative makes this a 0.1-unit nudge along the shield's facing, not a move to a point
        // near the world origin.
        transform.DOMove(transform.forward * 0.1f, 0.1f).SetRelative();

        SFXManager.PlayShieldActivated(gameObject);
    }

    /// <summary>
    /// With duration fixed at 1, the shield travels distPercentage units along the normalized
    /// direction in 0.5 s. For example, 0.4 moves it 0.4 units while x and y grow by 1.3 times.
    /// </summary>
    public void PushShield(Vector3 PushDirection, float distPercentage)
    {
        float duration = 1f;
        PushDirection = PushDirection.normalized;

        if(moveSeq != null)
        {
            // Kills the previous push so two sequences never move the same transform; a killed
            // sequence does not run its OnComplete.
            moveSeq.Kill(); 
        }

        ShieldStatus.transform.DOKill();

        moveSeq = DOTween.Sequence();

        float actDuration = duration * 0.5f;
        float pushInDist = distPercentage * duration;
        float biggerSize = 1 + 0.3f * duration;

        Vector3 Goal = transform.position + PushDirection * pushInDist;
        // Scales from the current scale, so pushes made one after another compound. Z is kept so
        // the shield's depth stays the same.
        Vector3 BiggerSize = new Vector3(transform.localScale.x * biggerSize, transform.localScale.y * biggerSize, transform.localScale.z);

        moveSeq.Append(transform.DOMove(Goal, actDuration).SetEase(Ease.OutQuint));
        moveSeq.Insert(0, transform.DOScale(BiggerSize, actDuration).SetEase(Ease.OutQuint));

        Transform frontIcon = ShieldStatus.transform.GetChild(3);
        // A base scale of 2.5 after a push; TakeDamage resets to this value when hasBeenPushed is
        // set.
        frontIcon.DOScale(2.5f, actDuration * 0.5f);

        Material defMat = frontIcon.GetChild(0).GetComponent<MeshRenderer>().material;
        defMat.DOColor(defMat.color.CopyAndSetAlpha(1), actDuration);

        Material attMat = frontIcon.GetChild(1).GetComponent<MeshRenderer>().material;
        attMat.DOColor(attMat.color.CopyAndSetAlpha(1), actDuration);

        ShieldStatus.transform.GetChild(2).DOScale(0, actDuration); //Hides Shield Percentage
        ShieldStatus.transform.GetChild(0).DOScale(0.39f, actDuration); 
        ShieldStatus.transform.GetChild(1).DOScale(0.39f, actDuration);


        hasBeenPushed = true;
        SFXManager.PlayShieldMove(gameObject);

        // Passing true also finds trails on inactive objects, which is needed because they are
        // turned on here.
        TrailRenderer[] trailList = transform.GetComponentsInChildren<TrailRenderer>(true);
        foreach (TrailRenderer trail in trailList)
        {
            trail.gameObject.SetActive(true);
        }

        // The trails are fetched again when the move ends and hidden, so they show only while the
        // shield is moving.
        moveSeq.OnComplete(() =>
        {
            trailList = transform.GetComponentsInChildren<TrailRenderer>(true);
            foreach (TrailRenderer trail in trailList)
            {
                trail.gameObject.SetActive(false);
            }
        });
    }

    public void TakeDamage()
    {
        // Hits during forming or after expiry still play the sound below but change nothing else.
        if (IsActivated)
        {
            Color colorToUse = RedActivatedColor;

            Material miniMat = transform.GetChild(0).GetComponent<MeshRenderer>().material;
            miniMat.DOKill();
            miniMat.DOColor(new Color(0.75f, 0.75f, 0.75f, 0.2f), 0.1f).OnComplete(() =>
            {
                miniMat.DOColor(colorToUse.CopyAndSetAlpha(0.3f), 0.5f);
            });
            miniMat.DOFloat(0.2f, "_DissolveAmount", 0.1f).OnComplete(()=>
            {
                miniMat.DOFloat(0f, "_DissolveAmount", 0.5f);
            });

            float shieldShakeTime = 0.6f;
            float shieldShakeStrength = 0.01f;
            // Resetting to zero before each shake stops offsets from overlapping shakes adding up.
            transform.GetChild(0).localPosition = Vector3.zero;
            transform.GetChild(0).DOShakePosition(shieldShakeTime, shieldShakeStrength); //Native Start Position

            transform.GetChild(3).localPosition = Vector3.zero;
            transform.GetChild(3).DOShakePosition(shieldShakeTime, shieldShakeStrength); //http://dotween.demigiant.com/documentation.php#51z



            hitCount++;

            //Shield Percentage
            Material damageMat = transform.GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material;
            damageMat.DOKill();
            // Dips, then settles lower with each hit. Hit 1 goes to 0.40 and then 0.9; hit 3 goes
            // to 0.30 and then 0.7.
            damageMat.DOFloat(0.45f - hitCount * 0.05f, "_DissolveAmount", 0.2f).OnComplete(() => //First to 0
            {
                damageMat.DOFloat(1f - hitCount * 0.1f, "_DissolveAmount", 1f); //Return to the number
            });

            //Shield Status
            ShieldStatus.transform.GetChild(3).DOKill();


            ShieldStatus.transform.GetChild(3).localPosition = Vector3.zero;
            ShieldStatus.transform.GetChild(3).DOShakePosition(shieldShakeTime, 0.005f); //http://dotween.demigiant.com/documentation.php#51z


            // The punch starts from the base scale the icon has in its current mode, so repeated
            // punches do not drift.
            float multiplier = hasBeenPushed ? 2.5f : 1;
            ShieldStatus.transform.GetChild(3).localScale = new Vector3(multiplier, multiplier, multiplier);
            ShieldStatus.transform.GetChild(3).DOPunchScale(new Vector3(2, 2, 2), shieldShakeTime, 1, 0.2f).SetRelative(); //https://dotween.demigiant.com/documentation.php#64z


            Material frontIcon = ShieldStatus.transform.GetChild(0).GetComponent<MeshRenderer>().material;
            // DOKill first so that a new hit restarts the flash instead of stacking tweens on the
            // same material.
            frontIcon.DOKill();
            frontIcon.DOColor(Color.white.CopyAndSetAlpha(0.3f), 0.2f).OnComplete(() => //First to 0
            {
                frontIcon.DOColor(Color.white.CopyAndSetAlpha(1), 0.2f); //Return to the number
            });

            Material backIcon = ShieldStatus.transform.GetChild(1).GetComponent<MeshRenderer>().material;
            backIcon.DOKill();
            backIcon.DOColor(Color.white.CopyAndSetAlpha(0.3f), 0.2f).OnComplete(() => //First to 0
            {
                backIcon.DOColor(Color.white.CopyAndSetAlpha(1), 0.2f); //Return to the number
            });
            float taken = 0;
            // Tweens a counter from 0 to 1.2 over 0.2 s and subtracts each increment from
            // ShieldTime, so each hit removes 1.2 seconds smoothly.
            DOTween.To(() => taken, x => { ShieldTime -= x - taken; taken = x; }, 1.2f, 0.2f);
        }

        SFXManager.PlayShieldDamaged(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        // The shield sits midway between the points and faces Forward before the sizes are
        // measured, so the projections use the new axes.
        if (IsForming)
        {
            //Update scale based on position of two points
            Vector3 handsLine = (LeftPoint - RightPoint); //Difference between the hands 
            Vector3 Center = (LeftPoint + RightPoint) * 0.5f;
            transform.position = Center;
            transform.rotation = Quaternion.LookRotation(Forward, Up); //Look straight at player player


            // Projecting onto the shield's right and up axes turns the hand spread into width and
            // height. For example, a line of (0.6, 0.2, 0) with right = x gives a scale of 0.63 by
            // 0.21, with depth 0.4.
            float xSize = Vector3.Project(handsLine, transform.right).magnitude; //Finds the magnitue of the vectors through facing direction
            float ySize = Vector3.Project(handsLine, transform.up).magnitude;
            transform.localScale = new Vector3(xSize * 1.05f, ySize * 1.05f, 0.4f);

            //Status
            ShieldStatus.transform.rotation = transform.rotation;
            ShieldStatus.transform.position = LeftPoint;
            ShieldStatus.transform.position += ShieldStatus.transform.right * xSize * 0.1f;
            // Anchors the status at the left point, moved in by 10% of the width and 10% of the
            // height; the sign flips when the left point is below the right.
            ShieldStatus.transform.position -= ShieldStatus.transform.up * ySize * 0.1f * (Vector3.Dot(handsLine, transform.up) > 0f ? 1 : -1);

            // The status grows with the larger side but is capped at 0.4.
            float minscale = Mathf.Min(Mathf.Max(xSize, ySize), 0.4f);
            ShieldStatus.transform.localScale = new Vector3(minscale, minscale, 0.01f);
        }
        else if (IsActivated)
        {
            ShieldTime -= Time.deltaTime;
            // For example, 2.5 s left of 5 gives 0.5, so the text shows 50 and the tick turns 180
            // degrees.
            float percentage = ShieldTime / InitialShieldTime;
            ShieldStatus.transform.GetChild(2).GetComponent<TextMesh>().text = ((int)(percentage * 100)).ToString();
            UpdateTick(percentage);

            // Runs once, because IsActivated is cleared at the end of this block.
            if (ShieldTime <= 0) //Finish shield time and fade
            {
                Color colorToUse = RedActivatedColor;
                foreach (MeshRenderer mr in transform.GetChild(3).GetComponentsInChildren<MeshRenderer>()) //Second row is the Shield itself
                {
                    mr.material.DOKill();
                    mr.material.DOColor(colorToUse, 0.1f).OnComplete(()=>
                    {
                        mr.material.DOColor(colorToUse.CopyAndSetAlpha(0), 0.2f);
                    });
                }

                // The object is destroyed only after this 0.8 s dissolve, so the colour fades
                // below have time to play.
                transform.GetChild(0).GetComponent<MeshRenderer>().material.DOFloat(1, "_DissolveAmount", 0.8f).OnComplete(()=> 
                {
                    Destroy(gameObject);
                }); //Finish Word


                ShieldStatus.transform.DOShakePosition(0.15f, 0.02f);

                Transform child = ShieldStatus.transform.GetChild(3);
                Material frontChild = child.GetChild(0).GetComponent<MeshRenderer>().material;
                frontChild.DOColor(colorToUse, 0.1f).OnComplete(() => 
                {
                    frontChild.DOColor(colorToUse.CopyAndSetAlpha(0), 0.2f); //Return to the number
                });

                Material backChild = child.GetChild(1).GetComponent<MeshRenderer>().material;
                backChild.DOColor(colorToUse, 0.1f).OnComplete(() =>
                {
                    backChild.DOColor(colorToUse.CopyAndSetAlpha(0), 0.2f); //Return to the number
                });


                Material frontIcon = ShieldStatus.transform.GetChild(0).GetComponent<MeshRenderer>().material;
                frontIcon.DOColor(colorToUse, 0.1f).OnComplete(() => //First to 0
                {
                    frontIcon.DOColor(colorToUse.CopyAndSetAlpha(0), 0.2f); //Return to the number
                });
                
                Material backIcon = ShieldStatus.transform.GetChild(1).GetComponent<MeshRenderer>().material;
                backIcon.DOColor(colorToUse, 0.1f).OnComplete(() => //First to 0
                {
                    backIcon.DOColor(colorToUse.CopyAndSetAlpha(0), 0.2f); //Return to the number
                });

                TextMesh tm = ShieldStatus.transform.GetChild(2).GetComponent<TextMesh>();
                DOTween.To(()=>tm.color, x => tm.color = x, colorToUse, 0.1f).OnComplete(() =>
                {
                    DOTween.To(() => tm.color, x => tm.color = x, colorToUse.CopyAndSetAlpha(0), 0.1f);
                }); 

                // Turned off so the fading shield no longer collides or takes hits.
                GetComponent<BoxCollider>().enabled = false;

                SFXManager.PlayShieldActivated(gameObject);
                IsActivated = false;
            }
        }
    }

    private void MoveToCenter()
    {
        FinishedMoving = false;
        Vector3 a = transform.position; //Top
        // The value of a is not read again.
        a = transform.position + transform.up * transform.localScale.y * 0.4f; //Bottom

        // After parenting, the local move below is measured in the shield's scaled space.
        ShieldStatus.transform.parent = transform;
        ShieldStatus.transform.DOLocalMove(new Vector3(0,0.375f,0),0.3f).OnComplete(()=> { FinishedMoving = true; });
    }

    private void UpdateTick(float percentage)
    {
        // Clamps below zero, because hits can push ShieldTime under zero before expiry is handled.
        percentage = percentage < 0 ? 0 : percentage;
        ShieldStatus.transform.GetChild(3).transform.localEulerAngles = new Vector3(0,0,(1-percentage)*360);
    }
}
