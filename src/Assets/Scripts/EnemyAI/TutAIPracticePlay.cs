/*
 * Runs the practice-play stage of a tutorial as an Animator state. On entry, the tutorial figure
 * glides onto the real AI's position, enemy spawning starts, and the real AI is switched on. From
 * then on, each frame the tutorial hand models and head follow that AI. Every frame both wall
 * health bars are checked: the first drop of either to 50 or below pauses play to introduce
 * support spawns, and a later drop to 30 or below pauses play to teach the shield gesture with a
 * looping demonstration. Each pause clears followActualAI and deactivates the AI, and delayed
 * DOTween callbacks set it again and resume play.
 */
using UnityEngine;
using ExtensionMethods;
using OVR;
using DG.Tweening;

public class TutAIPracticePlay : StateMachineBehaviour
{
    /// <summary>
    /// Tutorial component on the animator's object; every other scene reference is reached through
    /// its TutorialManager.
    /// </summary>
    TutorialAI tutAI;
    GameObject tapInst;
    SimpleAI actualAI;
    /// <summary>
    /// True while the real AI is running and the tutorial models mirror it. It is cleared at each
    /// pause and when a wall reaches zero health.
    /// </summary>
    bool followActualAI;

    /// <summary>
    /// One-shot flags for the two pauses. The shield pause can only trigger after the support pause
    /// has been marked done.
    /// </summary>
    bool IntroSupport;
    bool IntroShield;
    /// <summary>
    /// Looping demonstration built by LoopShieldCreateAnimation; it is killed once the player has
    /// made enough shields.
    /// </summary>
    Sequence ShieldSequence;
    /// <summary>
    /// Demo shield currently being formed. A sequence callback sets it, and it is set back to null
    /// as soon as the shield is pushed away.
    /// </summary>
    GameObject CurrentShield;
    /// <summary>
    /// True between a demo shield's spawn and its finalize step, so OnStateUpdate keeps stretching
    /// the shield between the hand models.
    /// </summary>
    bool IsTracking;

    /// <summary>
    /// Turned on once the controller hint is shown; it enables the per-frame gesture checks in
    /// OnStateUpdate.
    /// </summary>
    bool CheckIfPlayerCreatedShield;
    /// <summary>
    /// Checked when the controller hint is due; if true, the hint is skipped.
    /// </summary>
    bool PlayerHasCreatedShield;

    /// <summary>
    /// The gesture's shield counter as read on the previous frame, used to spot the steps from 1 to
    /// 2 and from 2 to 3.
    /// </summary>
    int CreatedShieldCounter;

    /// <summary>
    /// Cached once on entry for the zero-health check at the end of OnStateUpdate.
    /// </summary>
    WallHealthBarV2 RedHealthBar;
    WallHealthBarV2 BlueHealthBar;


    /// <summary>
    /// Caches scene references and starts the entry: black screens move to z 20 over 1 s and the
    /// red wall becomes vulnerable. The figure then tweens to the real AI over 3 s, and the rest of
    /// the sequence continues when it arrives.
    /// </summary>
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        tutAI = animator.GetComponent<TutorialAI>();
        actualAI = tutAI.TutorialManager.actualAI;

        tapInst = tutAI.TutorialManager.TapInstruction;

        RedHealthBar = tutAI.TutorialManager.RedWallHealth.GetComponent<WallHealthBarV2>();
        BlueHealthBar = tutAI.TutorialManager.BlueWallHealth.GetComponent<WallHealthBarV2>();
 
        tutAI.TutorialManager.BlackScreens.transform.DOMoveZ(20.0f, 1.0f);

        tutAI.TutorialManager.MakeRedWallVulerable();
        // Order on arrival: enemy spawning starts and the text is removed at once, then
        // StartActualAI runs one second later, about 4 s after entry.
        tutAI.transform.DOMove(actualAI.transform.position, 3.0f).OnComplete(
            delegate
            {
                tutAI.TutorialManager.elementSpawner.InitTutorialEnemySpawn();
                tutAI.RemoveText();
                DOTween.Sequence().SetDelay(1.0f).OnComplete(
                    delegate
                    {
                        StartActualAI();
                    }
                );
            }
        );

        // Plane Effect
        tutAI.TutorialManager.SplitPlane.enabled = true;
        // Alpha is set to 0 first so the 3.5 s fade always starts from invisible and ends at 0.1.
        Material Mat = tutAI.TutorialManager.SplitPlane.material;
        Mat.color = Mat.color.CopyAndSetAlpha(0.0f);
        Mat.DOColor(Mat.color.CopyAndSetAlpha(0.1f), 3.5f);

        IntroSupport = false;
        IntroShield = false;

        IsTracking = false;
        CheckIfPlayerCreatedShield = false;
        PlayerHasCreatedShield = false;

        CreatedShieldCounter = 0;
    }

    /// <summary>
    /// Called from the entry sequence. Setting followActualAI here starts the mirroring in
    /// OnStateUpdate.
    /// </summary>
    void StartActualAI()
    {
        actualAI.ActivateAI();
        followActualAI = true;
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Thresholds apply to either wall. Support is introduced at 50 or below, the shield at 30
        // or below.
        float LittleHealth = 50.0f;
        float NoHealth = 30.0f;
        // Set when a wall is under the current threshold; it skips the mirroring block below for
        // this frame.
        bool IsIntroducing = false;

        // Because of the else-if, the shield check only runs on frames after IntroSupport has been
        // set.
        if (!IntroSupport)
        {
            if(tutAI.TutorialManager.RedWallHealth.GetComponent<WallHealthBarV2>().Health <= LittleHealth ||
                tutAI.TutorialManager.BlueWallHealth.GetComponent<WallHealthBarV2>().Health <= LittleHealth)
            {
                IsIntroducing = true;
                // The pause starts only while the real AI is running. If it isn't, the frame just
                // skips mirroring, and IntroSupport stays false so the check repeats.
                if (followActualAI)
                {
                    followActualAI = false;
                    actualAI.DeactivateAI();

                    tutAI.TutorialManager.MakeRedWallInvul();
                    tutAI.TutorialManager.BlackScreens.transform.DOMoveZ(6, 1.0f);  
                    tutAI.transform.forward = new Vector3(0.0f, 0.0f, 1.0f);
                    // One second after the pause starts: the text box and support spawn appear,
                    // and each wall under 60 gets TakeDamage with the negative gap to 60. For
                    // example, health 45 passes -15.
                    DOTween.Sequence().SetDelay(1.0f).OnComplete(
                        delegate
                        {
                            tutAI.AddTextBox(new Vector3(0.0f, 3.9f, -8.0f), new Vector3(5.2f, 1.6f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f), "These will provide you with extra buffs!\nGood luck aiming for them!");
                            tutAI.DoTalkAnimation3();

                            tutAI.TutorialManager.SupportManager.enabled = true;
                            tutAI.TutorialManager.SupportManager.DoTutorialSpawn();
                            WallHealthBarV2 HealthBar = tutAI.TutorialManager.RedWallHealth.GetComponent<WallHealthBarV2>();
                            if (HealthBar.Health < LittleHealth + 10.0f)
                            {
                                HealthBar.TakeDamage(HealthBar.Health - (LittleHealth + 10.0f));
                            }

                            HealthBar = tutAI.TutorialManager.BlueWallHealth.GetComponent<WallHealthBarV2>();
                            if (HealthBar.Health < LittleHealth + 10.0f)
                            {
                                // Only the blue wall's amount is also sent to the hand health
                                // display.
                                tutAI.TutorialManager.HandHealthDisplay.TakeDamage(HealthBar.Health - (LittleHealth + 10.0f));
                                HealthBar.TakeDamage(HealthBar.Health - (LittleHealth + 10.0f));
                            }
                        }
                    );
                    // This 7 s timer runs from the same frame as the 1 s one, so the support text
                    // stays about 6 s. The screens then move back, and one second later the AI
                    // resumes and the text is cleared.
                    DOTween.Sequence().SetDelay(7.0f).OnComplete(
                        delegate
                        {
                            tutAI.TutorialManager.MakeRedWallVulerable();
                            tutAI.TutorialManager.BlackScreens.transform.DOMoveZ(20.0f, 1.0f);
                            DOTween.Sequence().SetDelay(1.0f).OnComplete(
                                delegate
                                {
                                    followActualAI = true;
                                    actualAI.ActivateAI();

                                    tutAI.RemoveText();
                                }
                            );
                        }
                    );

                    // Set inside the guard, so a pause is started at most once.
                    IntroSupport = true;
                }
            }
        }
        else if (!IntroShield)
        {
            if (tutAI.TutorialManager.RedWallHealth.GetComponent<WallHealthBarV2>().Health <= NoHealth ||
                tutAI.TutorialManager.BlueWallHealth.GetComponent<WallHealthBarV2>().Health <= NoHealth)
            {
                IsIntroducing = true;
                if (followActualAI)
                {
                    followActualAI = false;
                    actualAI.DeactivateAI();

                    tutAI.TutorialManager.MakeRedWallInvul();
                    tutAI.TutorialManager.BlackScreens.transform.DOMoveZ(6.0f, 1.0f);
                    tutAI.transform.forward = new Vector3(0.0f, 0.0f, 1.0f);
                    // The figure moves to a fixed spot in front of the player over 3 s; both
                    // timers below start when it arrives.
                    tutAI.transform.DOMove(new Vector3(0.0f, 2.0f, -4.15f), 3.0f).OnComplete(
                        delegate
                        {
                            tutAI.AddTextBox(new Vector3(0.0f, 1.8f, 1.0f), new Vector3(3.0f, 1.0f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f), "You seem to be getting hit alot,\ntry creating a shield!");
                            
                            // Seven seconds after arrival, unless PlayerHasCreatedShield is set,
                            // the tap hint scales up from zero and points at both controllers. The
                            // controllers and their lights are also shown, and gesture checking
                            // starts.
                            DOTween.Sequence().SetDelay(7.0f).OnComplete(
                                delegate
                                {
                                    if (PlayerHasCreatedShield) return;

                                    Light LeftLight = tutAI.TutorialManager.LeftControllerLight;
                                    Light RightLight = tutAI.TutorialManager.RightControllerLight;
                                    
                                    tapInst.SetActive(true);
                                    tapInst.GetComponent<TutPickupInstruction>().HasShownController = true;
                                    tapInst.GetComponent<TutPickupInstruction>().PointAtBothControllers();
                                    tapInst.transform.localScale = Vector3.zero;
                                    tapInst.transform.DOScale(1.25f, 0.9f);

                                    // The hint's child text mesh is found by name anywhere under
                                    // it and reworded for the two-controller gesture.
                                    TextMesh TutText = tapInst.transform.FindRecurse("Text").GetComponent<TextMesh>();
                                    TutText.text = "Hold down when both\ncontrollers are close";
                                    TutText.characterSize = 0.8f;

                                    OvrAvatar LocalAvatar = tutAI.LeftHand.transform.parent.Find("LocalAvatar").GetComponent<OvrAvatar>();
                                    LocalAvatar.ShowLeftController(true);
                                    LocalAvatar.ShowRightController(true);
                                    CheckIfPlayerCreatedShield = true;
                                    LeftLight.gameObject.SetActive(true);
                                    RightLight.gameObject.SetActive(true);
                                }
                            );
                            // Fires 4 s before the hint. It swaps in the instruction text, starts
                            // the looping demo and enables the left hand's shield ability.
                            DOTween.Sequence().SetDelay(3.0f).OnComplete(
                                delegate
                                {
                                    tutAI.AddTextBox(new Vector3(0.0f, 1.8f, 1.0f), new Vector3(3.0f, 1.0f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f), "Pinch your hands together,\nand pull your hands apart.");
                                    LoopShieldCreateAnimation();
                                    tutAI.LeftHand.SetShieldAbility(true);
                                }
                            );
                        }
                    );

                    IntroShield = true;
                }
            }
        }

        // While following, the hand models move 10% of the way to the real AI's hands each frame,
        // so they trail slightly behind. Their rotations and the head position are copied exactly.
        if (!IsIntroducing)
        {
            if (followActualAI)
            {
                // Reapplied every following frame, so the red wall stays vulnerable outside the
                // pauses.
                tutAI.TutorialManager.MakeRedWallVulerable();
                tutAI.LeftHandModel.transform.position = Vector3.Lerp(tutAI.LeftHandModel.transform.position, actualAI.leftHand.transform.position, 0.1f);
                tutAI.LeftHandModel.transform.rotation = actualAI.leftHand.transform.rotation;
                tutAI.RightHandModel.transform.position = Vector3.Lerp(tutAI.RightHandModel.transform.position, actualAI.rightHand.transform.position, 0.1f);
                tutAI.RightHandModel.transform.rotation = actualAI.rightHand.transform.rotation;
                tutAI.MainHead.transform.position = actualAI.transform.position;
            }
        }

        // The unity null check also stops this once CurrentShield is cleared or destroyed. Forward
        // and up are fixed world axes, so only the endpoints follow the hands.
        if(IsTracking && CurrentShield)
        {
            AIShield AI_Shield = CurrentShield.GetComponent<AIShield>();
            AI_Shield.LeftPoint = tutAI.LeftHandModel.transform.position;
            AI_Shield.RightPoint = tutAI.RightHandModel.transform.position;
            AI_Shield.Forward = Vector3.forward;
            AI_Shield.Up = Vector3.up;
        }

        if (CheckIfPlayerCreatedShield)
        {
            // Taken from the left hand, where the shield ability was enabled.
            GestureShield2 ShieldGesture = tutAI.LeftHand.GetShieldGesture();

            Light RightLight = tutAI.TutorialManager.RightControllerLight;
            // The right light being active marks that the hint is still shown. Turning the lights
            // off here means this hide step runs only once.
            if (RightLight.gameObject.activeSelf &&
                    ShieldGesture.IsDeploying)
            {
                tapInst.transform.DOScale(0.0f, 0.5f).OnComplete(
                    delegate
                    {
                        tapInst.SetActive(false);
                    }
                );
                
                OvrAvatar LocalAvatar = tutAI.LeftHand.transform.parent.Find("LocalAvatar").GetComponent<OvrAvatar>();
                LocalAvatar.ShowLeftController(false);
                LocalAvatar.ShowRightController(false);

                Light LeftLight = tutAI.TutorialManager.LeftControllerLight;
                LeftLight.gameObject.SetActive(false);
                RightLight.gameObject.SetActive(false);
            }

            // Counter steps are found by comparing with the previous frame's value. Going from 1
            // to 2 clears the instruction text, and reaching 3 or more from 2 or more ends the
            // lesson.
            if(ShieldGesture.CreatedShieldCounter > 0.0f)
            {
                if(CreatedShieldCounter == 1.0f && ShieldGesture.CreatedShieldCounter == 2.0f)
                {
                    tutAI.RemoveText();
                }

                if(CreatedShieldCounter >= 2.0f && ShieldGesture.CreatedShieldCounter >= 3.0f)
                {
                    tutAI.AddTextBox(new Vector3(0.0f, 1.8f, 1.0f), new Vector3(3.0f, 1.0f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f), "Awesome! And with that,\nyou're ready for the game!");

                    // Cleared first so the ending runs once. The demo loop stops, and any demo
                    // shield in mid-formation is finalized rather than left forming.
                    CheckIfPlayerCreatedShield = false;
                    if (ShieldSequence != null) ShieldSequence.Kill();
                    if (CurrentShield) CurrentShield.GetComponent<AIShield>().FinalizeShield();
                    // Three seconds after the praise text, the screens move back and the figure
                    // returns to the AI over 3 s before the AI resumes. Meanwhile, each wall under
                    // 40 gets the negative gap to 40; health 25 passes -15.
                    DOTween.Sequence().SetDelay(3.0f).OnComplete(
                            delegate
                            {
                                tutAI.TutorialManager.MakeRedWallVulerable();
                                tutAI.TutorialManager.BlackScreens.transform.DOMoveZ(20.0f, 1.0f);
                                tutAI.RemoveText();
                                
                                tutAI.transform.DOMove(actualAI.transform.position, 3.0f).OnComplete(
                                    delegate
                                    {
                                        followActualAI = true;
                                        actualAI.ActivateAI();
                                    }
                                );

                                float MinHealth = 40.0f;
                                WallHealthBarV2 HealthBar = tutAI.TutorialManager.RedWallHealth.GetComponent<WallHealthBarV2>();
                                if (HealthBar.Health < MinHealth)
                                {
                                    HealthBar.TakeDamage(HealthBar.Health - (MinHealth));
                                }

                                HealthBar = tutAI.TutorialManager.BlueWallHealth.GetComponent<WallHealthBarV2>();
                                if (HealthBar.Health < MinHealth)
                                {
                                    tutAI.TutorialManager.HandHealthDisplay.TakeDamage(HealthBar.Health - (MinHealth));
                                    HealthBar.TakeDamage(HealthBar.Health - (MinHealth));
                                }
                            }
                    );
                }
            }
            // Stored after the checks, so the comparisons above always see the previous frame's
            // count.
            CreatedShieldCounter = ShieldGesture.CreatedShieldCounter;
        }

        // Checked every frame regardless of pauses. Either wall at zero or below stops the real AI
        // and the mirroring.
        if(RedHealthBar.Health <= 0.0f || BlueHealthBar.Health <= 0.0f)
        {
            followActualAI = false;
            actualAI.DeactivateAI();
        }
    }

    /// <summary>
    /// Builds one DOTween sequence with two demonstration cycles, each placed by Insert at absolute
    /// times. The right hand throws the first shield and the left hand throws the second.
    /// SetLoops(-1) makes the sequence repeat forever.
    /// </summary>
    void LoopShieldCreateAnimation()
    {
        ShieldSequence = DOTween.Sequence();

        // Gather step: both hands move to x ±0.125 over 0.2 s.
        float MoveToGatherTime = 0.2f;
        ShieldSequence.Insert(0.0f, tutAI.LeftHandModel.transform.DOLocalMove(new Vector3(
            0.125f, 0.0f, -0.75f), MoveToGatherTime));
        ShieldSequence.Insert(0.0f, tutAI.RightHandModel.transform.DOLocalMove(new Vector3(
            -0.125f, 0.0f, -0.75f), MoveToGatherTime));

        float GatherTime = MoveToGatherTime;
        // An empty sequence with a 0.01 s delay acts as a timed callback. At 0.2 s it spawns the
        // ready effect midway between the hands, 0.3 ahead along -z. The effect scales to 5 in 0.1
        // s, shrinks after 0.3 s and is then destroyed.
        ShieldSequence.Insert(GatherTime, DOTween.Sequence().SetDelay(0.01f).OnComplete(
            delegate
            {
                GameObject ShieldReadyClone = Instantiate(tutAI.AIShieldReadyPrefab);
                ShieldReadyClone.transform.position = 0.5f * (tutAI.LeftHandModel.transform.position + tutAI.RightHandModel.transform.position);
                ShieldReadyClone.transform.forward = -Vector3.forward;
                ShieldReadyClone.transform.position = ShieldReadyClone.transform.position +
                    ShieldReadyClone.transform.forward * 0.3f;
                
                ShieldReadyClone.transform.localScale = Vector3.zero;
                ShieldReadyClone.transform.DOScale(5.0f, 0.1f);
                ShieldReadyClone.transform.GetChild(1).forward = Vector3.forward;
                DOTween.Sequence().SetDelay(0.3f).OnComplete(
                    delegate
                    {
                        ShieldReadyClone.transform.DOScale(0.0f, 0.2f).OnComplete(
                            delegate
                            {
                                Destroy(ShieldReadyClone);
                            }
                        );
                    }
                );
            }
            )
        );

        // At 0.6 s the hands pull apart diagonally over 0.8 s, reaching their end points at 1.4 s.
        float SeperateTime = 0.8f;
        ShieldSequence.Insert(GatherTime + 0.4f, tutAI.LeftHandModel.transform.DOLocalMove(new Vector3(
            1.2f, -1.0f, -0.75f), SeperateTime));
        ShieldSequence.Insert(GatherTime + 0.4f, tutAI.RightHandModel.transform.DOLocalMove(new Vector3(
            -1.2f, 1.0f, -0.75f), SeperateTime));

        // At the same moment the demo shield spawns in its forming state. IsTracking lets
        // OnStateUpdate stretch it between the separating hands.
        ShieldSequence.Insert(GatherTime + 0.4f, DOTween.Sequence().SetDelay(0.01f).OnComplete(
            delegate
            {
                IsTracking = true;
                CurrentShield = Instantiate(tutAI.AIShieldPrefab);
                CurrentShield.GetComponent<AIShield>().SetToForming();
            })
        );

        // 0.8 + 0.2 + 0.4 - 0.1 = 1.3 s, so the shield is finalized and tracking stops just before
        // the hands stop.
        float FinalizeDuration = SeperateTime + GatherTime + 0.4f - 0.1f;
        ShieldSequence.Insert(FinalizeDuration, DOTween.Sequence().SetDelay(0.01f).OnComplete(
            delegate
            {
                CurrentShield.GetComponent<AIShield>().FinalizeShield();
                IsTracking = false;
             })
        );

        // 0.8 + 0.2 + 0.4 + 0.1 = 1.5 s; both hands swing in to x ±0.6 over 0.7 s, ending at 2.2
        // s.
        float ForwardSwingDuration = SeperateTime + GatherTime + 0.4f + 0.1f;
        float ForwardSwingTime = 0.7f;
        ShieldSequence.Insert(ForwardSwingDuration, tutAI.LeftHandModel.transform.DOLocalMove(new Vector3(
            0.6f, 0.0f, -0.75f), ForwardSwingTime));
        ShieldSequence.Insert(ForwardSwingDuration, tutAI.RightHandModel.transform.DOLocalMove(new Vector3(
            -0.6f, 0.0f, -0.75f), ForwardSwingTime));

        // 1.5 + 0.7 + 1.0 = 3.2 s. The right hand winds up until 3.6 s, then strikes forward until
        // 3.8 s.
        float WindowUpTime = ForwardSwingDuration + ForwardSwingTime + 1.0f;
        float WindowUpDuration = 0.4f;
        float WindowUpPowerUpDuration = 0.2f;
        ShieldSequence.Insert(WindowUpTime, tutAI.RightHandModel.transform.DOLocalMove(new Vector3(
            -1.0f, -0.4f, -0.75f), WindowUpDuration));
        ShieldSequence.Insert(WindowUpTime + WindowUpDuration, tutAI.RightHandModel.transform.DOLocalMove(new Vector3(
                0.0f, 0.5f, -1.2f), WindowUpPowerUpDuration));

        // 3.2 + 0.4 + 0.1 = 3.7 s, halfway through the strike. The shield is pushed toward +x and
        // slightly up, and CurrentShield is cleared so tracking can't touch it again.
        float ShieldHitTime = WindowUpTime + WindowUpDuration + WindowUpPowerUpDuration * 0.5f;
        ShieldSequence.Insert(ShieldHitTime, DOTween.Sequence().SetDelay(0.01f).OnComplete(
            delegate
            {
                CurrentShield.GetComponent<AIShield>().PushShield(new Vector3(1.0f, 0.4f, 0.0f), 4.0f);
                CurrentShield = null;
            }
            )
        );

        // 3.2 + 0.4 + 0.2 + 0.1 = 3.9 s; the right hand returns to x -0.6 by 4.3 s.
        ForwardSwingDuration = WindowUpTime + WindowUpDuration + WindowUpPowerUpDuration + 0.1f;
        ForwardSwingTime = 0.4f;
        ShieldSequence.Insert(ForwardSwingDuration, tutAI.RightHandModel.transform.DOLocalMove(new Vector3(
            -0.6f, 0.0f, -0.75f), ForwardSwingTime));

        // At 4.4 s both hands regather over 0.2 s, and the second cycle starts from 4.6 s.
        float ForwardReattachDuration = ForwardSwingDuration + ForwardSwingTime + 0.1f;
        ShieldSequence.Insert(ForwardReattachDuration, tutAI.LeftHandModel.transform.DOLocalMove(new Vector3(
            0.125f, 0.0f, -0.75f), MoveToGatherTime));
        ShieldSequence.Insert(ForwardReattachDuration, tutAI.RightHandModel.transform.DOLocalMove(new Vector3(
            -0.125f, 0.0f, -0.75f), MoveToGatherTime));

        // Reassigned to 4.6 s; the steps below repeat the first cycle's timing offset from this
        // point.
        GatherTime = ForwardReattachDuration + MoveToGatherTime;
        ShieldSequence.Insert(GatherTime, DOTween.Sequence().SetDelay(0.01f).OnComplete(
            delegate
            {
                GameObject ShieldReadyClone = Instantiate(tutAI.AIShieldReadyPrefab);
                ShieldReadyClone.transform.position = 0.5f * (tutAI.LeftHandModel.transform.position + tutAI.RightHandModel.transform.position);
                ShieldReadyClone.transform.forward = -Vector3.forward;
                ShieldReadyClone.transform.position = ShieldReadyClone.transform.position +
                    ShieldReadyClone.transform.forward * 0.3f;
                
                ShieldReadyClone.transform.localScale = Vector3.zero;
                ShieldReadyClone.transform.DOScale(5.0f, 0.1f);
                ShieldReadyClone.transform.GetChild(1).forward = Vector3.forward;
                DOTween.Sequence().SetDelay(0.3f).OnComplete(
                    delegate
                    {
                        ShieldReadyClone.transform.DOScale(0.0f, 0.2f).OnComplete(
                            delegate
                            {
                                Destroy(ShieldReadyClone);
                            }
                        );
                    }
                );
            }
            )
        );

        SeperateTime = 0.8f;
        ShieldSequence.Insert(GatherTime + 0.4f, tutAI.LeftHandModel.transform.DOLocalMove(new Vector3(
            1.2f, -1.0f, -0.75f), SeperateTime));
        ShieldSequence.Insert(GatherTime + 0.4f, tutAI.RightHandModel.transform.DOLocalMove(new Vector3(
            -1.2f, 1.0f, -0.75f), SeperateTime));

        // At 5.0 s, the same time the hands start separating.
        ShieldSequence.Insert(GatherTime + 0.4f, DOTween.Sequence().SetDelay(0.01f).OnComplete(
            delegate
            {
                IsTracking = true;
                CurrentShield = Instantiate(tutAI.AIShieldPrefab);
                CurrentShield.GetComponent<AIShield>().SetToForming();
            }
            )
        );

        // 0.8 + 4.6 + 0.4 - 0.1 = 5.7 s, again just before separation ends at 5.8 s.
        FinalizeDuration = SeperateTime + GatherTime + 0.4f - 0.1f;
        ShieldSequence.Insert(FinalizeDuration, DOTween.Sequence().SetDelay(0.01f).OnComplete(
            delegate
            {
                CurrentShield.GetComponent<AIShield>().FinalizeShield();
                IsTracking = false;
            }
            )
        );
        
        // 5.9 s swing; the wind-up starts at 5.9 + 0.7 + 1.0 = 7.6 s.
        ForwardSwingDuration = SeperateTime + GatherTime + 0.4f + 0.1f;
        ForwardSwingTime = 0.7f;
        ShieldSequence.Insert(ForwardSwingDuration, tutAI.LeftHandModel.transform.DOLocalMove(new Vector3(
            0.6f, 0.0f, -0.75f), ForwardSwingTime));
        ShieldSequence.Insert(ForwardSwingDuration, tutAI.RightHandModel.transform.DOLocalMove(new Vector3(
            -0.6f, 0.0f, -0.75f), ForwardSwingTime));

        WindowUpTime = ForwardSwingDuration + ForwardSwingTime + 1.0f;
        WindowUpDuration = 0.4f;
        WindowUpPowerUpDuration = 0.2f;
        // Mirrored from the first cycle: the left hand winds up to +x and strikes.
        ShieldSequence.Insert(WindowUpTime, tutAI.LeftHandModel.transform.DOLocalMove(new Vector3(
            1.0f, -0.4f, -0.75f), WindowUpDuration));
        ShieldSequence.Insert(WindowUpTime + WindowUpDuration, tutAI.LeftHandModel.transform.DOLocalMove(new Vector3(
            0.0f, 0.5f, -1.2f), WindowUpPowerUpDuration));

        ShieldHitTime = WindowUpTime + WindowUpDuration + WindowUpPowerUpDuration * 0.5f;
        ShieldSequence.Insert(ShieldHitTime, DOTween.Sequence().SetDelay(0.01f).OnComplete(
            delegate
            {
                // Hit at 7.6 + 0.4 + 0.1 = 8.1 s, pushing toward -x, the mirror of the first
                // throw.
                CurrentShield.GetComponent<AIShield>().PushShield(new Vector3(-1.0f, 0.4f, 0.0f), 4.0f);
                CurrentShield = null;
            }
            )
        );

        ForwardSwingDuration = WindowUpTime + WindowUpDuration + WindowUpPowerUpDuration + 0.1f;
        ForwardSwingTime = 0.4f;
        // Starts at 8.3 s and ends at 8.7 s, the last tween, so each loop lasts 8.7 s.
        ShieldSequence.Insert(ForwardSwingDuration, tutAI.LeftHandModel.transform.DOLocalMove(new Vector3(
            0.6f, 0.0f, -0.75f), ForwardSwingTime));

        // -1 loops forever. Each pass rebuilds nothing, so the hands jump back into the first
        // gather tween from wherever this one leaves them.
        ShieldSequence.SetLoops(-1);
    }
}
