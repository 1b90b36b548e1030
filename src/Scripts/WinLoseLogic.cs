/*
 * Runs the end-of-match presentation for one player's board. SetWinner works only once; it records
 * the winner and the board's owner, tweens both lights, switches the music, plays a horn, and one
 * second later calls FadeEnvironment. FadeEnvironment fades the timers, health displays and split
 * planes and shuts down gestures and spawners, then sweeps a dissolving black plane across the
 * arena. When that sweep ends, ShowWinLose clones the win or lose score screen and staggers four
 * stat screens and then the button UI after it. Each stat screen is a prefab clone whose rings and
 * texts start hidden and tween back in, while its value text flickers through random numbers and
 * settles on one of the public stat fields. Start must run before SetWinner, because it caches the
 * scales the screens grow back to.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using DG.Tweening.Core;
using ExtensionMethods;

public class WinLoseLogic : MonoBehaviour {
    /// <summary>
    /// Prefabs cloned by DisplayScoreScreen. Only winLight's scale is cached in Start, and that one
    /// cached scale is used for whichever light is cloned.
    /// </summary>
    public GameObject winLight;
    public GameObject loseLight;

    /// <summary>
    /// Anchors for the score screen and its light. The red one is used when this board's owner is
    /// RED, and the blue one otherwise.
    /// </summary>
    public GameObject bluePos;
    public GameObject redPos;
    /// <summary>
    /// Height of the centre eye, sampled one second after SetWinner; TweenScoreEffects raises the
    /// score screen to 0.5 above it.
    /// </summary>
    private float eyePosition;

    /// <summary>
    /// Light components whose range SetWinner tweens; blueLight is taken from playerLight and
    /// redLight from enemyLight.
    /// </summary>
    public GameObject enemyLight;
    public GameObject playerLight;
    /// <summary>
    /// Both planes fade to transparent in FadeEnvironment; the one facing the opponent then gets
    /// black_lambert and sweeps in, depending on owner.
    /// </summary>
    public GameObject splitPlane;
    public GameObject splitPlaneEnemy;
    public GameObject walls;
    /// <summary>
    /// Shared material put on the sweeping split plane and on the walls, after which its
    /// _DissolveAmount is tweened to 0.
    /// </summary>
    public Material black_lambert;

    /// <summary>
    /// Looked up by child name in FadeWallHealth, so each needs Markings (children "1" to "40",
    /// PointNumber, PointText), Rings/Inner/Ring1, Rings/Outer/Ring2 and Ring3, LeftWall and
    /// RightWall.
    /// </summary>
    public GameObject redHealthDisplayer;
    public GameObject blueHealthDisplayer;
    /// <summary>
    /// Optional: the timers are faded only when both are assigned, and each needs a TimerV1 plus
    /// Border, Text and Header children.
    /// </summary>
    public GameObject redTimer;
    public GameObject blueTimer;

    /// <summary>
    /// Win/lose prefab pairs for each stat screen. The cached scales in Start are read from the win
    /// variants only, so lose variants are grown back to the win prefab's proportions.
    /// </summary>
    public GameObject winScoreScreen;
    public GameObject loseScoreScreen;
    public GameObject winDmgTakenScreen;
    public GameObject loseDmgTakenScreen;
    public GameObject winDpmScreen;
    public GameObject loseDpmScreen;
    public GameObject winDmgScreen;
    public GameObject loseDmgScreen;
    public GameObject winHeadShotScreen;
    public GameObject loseHeadShotScreen;
    public GameObject EndScreenButton;

    /// <summary>
    /// Each of these is null-checked in FadeEnvironment and only logs a message when missing,
    /// although gestureShield's hands are used before its check.
    /// </summary>
    public ElementSpawner elementSpawner;
    public SupportSpawner supportSpawner;
    public GestureShield2 gestureShield;
    public SupportDisplay supportDisplay;

    /// <summary>
    /// Every entry is scaled down to zero over 2 seconds at the end of FadeEnvironment.
    /// </summary>
    public List<GameObject> ObjectsToShrinkToZero;

    private Vector3 redProjectPosition;
    private Vector3 blueProjectPosition;
    /// <summary>
    /// Target scales cached in Start. Clones are zeroed when shown and tweened back toward these
    /// values.
    /// </summary>
    private Vector3 initLightScale;
    private Vector3 initScoreScreenScale;
    private Vector3 initDmgTakenScreenScale;
    private Vector3 initdpmScreenScale;
    private Vector3 initDmgScreenScale;
    private Vector3 initHeadShotScreenScale;
    /// <summary>
    /// Text scales captured from each new clone just before its text is hidden, so the pop-in tween
    /// returns the text to its prefab size.
    /// </summary>
    private Vector3 initScoreTextScale;
    private Vector3 initDmgTakenTextScale;
    private Vector3 initdpmTextScale;
    private Vector3 initDmgTextScale;
    private Vector3 initHeadShotTextScale;

    /// <summary>
    /// Final values the flicker tweens land on. They are read when each screen's text tweens are
    /// created, a few seconds into its animation, so they must be set before then.
    /// </summary>
    public float dpm;
    public int score;
    public int headShot;
    public int damageDeal;
    public int damageTaken;
    /// <summary>
    /// Value-text transforms of the most recently created screens; each Tween* method overwrites
    /// its own field.
    /// </summary>
    Transform scoreValueText;
    Transform dpmValueText;
    Transform dmgValueText;
    Transform dmgTakenValueText;
    Transform hsValueText;

    /// <summary>
    /// Holds a GameButtonUI that ShowButtonUI enables and fades in as the last step of ShowWinLose.
    /// </summary>
    public GameObject buttonUI;

    /// <summary>
    /// TIE exists, but SetWinner treats it as a non-RED winner: the red light fades, loser becomes
    /// RED, and unless the owner is also TIE the lose screens are shown.
    /// </summary>
    public enum PLAYER {
        BLUE,
        RED,
        TIE
    }

    private PLAYER winner;   // who won
    private PLAYER loser;    // who lost
    private PLAYER owner;    // which board I am
    /// <summary>
    /// One-shot guard so repeated end-of-game calls, including the G debug key, run the sequence
    /// once.
    /// </summary>
    private bool WinnerIsSet;

    /// <summary>
    /// Caches prefab scales and projection positions. It must run before SetWinner so that the
    /// Tween* methods have non-zero targets.
    /// </summary>
    void Start () {
        initLightScale = new Vector3 (winLight.transform.localScale.x,
        winLight.transform.localScale.y, winLight.transform.localScale.z);
        initScoreScreenScale = new Vector3 (winScoreScreen.transform.localScale.x,
        winScoreScreen.transform.localScale.y, winScoreScreen.transform.localScale.z);
        redProjectPosition = redPos.transform.position;
        blueProjectPosition = bluePos.transform.position;
        initdpmScreenScale = new Vector3 (winDpmScreen.transform.localScale.x,
        winDpmScreen.transform.localScale.y, winDpmScreen.transform.localScale.z);

        initDmgScreenScale = new Vector3 (winDmgScreen.transform.localScale.x,
        winDmgScreen.transform.localScale.y, winDmgScreen.transform.localScale.z);

        initDmgTakenScreenScale = new Vector3 (winDmgTakenScreen.transform.localScale.x,
        winDmgTakenScreen.transform.localScale.y, winDmgTakenScreen.transform.localScale.z);

        initHeadShotScreenScale = new Vector3 (winHeadShotScreen.transform.localScale.x,
        winHeadShotScreen.transform.localScale.y, winHeadShotScreen.transform.localScale.z);
        WinnerIsSet = false;
    }

    /// <summary>
    /// Entry point for the end of a match. Each step is started with tweens or delayed sequences,
    /// so the call returns at once and the rest plays out over time.
    /// </summary>
    public void SetWinner (PLAYER who_won, PLAYER i_am) {
        if (WinnerIsSet) {
            return;
        }
        WinnerIsSet = true;
        Light blueLight = playerLight.GetComponent<Light> ();
        Light redLight = enemyLight.GetComponent<Light> ();
        winner = who_won;
        owner = i_am;
        // Anything but RED counts as a blue-side win here. For example, who_won = TIE gives loser
        // = RED.
        loser = winner == PLAYER.RED ? PLAYER.BLUE : PLAYER.RED;
        // The winner's light flares to range 150 in 0.5s and then dies to 0 over 2s, while the
        // loser's light fades to 0 over 1s.
        if (who_won == PLAYER.RED) { //blue fades out
            DOTween.To (() => blueLight.range, x => blueLight.range = x, 0, 1.0f);
            DOTween.To (() => redLight.range, x => redLight.range = x, 150, 0.5f).OnComplete (() => {
                DOTween.To (() => redLight.range, x => redLight.range = x, 0, 2.0f);
            });
        } else { //red fades out
            DOTween.To (() => redLight.range, x => redLight.range = x, 0, 1.0f);
            DOTween.To (() => blueLight.range, x => blueLight.range = x, 150, 0.5f).OnComplete (() => {
                DOTween.To (() => blueLight.range, x => blueLight.range = x, 0, 2.0f);
            });
        }

        // Music fades out over 1s. An empty sequence with a 2s delay acts as a timer, so the win
        // or lose track starts after the fade has finished.
        BGMManager.FadeOut (1.0f);
        if (winner == owner) {
            // The win counter is bumped only when this board's owner won; the total counter below
            // is bumped on every accepted call.
            StatsManager.instance.Add ("Stats4-W", 1);
            Sequence s = DOTween.Sequence ().SetDelay (2.0f).OnComplete (() => {
                BGMManager.PlayWinBGM (0.1f, 0.2f);
            });
        } else {
            Sequence s = DOTween.Sequence ().SetDelay (2.0f).OnComplete (() => {
                BGMManager.PlayLoseBGM (0.1f, 0.2f);
            });
        }
        StatsManager.instance.Add ("Stats4-T", 1);
        GameObject obj = GameObject.Find ("2DSounds");
        SFXManager.PlaySFX (obj, SFXManager.instance.EndGameHornSFX);
        // After one second, FadeEnvironment starts the teardown and the eye height is sampled; the
        // score screen later reads that height.
        Sequence sequenceEnv = DOTween.Sequence ().SetDelay (1.0f).OnComplete (() => {
            FadeEnvironment ();
            eyePosition = OVRHandData.centerEye.transform.position.y;
        });
    }

    /// <summary>
    /// Called only as the completion of the split-plane sweep in FadeEnvironment. The score screen
    /// starts at once, and the other screens are placed on a timeline relative to it.
    /// </summary>
    private void ShowWinLose () {
        //win lose messages
        Sequence sequenceMain = DOTween.Sequence ();
        DisplayScoreScreen ();

        // sequenceMain has no tweens, so this callback does not wait for the score screen's
        // animation.
        sequenceMain.OnComplete (delegate () {
            // Offsets: dpm at 0.3s, damage at 1.0s, headshot and damage-taken together at 1.5s,
            // and the button at 8.0s. Each slot holds a tiny 0.01s-delay sequence used only for
            // its callback.
            Sequence sequenceDisplays = DOTween.Sequence ();
            sequenceDisplays.Insert (0.3f, DOTween.Sequence ().SetDelay (0.01f).OnComplete (delegate () {
                Showdpm ();
            }));
            sequenceDisplays.Insert (1.0f, DOTween.Sequence ().SetDelay (0.01f).OnComplete (delegate () {
                ShowDamage ();
            }));
            sequenceDisplays.Insert (1.5f, DOTween.Sequence ().SetDelay (0.01f).OnComplete (delegate () {
                ShowHeadShot ();
            }));
            sequenceDisplays.Insert (1.5f, DOTween.Sequence ().SetDelay (0.01f).OnComplete (delegate () {
                ShowDamageTaken ();
            }));
            sequenceDisplays.Insert (8.0f, DOTween.Sequence ().SetDelay (0.01f).OnComplete (delegate () {
                ShowButtonUI ();
            }));
        });
    }

    /// <summary>
    /// Debug trigger that ends the game as a blue win on a blue board; WinnerIsSet makes repeat
    /// presses do nothing.
    /// </summary>
    void Update () {
        if (Input.GetKeyDown (KeyCode.G)) {
            SetWinner (PLAYER.BLUE, PLAYER.BLUE);
        }
    }

    /// <summary>
    /// The component is enabled before FadeIn is called on it; FadeIn receives an empty callback.
    /// </summary>
    void ShowButtonUI () {
        buttonUI.GetComponent<GameButtonUI> ().enabled = true;
        buttonUI.GetComponent<GameButtonUI> ().FadeIn (delegate () { }, 1.0f, false);
    }

    /// <summary>
    /// Reading .material gives this renderer its own material instance, so fading one marking
    /// leaves other objects sharing the asset untouched.
    /// </summary>
    void FadeMaterial (Transform obj, float endVal, float time) {
        obj.GetComponent<MeshRenderer> ().material.DOFade (endVal, time);
    }

    /// <summary>
    /// Fades every health-display piece to alpha 0 over 2 seconds. A missing child name makes Find
    /// return null, and the following GetComponent call then throws.
    /// </summary>
    void FadeWallHealth () {
        Transform blueMarkings = blueHealthDisplayer.transform.Find ("Markings");
        Transform redMarkings = redHealthDisplayer.transform.Find ("Markings");

        // Markings are named "1" to "40", and the blue and red displays are faded in the same
        // pass.
        for (int i = 1; i <= 40; i++) {
            Transform blueMarking = blueMarkings.Find (i.ToString ());
            FadeMaterial (blueMarking, 0, 2.0f);
            Transform redMarking = redMarkings.Find (i.ToString ());
            FadeMaterial (redMarking, 0, 2.0f);
        }
        FadeMaterial (blueMarkings.Find ("PointNumber"), 0, 2.0f);
        FadeMaterial (blueMarkings.Find ("PointText"), 0, 2.0f);
        FadeMaterial (redMarkings.Find ("PointNumber"), 0, 2.0f);
        FadeMaterial (redMarkings.Find ("PointText"), 0, 2.0f);

        Transform blueRings = blueHealthDisplayer.transform.Find ("Rings");
        Transform blueInner = blueRings.Find ("Inner");
        Transform blueOuter = blueRings.Find ("Outer");
        FadeMaterial (blueInner.Find ("Ring1"), 0, 2.0f);
        FadeMaterial (blueOuter.Find ("Ring2"), 0, 2.0f);
        FadeMaterial (blueOuter.Find ("Ring3"), 0, 2.0f);
        Transform blueLeftWall = blueHealthDisplayer.transform.Find ("LeftWall");
        Transform blueRightWall = blueHealthDisplayer.transform.Find ("RightWall");
        FadeMaterial (blueLeftWall, 0, 2.0f);
        FadeMaterial (blueRightWall, 0, 2.0f);

        Transform redRings = redHealthDisplayer.transform.Find ("Rings");
        Transform redInner = redRings.Find ("Inner");
        Transform redOuter = redRings.Find ("Outer");
        FadeMaterial (redInner.Find ("Ring1"), 0, 2.0f);
        FadeMaterial (redOuter.Find ("Ring2"), 0, 2.0f);
        FadeMaterial (redOuter.Find ("Ring3"), 0, 2.0f);
        Transform redLeftWall = redHealthDisplayer.transform.Find ("LeftWall");
        Transform redRightWall = redHealthDisplayer.transform.Find ("RightWall");
        FadeMaterial (redLeftWall, 0, 2.0f);
        FadeMaterial (redRightWall, 0, 2.0f);
    }

    /// <summary>
    /// Starts the teardown: it fades the HUD, disables play and starts the plane sweep, whose
    /// completion launches ShowWinLose.
    /// </summary>
    public void FadeEnvironment () {
        if (redTimer && blueTimer) {
            // Disabling TimerV1 stops it from driving these objects while they fade; the border's
            // _Cutoff goes to 1 and the texts' alpha goes to 0 over 2 seconds.
            redTimer.GetComponent<TimerV1> ().enabled = false;
            Material border = redTimer.transform.Find ("Border").GetComponent<MeshRenderer> ().material;
            border.DOFloat (1.0f, "_Cutoff", 2);
            TextMesh redText = redTimer.transform.Find ("Text").GetComponent<TextMesh> ();
            DOTween.ToAlpha (() => redText.color, x => redText.color = x, 0, 2.0f);
            TextMesh redHeader = redTimer.transform.Find ("Header").GetComponent<TextMesh> ();
            DOTween.ToAlpha (() => redHeader.color, x => redHeader.color = x, 0, 2.0f);

            blueTimer.GetComponent<TimerV1> ().enabled = false;
            border = blueTimer.transform.Find ("Border").GetComponent<MeshRenderer> ().material;
            border.DOFloat (1.0f, "_Cutoff", 2);
            TextMesh blueText = blueTimer.transform.Find ("Text").GetComponent<TextMesh> ();
            DOTween.ToAlpha (() => blueText.color, x => blueText.color = x, 0, 2.0f);
            TextMesh blueHeader = blueTimer.transform.Find ("Header").GetComponent<TextMesh> ();
            DOTween.ToAlpha (() => blueHeader.color, x => blueHeader.color = x, 0, 2.0f);
        }

        FadeWallHealth ();

        Material splitMat1 = splitPlane.GetComponent<MeshRenderer> ().material;
        // Both split planes fade out over 0.4s. Only the enemy plane's fade carries the callback
        // that swaps materials and starts the sweep.
        splitMat1.DOColor (splitMat1.color.CopyAndSetAlpha (0), 0.4f);
        Material splitMat2 = splitPlaneEnemy.GetComponent<MeshRenderer> ().material;
        splitMat2.DOColor (splitMat2.color.CopyAndSetAlpha (0), 0.4f).OnComplete (delegate () {
            // A blue owner sweeps the enemy plane from z = 11 to -0.01, and a red owner sweeps
            // splitPlane from z = -11 to 0.01. Both sweeps are linear over 4s while the dissolve
            // runs, and either one calls ShowWinLose when it ends.
            if (owner == PLAYER.BLUE) {
                splitPlaneEnemy.GetComponent<MeshRenderer> ().material = black_lambert;
                splitPlaneEnemy.GetComponent<MeshRenderer> ().material.DOFloat (0.0f, "_DissolveAmount", 4.0f);
                splitPlaneEnemy.transform.position = splitPlaneEnemy.transform.position.ChangeZ (11.0f);
                splitPlaneEnemy.transform.DOMoveZ (-0.01f, 4.0f).SetEase (Ease.Linear).onComplete = ShowWinLose;
            } else {
                splitPlane.GetComponent<MeshRenderer> ().material = black_lambert;
                splitPlane.GetComponent<MeshRenderer> ().material.DOFloat (0.0f, "_DissolveAmount", 4.0f);
                splitPlane.transform.position = splitPlane.transform.position.ChangeZ (-11.0f);
                splitPlane.transform.DOMoveZ (0.01f, 4.0f).SetEase (Ease.Linear).onComplete = ShowWinLose;

            }

        });
        if (walls) {
            // The walls get the dissolving material and are scaled to 0.99; their dissolve runs
            // 2s, shorter than the plane's 4s.
            walls.GetComponent<MeshRenderer> ().material = black_lambert;
            walls.GetComponent<MeshRenderer> ().material.DOFloat (0.0f, "_DissolveAmount", 2.0f);
            walls.transform.localScale = new Vector3 (0.99f, 0.99f, 0.99f);
        }
        // Turns off picking, hovering and discarding on both hands, plus the shield on the left
        // hand, so nothing new can be grabbed during the end screens.
        gestureShield.LeftHand.SetBallDiscarding (false);
        gestureShield.LeftHand.SetBallHovering (false);
        gestureShield.LeftHand.SetBallPicking (false);
        gestureShield.LeftHand.SetShieldAbility (false);
        gestureShield.RightHand.SetBallDiscarding (false);
        gestureShield.RightHand.SetBallHovering (false);
        gestureShield.RightHand.SetBallPicking (false);
        // Held elements are cleared only on a hand that is not holding a spell.
        if (!gestureShield.LeftHand.HoldingSpell) {
            gestureShield.LeftHand.GetHeldElements ().Clear ();
        }
        if (!gestureShield.RightHand.HoldingSpell) {
            gestureShield.RightHand.GetHeldElements ().Clear ();
        }
        gestureShield.GestureEnabled = false;

        if (elementSpawner) {
            elementSpawner.EndGameCloseDown ();
        } else {
            Debug.Log ("Please attach Element Spawner to WinLoseLogic");
        }

        if (supportSpawner) {
            supportSpawner.EndGameCloseDown ();
        } else {
            Debug.Log ("Please attach Support Spawner to WinLoseLogic");
        }

        if (gestureShield) {
            gestureShield.GestureEnabled = false;
        } else {
            Debug.Log ("Please attach Shield Gesture to WinLoseLogic");
        }

        if (supportDisplay) {
            supportDisplay.gameObject.SetActive (false);
        } else {
            Debug.Log ("Please attach Support Display to WinLoseLogic");
        }

        // Any list entry that has been destroyed or left null makes this loop throw, which stops
        // the rest of FadeEnvironment.
        for (int i = 0; i < ObjectsToShrinkToZero.Count; i++) {
            ObjectsToShrinkToZero[i].transform.DOScale (0, 2.0f);
        }

    }

    /// <summary>
    /// Puts the screen and its light at the given anchor. For a RED owner the screen alone is
    /// turned 180 degrees about Y so that it faces the red side.
    /// </summary>
    void Display (GameObject screen, GameObject light, Vector3 pos) {
        screen.transform.position = pos;
        light.transform.position = pos;
        if (owner == PLAYER.RED) {
            Vector3 rot = screen.transform.rotation.eulerAngles;
            screen.transform.rotation = Quaternion.Euler (rot + new Vector3 (0, 180, 0));
        }
    }

    /// <summary>
    /// Mirrors a clone's prefab position through the origin for a RED owner, so (2, 1, -3) becomes
    /// (-2, 1, 3), and turns it 180 degrees about Y; blue keeps the prefab pose. Gestures are also
    /// switched off again.
    /// </summary>
    void Display (GameObject screen) {
        Vector3 pos = screen.transform.position;
        if (owner == PLAYER.RED) {
            Debug.Log (screen.gameObject + "    start pos :" + screen.transform.position);
            screen.transform.position = new Vector3 (-pos.x, pos.y, -pos.z);
            Vector3 rot = screen.transform.eulerAngles;
            screen.transform.rotation = Quaternion.Euler (new Vector3 (rot.x, rot.y - 180, rot.z));
        }
        gestureShield.GestureEnabled = false;
    }

    /// <summary>
    /// Light and screen arrive at zero width or zero scale from DisplayScoreScreen. This widens the
    /// light, unfolds the screen and runs the score count-up.
    /// </summary>
    void TweenScoreEffects (GameObject light, GameObject screen) {
        light.transform.DOScaleX (initLightScale.x, 2.0f);
        light.transform.DOScaleZ (initLightScale.z, 2.0f);
        Sequence s = DOTween.Sequence ().SetDelay (3.0f);
        Transform halfRing = screen.transform.Find ("HalfRing");
        Transform scoreText = screen.transform.Find ("ScoreText");
        scoreValueText = screen.transform.Find ("ScoreValueText");
        // Append returns the sequence, so the OutSine ease and the 0.5s delay apply to the whole
        // scoreSequence. The screen first grows in Y to a thin sliver (X and Z only 1% of full),
        // rises to eye height + 0.5, and pops to full scale at 1.5s.
        Sequence scoreSequence = DOTween.Sequence ();
        scoreSequence.Append (screen.transform.DOScaleY (initScoreScreenScale.y, 0.5f))
            .SetEase (Ease.OutSine).SetDelay (0.5f);
        scoreSequence.Insert (0.5f, screen.transform.DOScaleX (initScoreScreenScale.x * 0.01f, 0.5f));
        scoreSequence.Insert (0.5f, screen.transform.DOScaleZ (initScoreScreenScale.z * 0.01f, 0.5f));
        // This completion caches the text scale and hides both texts, at roughly 1.8s (0.5 delay +
        // 0.5 + 0.8). The cRing callback, which reads that cache, fires after about 4s, so it runs
        // later.
        scoreSequence.Insert (0.5f, screen.transform.DOMoveY (eyePosition + 0.5f, 0.8f).OnComplete (delegate () {
            initScoreTextScale = scoreText.localScale;
            scoreText.localScale = new Vector3 (0.0f, 0.0f, 0.0f);
            scoreValueText.localScale = new Vector3 (0.0f, 0.0f, 0.0f);
        }));
        scoreSequence.Insert (1.5f, screen.transform.DOScale (initScoreScreenScale, 0.2f));
        scoreSequence.Insert (1.3f, DOTween.Sequence ().SetDelay (0.01f).OnComplete (delegate () {
            SFXManager.PlayEndScreenOpen (screen);
        }));
        Transform dottedRing = screen.transform.Find ("DottedRing");
        // The dotted ring turns 360 degrees every 60s forever, and the half ring fades in and
        // rotates -210 degrees from 2s.
        dottedRing.DOLocalRotate (new Vector3 (360, 0, 0), 60f).SetRelative ().SetLoops (-1);
        Sequence halfRingSequence = DOTween.Sequence ();
        halfRingSequence.Insert (2.0f, halfRing.GetComponent<MeshRenderer> ().material.DOFade (1, 3.0f));
        halfRingSequence.Insert (2.0f, halfRing.DOLocalRotate (new Vector3 (-210, 0, 0), 3.0f).SetRelative ());
        Transform cRing = screen.transform.Find ("CRing");
        cRing.GetComponent<MeshRenderer> ().material.DOFade (1, 2.0f);
        // After the C ring's own 2s delay and its 2s rotation, the layered children start moving,
        // the title text pops in after 2.5s, and the value text pops in after 3.5s, 0.5 larger per
        // axis than the title.
        cRing.DOLocalRotate (new Vector3 (-150, 0, 0), 2.0f).SetRelative ().SetDelay (2.0f).SetEase (Ease.Linear).OnComplete (delegate () {
            StartMovingChildren (cRing);
            scoreText.DOScale (initScoreTextScale, 0.5f).SetEase (Ease.OutBounce)
                .SetDelay (2.5f);
            scoreValueText.DOScale (initScoreTextScale + new Vector3 (0.5f, 0.5f, 0.5f), 0.5f).SetEase (Ease.OutBounce)
                .SetDelay (3.5f);
            DOTween.Sequence ().SetDelay (3.5f).OnComplete (delegate () {
                SFXManager.PlayMoneyFlip (screen.gameObject, 0);
            });
            // Fifty overlapping tweens all write the same text, each counting from a random start
            // in 0..999998 toward score over 3.5s, with starts 0.12s apart. The last one starts at
            // 5.88s and ends at 9.38s, so the text ends on score.
            for (int i = 0; i < 50; i++) {
                Tweener tmp = DOTween.To (() => Random.Range (0, 999999), x => scoreValueText.GetComponent<TextMesh> ().text = x.ToString (), score, 3.5f).SetDelay (0.12f * i);
                if (i == 49) {
                    // Only the last flicker tween rings the bell, and one second later the win or
                    // lose voice line plays.
                    tmp.OnComplete (delegate () {
                        SFXManager.PlayBell (screen.gameObject);
                        DOTween.Sequence ().SetDelay (1.0f).OnComplete (delegate () {
                            GameObject obj = GameObject.Find ("2DSounds");
                            if (winner == owner) {
                                SFXManager.PlaySFX (obj, SFXManager.instance.AIWinMessageSFX);
                            } else {
                                SFXManager.PlaySFX (obj, SFXManager.instance.AILoseMessageSFX);
                            }
                        });
                    });
                }
            }
        });
    }

    /// <summary>
    /// Fans out a chain of nested layers under CRingChild. Each step fades a layer in and turns
    /// CRingChild by -15 degrees. The first child is then moved to cRing, where it stays at its
    /// current pose, and its own first child is moved into CRingChild to ride the next turn.
    /// </summary>
    void StartMovingChildren (Transform cRing) {
        Transform ChildLayer;
        Transform HalfRingChild;

        float fadeInTime = 0.7f;
        float rotateTime = 0.4f;
        float rotateAngle = -15f;
        float delayTime = 0.5f;

        // This needs CRingChild and at least four more nested levels under it; GetChild(0) on an
        // object with no children throws.
        Transform CringChild = cRing.transform.Find ("CRingChild");
        Transform Child = CringChild.GetChild (0);
        Child.GetComponent<MeshRenderer> ().material.DOFade (1.0f, fadeInTime).SetDelay (delayTime);
        CringChild.DORotate (new Vector3 (rotateAngle, 0, 0), rotateTime).SetDelay (delayTime).SetRelative ().OnComplete (delegate () {

            // Setting parent keeps the world pose, so detached layers rest at -15, -30, -45 and
            // -60 degrees from where they began, and the last one rides the fifth turn to -75.
            ChildLayer = CringChild.GetChild (0);
            CringChild.GetChild (0).parent = cRing;
            HalfRingChild = ChildLayer.GetChild (0);
            HalfRingChild.parent = CringChild;

            HalfRingChild.GetComponent<MeshRenderer> ().material.DOFade (1.0f, fadeInTime).SetDelay (delayTime);
            CringChild.DORotate (new Vector3 (rotateAngle, 0, 0), rotateTime).SetDelay (delayTime).SetRelative ().OnComplete (delegate () {

                ChildLayer = CringChild.GetChild (0);
                CringChild.GetChild (0).parent = cRing;
                HalfRingChild = ChildLayer.GetChild (0);
                HalfRingChild.parent = CringChild;

                HalfRingChild.GetComponent<MeshRenderer> ().material.DOFade (1.0f, fadeInTime).SetDelay (delayTime);
                CringChild.DORotate (new Vector3 (rotateAngle, 0, 0), rotateTime).SetDelay (delayTime).SetRelative ().OnComplete (delegate () {

                    ChildLayer = CringChild.GetChild (0);
                    CringChild.GetChild (0).parent = cRing;
                    HalfRingChild = ChildLayer.GetChild (0);
                    HalfRingChild.parent = CringChild;

                    HalfRingChild.GetComponent<MeshRenderer> ().material.DOFade (1.0f, fadeInTime).SetDelay (delayTime);
                    CringChild.DORotate (new Vector3 (rotateAngle, 0, 0), rotateTime).SetDelay (delayTime).SetRelative ().OnComplete (delegate () {

                        ChildLayer = CringChild.GetChild (0);
                        CringChild.GetChild (0).parent = cRing;
                        HalfRingChild = ChildLayer.GetChild (0);
                        HalfRingChild.parent = CringChild;

                        HalfRingChild.GetComponent<MeshRenderer> ().material.DOFade (1.0f, fadeInTime).SetDelay (delayTime);
                        CringChild.DORotate (new Vector3 (rotateAngle, 0, 0), rotateTime).SetDelay (delayTime).SetRelative ().OnComplete (delegate () {

                        });
                    });
                });
            });
        });
    }

    /// <summary>
    /// Clones the win or lose score screen and its light, zeroes the screen and the light's X and
    /// Z, pops the title text in after 1.5s, plays fireworks or boos on the light, then positions
    /// everything and starts TweenScoreEffects.
    /// </summary>
    void DisplayScoreScreen () {
        GameObject scoreScreen;
        GameObject lights;
        if (winner == owner) {
            scoreScreen = Instantiate (winScoreScreen);
            lights = Instantiate (winLight);
            lights.transform.localScale = new Vector3 (0.0f, initLightScale.y, 0.0f);
            // The screen must start at zero scale because TweenScoreEffects grows it from there.
            scoreScreen.transform.localScale = new Vector3 ();
            Transform winText = scoreScreen.transform.Find ("WinText");
            Vector3 winTextScale = winText.localScale;
            winText.localScale = new Vector3 (0.0f, 0.0f, 0.0f);
            winText.DOScale (winTextScale, 0.5f).SetEase (Ease.OutBounce).SetDelay (1.5f);
            SFXManager.PlaySFX (lights, SFXManager.instance.FireworksSFX);
        } else {
            scoreScreen = Instantiate (loseScoreScreen);
            lights = Instantiate (loseLight);
            lights.transform.localScale = new Vector3 (0.0f, initLightScale.y, 0.0f);
            scoreScreen.transform.localScale = new Vector3 ();
            Transform loseText = scoreScreen.transform.Find ("LoseText");
            Vector3 loseTextScale = loseText.localScale;
            loseText.localScale = new Vector3 (0.0f, 0.0f, 0.0f);
            loseText.DOScale (loseTextScale, 0.5f).SetEase (Ease.OutBounce).SetDelay (1.5f);
            SFXManager.PlaySFX (lights, SFXManager.instance.BooSFX);
        }
        // A red owner uses redPos and any other owner uses bluePos, read at call time rather than
        // the positions cached in Start.
        Display (scoreScreen, lights, owner == PLAYER.RED ? redPos.transform.position : bluePos.transform.position);
        TweenScoreEffects (lights, scoreScreen);
    }

    public void ShowTie () {

    }

    /// <summary>
    /// Sequence delay is 2s. The outer ring grows from zero with InBounce to uniform
    /// outerRingScale.x and then spins. The inner ring fades in at 3s and turns 180 degrees at 4s,
    /// after which the texts pop in and the value flickers to dpm.
    /// </summary>
    void TweenDpmScreen (Transform obj) {
        Transform outerRing = obj.transform.Find ("OuterRing");
        Transform innerRing = obj.transform.Find ("InnerRing");
        Transform dpmText = obj.transform.Find ("dpmText");
        dpmValueText = obj.transform.Find ("dpmValueText");
        initdpmTextScale = dpmText.transform.localScale;
        dpmText.transform.localScale = new Vector3 ();
        dpmValueText.transform.localScale = new Vector3 ();
        Sequence dpmSequence = DOTween.Sequence ();
        Vector3 outerRingScale = outerRing.transform.localScale;
        outerRing.localScale = new Vector3 (0.0f, 0.0f, 0.0f);
        FadeMaterial (outerRing, 1.0f, 4.0f);
        dpmSequence.SetDelay (2.0f);
        // Append returns the sequence, so this OnComplete belongs to dpmSequence; the inner ring's
        // 5s fade starts only when the whole sequence completes.
        dpmSequence.Append (outerRing.DOScale (outerRingScale.x, 1.0f).SetEase (Ease.InBounce)).OnComplete (delegate () {
            FadeMaterial (innerRing, 1.0f, 5.0f);
        });
        dpmSequence.Append (outerRing.DOLocalRotate (new Vector3 (-200, 0, 0), 2.0f).SetRelative ());
        dpmSequence.Insert (3.0f, innerRing.GetComponent<MeshRenderer> ().material.DOFade (1, 5.0f));
        dpmSequence.Insert (4.0f, innerRing.DOLocalRotate (new Vector3 (180, 0, 0), 3.0f).SetRelative ().OnComplete (delegate () {
            dpmText.DOScale (initdpmTextScale, 0.5f).SetEase (Ease.OutBounce);
            dpmValueText.DOScale (initdpmTextScale, 0.5f).SetDelay (0.5f);
            DOTween.Sequence ().SetDelay (0.8f).OnComplete (delegate () {
                SFXManager.PlayMoneyFlip (obj.gameObject, 1);
            });
            // Twenty tweens run from a random float in 0..99.99 to dpm, each lasting 2s with
            // starts 0.12s apart, so the last one ends 4.28s after the inner ring stops. The text
            // is shown with two decimals and a trailing newline.
            for (int i = 0; i < 20; i++) {
                Tweener tmp = DOTween.To (() => Random.Range (0.0f, 99.99f), x => dpmValueText.GetComponent<TextMesh> ().text = string.Format ("{0:0.00}", x) + "\n", dpm, 2.0f).SetDelay (0.12f * i);
                if (i == 19) {
                    tmp.OnComplete (delegate () {
                        SFXManager.PlayBell (obj.gameObject);
                    });
                }
            }
        }));
        dpmSequence.Append (outerRing.DOLocalRotate (new Vector3 (360, 0, 0), 100f).SetRelative ().SetLoops (-1));
        dpmSequence.Insert (2.4f, DOTween.Sequence ().SetDelay (0.01f).OnComplete (delegate () {
            SFXManager.PlayEndScreenOpen (obj.gameObject);
        }));
    }

    /// <summary>
    /// Picks the win or lose prefab by comparing winner with owner, mirrors it for a red owner,
    /// then animates it.
    /// </summary>
    void Showdpm () {
        GameObject dpmScreen;
        if (winner == owner) {
            dpmScreen = Instantiate (winDpmScreen);
        } else {
            dpmScreen = Instantiate (loseDpmScreen);
        }
        Display (dpmScreen);
        TweenDpmScreen (dpmScreen.transform);
    }

    /// <summary>
    /// The inner ring fades in after a separate 2.5s timer. Inside the 2s-delayed sequence it
    /// punches to 1.5 times its scale at 3s, turns -89 degrees at 4s and spins slowly from 4.5s,
    /// while the outer ring's fade at 3.5s triggers the text and the count-up to damageDeal.
    /// </summary>
    void TweenDmgScreen (Transform obj) {
        Transform outerRing = obj.transform.Find ("OuterRing");
        Transform innerRing = obj.transform.Find ("InnerRing");
        Transform dmgText = obj.transform.Find ("DamageText");
        dmgValueText = obj.transform.Find ("DamageValueText");
        initDmgTextScale = dmgText.transform.localScale;
        dmgText.transform.localScale = new Vector3 ();
        dmgValueText.transform.localScale = new Vector3 ();
        Sequence dmgSequence = DOTween.Sequence ();
        Vector3 innerRingScale = innerRing.transform.localScale;
        DOTween.Sequence ().SetDelay (2.5f).OnComplete (delegate () {
            FadeMaterial (innerRing, 1.0f, 3.0f);
        });
        dmgSequence.SetDelay (2.0f);
        dmgSequence.Insert (3.0f, innerRing.DOPunchScale (innerRingScale * 1.5f, 1.0f, 1, 1f));
        dmgSequence.Insert (3.5f, outerRing.GetComponent<MeshRenderer> ().material.DOFade (1, 3.0f).OnComplete (delegate () {
            dmgText.DOScale (initDmgTextScale, 0.5f).SetEase (Ease.OutBounce);
            dmgValueText.DOScale (initDmgTextScale, 0.5f).SetDelay (0.5f);
            DOTween.Sequence ().SetDelay (0.8f).OnComplete (delegate () {
                SFXManager.PlayMoneyFlip (obj.gameObject, 2);
            });
            // Each of the twenty tweens starts from a random int in 0..99998 and lands on
            // damageDeal, and only the last one rings the bell.
            for (int i = 0; i < 20; i++) {
                Tweener tmp = DOTween.To (() => Random.Range (0, 99999), x => dmgValueText.GetComponent<TextMesh> ().text = x.ToString () + "\n", damageDeal, 2.0f).SetDelay (0.12f * i);
                if (i == 19) {
                    tmp.OnComplete (delegate () {
                        SFXManager.PlayBell (obj.gameObject);
                    });
                }
            }
        }));
        dmgSequence.Insert (4.0f, innerRing.DOLocalRotate (new Vector3 (-89, 0, 0), 2f).SetRelative ());
        dmgSequence.Insert (4.5f, innerRing.DOLocalRotate (new Vector3 (-360, 0, 0), 200f).SetRelative ().SetLoops (-1));
        dmgSequence.Insert (3.0f, DOTween.Sequence ().SetDelay (0.01f).OnComplete (delegate () {
            SFXManager.PlayEndScreenOpen (obj.gameObject);
        }));
    }

    /// <summary>
    /// Same prefab choice, mirroring and animation flow as Showdpm, using the damage-dealt screen.
    /// </summary>
    void ShowDamage () {
        GameObject dmgScreen;
        if (winner == owner) {
            dmgScreen = Instantiate (winDmgScreen);
        } else {
            dmgScreen = Instantiate (loseDmgScreen);
        }
        Display (dmgScreen);
        TweenDmgScreen (dmgScreen.transform);
    }

    /// <summary>
    /// The middle ring starts at zero scale and grows to uniform middleRingScale.x from 2.5s. The
    /// outer ring fades and punches at 1.5s and turns from 3s, and the inner ring's 179-degree turn
    /// from 3.5s triggers the texts and the count-up to damageTaken.
    /// </summary>
    void TweenDmgTakenScreen (Transform obj) {
        Transform outerRing = obj.transform.Find ("OuterRing");
        Transform middleRing = obj.transform.Find ("MiddleRing");
        Transform innerRing = obj.transform.Find ("InnerRing");
        Sequence dmgTakenSequence = DOTween.Sequence ();
        Vector3 middleRingScale = middleRing.transform.localScale;
        Vector3 outerRingScale = outerRing.transform.localScale;
        Transform dmgTakenText = obj.transform.Find ("DamageText");
        dmgTakenValueText = obj.transform.Find ("DamageValueText");
        initDmgTakenTextScale = dmgTakenText.transform.localScale;
        dmgTakenText.transform.localScale = new Vector3 ();
        dmgTakenValueText.transform.localScale = new Vector3 ();

        middleRing.transform.localScale = new Vector3 (0.0f, 0.0f, 0.0f);
        dmgTakenSequence.SetDelay (2.0f);
        dmgTakenSequence.Insert (1.5f, outerRing.GetComponent<MeshRenderer> ().material.DOFade (1, 4.0f));
        dmgTakenSequence.Insert (1.5f, outerRing.DOPunchScale (outerRingScale, 1.5f, 1, 1f));

        dmgTakenSequence.Insert (3.0f, outerRing.DOLocalRotate (new Vector3 (-179, 0, 0), 5f).SetRelative ());
        dmgTakenSequence.Insert (2.5f, middleRing.GetComponent<MeshRenderer> ().material.DOFade (1, 4.0f));
        dmgTakenSequence.Insert (2.5f, innerRing.GetComponent<MeshRenderer> ().material.DOFade (1, 3.0f));
        dmgTakenSequence.Insert (3.5f, innerRing.DOLocalRotate (new Vector3 (179, 0, 0), 3f).SetRelative ().OnComplete (delegate () {
            dmgTakenText.DOScale (initDmgTakenTextScale, 0.5f).SetEase (Ease.OutBounce);
            dmgTakenValueText.DOScale (initDmgTakenTextScale, 0.5f).SetDelay (0.5f);
            DOTween.Sequence ().SetDelay (0.8f).OnComplete (delegate () {
                SFXManager.PlayMoneyFlip (obj.gameObject, 3);
            });
            for (int i = 0; i < 20; i++) {
                Tweener tmp = DOTween.To (() => Random.Range (0, 99999), x => dmgTakenValueText.GetComponent<TextMesh> ().text = x.ToString () + "\n", damageTaken, 2.0f).SetDelay (0.12f * i);
                if (i == 19) {
                    tmp.OnComplete (delegate () {
                        SFXManager.PlayBell (obj.gameObject);
                    });
                }
            }
        }));
        dmgTakenSequence.Insert (2.5f, middleRing.transform.DOScale (middleRingScale.x, 4.0f));
        dmgTakenSequence.Insert (2.5f, middleRing.GetComponent<MeshRenderer> ().material.DOFade (1, 4.0f));
        // The endless outer-ring spin is appended, so it begins after the longest inserted tween.
        dmgTakenSequence.Append (outerRing.DOLocalRotate (new Vector3 (-360, 0, 0), 140f).SetRelative ().SetLoops (-1));
        dmgTakenSequence.Insert (3.0f, DOTween.Sequence ().SetDelay (0.01f).OnComplete (delegate () {
            SFXManager.PlayEndScreenOpen (obj.gameObject);
        }));
    }

    /// <summary>
    /// Same prefab choice, mirroring and animation flow as Showdpm, using the damage-taken screen.
    /// </summary>
    void ShowDamageTaken () {
        GameObject dmgTakenScreen;
        if (winner == owner) {
            dmgTakenScreen = Instantiate (winDmgTakenScreen);
        } else {
            dmgTakenScreen = Instantiate (loseDmgTakenScreen);
        }
        Display (dmgTakenScreen);
        TweenDmgTakenScreen (dmgTakenScreen.transform);
    }

    /// <summary>
    /// Unlike the other stat screens, this sequence has no SetDelay; its inserts simply start at 2s
    /// or later. The middle ring grows from zero between 3s and 6s, and its completion pops the
    /// texts and starts the count-up.
    /// </summary>
    void TweenHeadShotScreen (Transform obj) {
        Transform outerRing = obj.transform.Find ("OuterRing");
        Transform middleRing = obj.transform.Find ("MiddleRing");
        Transform innerRing = obj.transform.Find ("InnerRing");
        Sequence hsSequence = DOTween.Sequence ();
        Transform hsText = obj.transform.Find ("HeadShotText");
        hsValueText = obj.transform.Find ("HeadShotValueText");
        initHeadShotTextScale = hsText.transform.localScale;
        hsText.transform.localScale = new Vector3 ();
        hsValueText.transform.localScale = new Vector3 ();

        Vector3 outerRingScale = outerRing.transform.localScale;
        Vector3 middleRingScale = middleRing.transform.localScale;
        Vector3 innerRingScale = innerRing.transform.localScale;
        middleRing.transform.localScale = new Vector3 (0.0f, 0.0f, 0.0f);
        innerRing.transform.localScale = new Vector3 (0.0f, 0.0f, 0.0f);

        hsSequence.Insert (2.0f, outerRing.GetComponent<MeshRenderer> ().material.DOFade (1, 3.0f));
        hsSequence.Insert (2.0f, outerRing.DOPunchScale (outerRingScale, 2.0f, 1, 1f));
        hsSequence.Insert (3.0f, outerRing.DOLocalRotate (new Vector3 (89, 0, 0), 4f).SetRelative ());
        hsSequence.Insert (3.0f, middleRing.DOScale (middleRingScale.x, 3.0f).OnComplete (delegate () {
            hsText.DOScale (initHeadShotTextScale, 0.5f).SetEase (Ease.OutBounce);
            hsValueText.DOScale (initHeadShotTextScale, 0.5f).SetDelay (0.5f);
            DOTween.Sequence ().SetDelay (0.8f).OnComplete (delegate () {
                SFXManager.PlayMoneyFlip (obj.gameObject, 4);
            });
            // Flicker values come from 0..149 and each tween lasts 1s, so with 0.12s staggering
            // the last one lands on headShot 3.28s after the middle ring stops.
            for (int i = 0; i < 20; i++) {
                Tweener tmp = DOTween.To (() => Random.Range (0, 150), x => hsValueText.GetComponent<TextMesh> ().text = x.ToString () + "\n", headShot, 1.0f).SetDelay (0.12f * i);
                if (i == 19) {
                    tmp.OnComplete (delegate () {
                        SFXManager.PlayBell (obj.gameObject);
                    });
                }
            }
        }));
        hsSequence.Insert (4.0f, middleRing.GetComponent<MeshRenderer> ().material.DOFade (1, 3.0f));
        // The inner ring grows from zero starting at 4s, and its fade is appended after every
        // inserted tween.
        hsSequence.Insert (4.0f, innerRing.DOScale (innerRingScale.x, 3.0f));
        hsSequence.Append (innerRing.GetComponent<MeshRenderer> ().material.DOFade (1, 3.0f));
        hsSequence.Insert (5.0f, innerRing.DOLocalRotate (new Vector3 (-90, 0, 0), 2f).SetRelative ());
        hsSequence.Append (outerRing.DOLocalRotate (new Vector3 (360, 0, 0), 100f).SetRelative ().SetLoops (-1));
        hsSequence.Insert (2.5f, DOTween.Sequence ().SetDelay (0.01f).OnComplete (delegate () {
            SFXManager.PlayEndScreenOpen (obj.gameObject);
        }));
    }

    /// <summary>
    /// Same prefab choice, mirroring and animation flow as Showdpm, using the headshot screen.
    /// </summary>
    void ShowHeadShot () {
        GameObject hsScreen;
        if (winner == owner) {
            hsScreen = Instantiate (winHeadShotScreen);
        } else {
            hsScreen = Instantiate (loseHeadShotScreen);
        }
        Display (hsScreen);
        TweenHeadShotScreen (hsScreen.transform);
    }

    void DisplayText () {

    }
}
