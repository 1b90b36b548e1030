/*
 * Runs a tutorial round between the player's blue side and a red side. It keeps the red side dark
 * at first, reveals it on request, turns hits on red into wall damage once health bars are shown,
 * and hands the totals to WinLoseLogic when a wall runs out. Update calls the handler for the
 * current step; the INITIALIZE handler locks the hands' abilities and moves straight to PICK_UP,
 * whose handler does nothing, so setup runs once. Other scripts drive the rest through the public
 * reveal, damage, vulnerability and head-shot methods.
 */
using DG.Tweening;
using ExtensionMethods;
using System.Collections.Generic;
using UnityEngine;

public class TutorialV2 : MonoBehaviour
{
    public L_HandMovementV2 LeftHand { get; private set; }
    public R_HandMovementV2 RightHand { get; private set; }

    public ElementSpawner elementSpawner;

    public Light RedLight;
    public MeshRenderer RedLeftMonolith;
    public MeshRenderer RedRightMonolith;
    public MeshRenderer RedScreen;
    public MeshRenderer ArenaBox;

    Color RedLightColor;
    /// <summary>
    /// Read from the left monolith only and used as the full emission target for both monoliths.
    /// </summary>
    Color RedMonolithEmisisonColor;

    public TutorialAI TutAI;
    public GameObject TapInstruction;
    public GameObject DiscardInstruction;

    /// <summary>
    /// Counts red hits until the health bars appear; ShowWallHealths pins it at 2 so every later
    /// hit reaches the damage branch.
    /// </summary>
    int HitCount;
    public GameObject BlackScreens;
    public Light LeftControllerLight;
    public Light RightControllerLight;

    public GameObject TutorialTargetLeft;
    public GameObject TutorialTargetRight;

    public GameObject RedWallHealth;
    public GameObject BlueWallHealth;
    public HealthDisplayV2 HandHealthDisplay;

    public MeshRenderer BlueLeftMonolith;
    public MeshRenderer BlueRightMonolith;
    public MeshRenderer BlueScreen;
    public GameObject BlueCoreParticle1;
    public GameObject BlueCoreParticle2;
    public MeshRenderer SplitPlane;

    public SupportSpawner SupportManager;
    public SimpleAI actualAI;

    bool HealthShown;
    bool RedCanTakeDamage;

    public DamageFieldEffect BlueField;
    public DamageFieldEffect RedField;
    int HeadShotCount;
    float DamageDealt;
    float DamageTaken;
    /// <summary>
    /// Advances only while DoTimer is set, which MakeRedWallVulerable and MakeRedWallInvul toggle,
    /// so it measures the time the red wall could be hurt.
    /// </summary>
    float Timer;
    bool DoTimer;

    TutorialSteps CurrentTutorialMode;
    /// <summary>
    /// Maps each step to the method Update calls every frame while that step is current.
    /// </summary>
    Dictionary<TutorialSteps, FunctionType> FunctionList;

    delegate void FunctionType();

    enum TutorialSteps
    {
        INITIALIZE,
        PICK_UP
    }

    void Start()
    {
        // The original colours are saved before being blacked out so the reveal methods can tween
        // back to them.
        RedLightColor = RedLight.color;
        RedLight.color = Color.black;

        RedMonolithEmisisonColor = RedLeftMonolith.material.GetColor("_EmissionColor");
        RedLeftMonolith.material.SetColor("_EmissionColor", Color.black);
        RedRightMonolith.material.SetColor("_EmissionColor", Color.black);

        ArenaBox.material.SetColor("_Color", Color.black);


        // CurrentTutorialMode is not assigned in Start, so it begins at the first enum value,
        // INITIALIZE, and the first Update runs Initialize.
        FunctionList = new Dictionary<TutorialSteps, FunctionType>()
        {
            {TutorialSteps.INITIALIZE, Initialize},
            {TutorialSteps.PICK_UP, DefaultFunction}
        };

        // Both hands are looked up here, before the first Update, because Initialize calls into
        // them.
        LeftHand = GameObject.Find("LeftHandAnchor").GetComponent<L_HandMovementV2>();
        RightHand = GameObject.Find("RightHandAnchor").GetComponent<R_HandMovementV2>();
        TutAI.SetManager(this);

        LeftControllerLight.intensity = 0;
        LeftControllerLight.gameObject.SetActive(false);

        RightControllerLight.intensity = 0;
        RightControllerLight.gameObject.SetActive(false);

        DiscardInstruction.GetComponent<TutDiscardInst>().Init(this);

        HitCount = 0;
        HealthShown = false;
        // Hides the red bar's parts at zero alpha and zero scale so ActivateRedWallHealth can fade
        // and grow them in later.
        DeactivateRedWallHealth();
    }

    public void ShowRedHalfPart1() // function to show the screen half red
    {
        // The first stage moves the black screens to z 6 and brings emission and light to half
        // strength; ShowRedHalfPart2 finishes at z 13 and full strength.
        float dur = 0.6f;

        BlackScreens.transform.DOMoveZ(6, dur);
        RedLeftMonolith.material.DOColor(RedMonolithEmisisonColor.MulRGB(0.5f), "_EmissionColor", dur);
        RedRightMonolith.material.DOColor(RedMonolithEmisisonColor.MulRGB(0.5f), "_EmissionColor", dur);
        RedLight.DOColor(RedLightColor.MulRGB(0.5f), dur);
    }

    public void ShowRedHalfPart2()
    {
        float dur = 0.6f;

        //red monoliths
        BlackScreens.transform.DOMoveZ(13, dur);
        RedLeftMonolith.material.DOColor(RedMonolithEmisisonColor, "_EmissionColor", dur);
        RedRightMonolith.material.DOColor(RedMonolithEmisisonColor, "_EmissionColor", dur);
        RedLight.DOColor(RedLightColor, dur);

        //move the two sides off
        RedLeftMonolith.transform.DOMoveX(-2.5f, dur);
        // The screens fade to full alpha only after the right monolith has finished sliding out,
        // 0.6 s in.
        RedRightMonolith.transform.DOMoveX(2.5f, dur).OnComplete(() =>
        {
            RedScreen.material.DOColor(RedScreen.material.color.CopyAndSetAlpha(1), 1);
            BlueScreen.material.DOColor(BlueScreen.material.color.CopyAndSetAlpha(1), 1);
        });


        //blue monoliths
        BlueLeftMonolith.transform.DOMoveX(-2.5f, dur);
        BlueRightMonolith.transform.DOMoveX(2.5f, dur);

        //particles for blue
        BlueCoreParticle1.transform.DOScale(0, dur);
        BlueCoreParticle2.transform.DOScale(0, dur);
    }

    void Initialize()
    {
        elementSpawner.InitTutorialSpawn();
        // Switching to PICK_UP means the next frame runs DefaultFunction, so this setup happens
        // once.
        CurrentTutorialMode = TutorialSteps.PICK_UP;

        // Picking, snatching, discarding and throwing are turned off on both hands; the left hand
        // also has its shield ability turned off.
        LeftHand.SetBallPicking(false);
        LeftHand.SetBallSnatching(false);
        LeftHand.SetBallDiscarding(false);
        LeftHand.SetBallThrowing(false);
        LeftHand.SetShieldAbility(false);

        RightHand.SetBallPicking(false);
        RightHand.SetBallSnatching(false);
        RightHand.SetBallDiscarding(false);
        RightHand.SetBallThrowing(false);

        SupportManager.enabled = false;
        BGMManager.PlayLobbyBGM(1f,1f);

    }

    void Update()
    {
        FunctionList[CurrentTutorialMode]();

        if(DoTimer)
        {
            Timer += Time.deltaTime;
        }
    }

    void DefaultFunction() { }

    public void SpawnFirstFireOrb()
    {
        elementSpawner.TutorialCreateOneFire();
    }

    public void RedTakeDamage(float damage, bool send = true)
    {
        // The flash drops the red screen to 0.1 alpha and the light to 20% in 0.1 s, then restores
        // both over 0.4 s.
        RedScreen.material.DOColor(RedScreen.material.color.CopyAndSetAlpha(0.1f), 0.1f);
        RedLight.DOColor(RedLightColor.MulRGB(0.2f), 0.1f).OnComplete(() =>
        {
            RedLight.DOColor(RedLightColor, 0.4f);
            RedScreen.material.DOColor(RedScreen.material.color.CopyAndSetAlpha(1f), 0.4f);
        });

        // Example: the first hit only flashes, the second shows the health bars without dealing
        // damage, and the third onward damages the wall while RedCanTakeDamage is true.
        HitCount++;
        if (HitCount > 1)
        {
            if (!HealthShown)
            {
                ShowWallHealths();
            }
            else
            {
                if (RedCanTakeDamage)
                {
                    // Health before the hit lets the end screen fire only on the hit that crosses
                    // from above zero to zero or below, not on later hits.
                    float tempHealth = RedWallHealth.GetComponent<WallHealthBarV2>().Health;
                    RedWallHealth.GetComponent<WallHealthBarV2>().TakeDamage(damage);
                    RedField.DoEffect();
                    if (damage > 0)
                    {
                        // Each positive hit adds only its whole-number part, so 2.7 counts as 2.
                        DamageDealt += (int)(damage);
                    }

                    if (RedWallHealth.GetComponent<WallHealthBarV2>().Health <= 0 && tempHealth > 0)
                    {
                        DoEndScreen(WinLoseLogic.PLAYER.BLUE);
                    }
                }
            }
        }
    }

    public void ShowWallHealths()
    {
        HealthShown = true;
        HitCount = 2;
        RedWallHealth.SetActive(true);
        BlueWallHealth.SetActive(true);

        // The tween takes the bar's current scale as its target before the scale is set to zero,
        // so the bar grows from nothing back to its original size over 0.5 s.
        BlueWallHealth.transform.DOScale(BlueWallHealth.transform.localScale, 0.5f);

        BlueWallHealth.transform.localScale = Vector3.zero;

        ActivateRedWallHealth();
    }

    public void MakeRedWallInvul()
    {
        RedCanTakeDamage = false;
        DoTimer = false;
    }

    public void MakeRedWallVulerable() // can the red wall take damage?
    {
        RedCanTakeDamage = true;
        DoTimer = true;
    }

    public void BlueTakeDamage(float damage, bool send = true) // blue takes damage
    {
        // The pre-hit value comes from the hand display and is compared with the blue wall bar's
        // health after the hit, so red wins on the hit that takes the wall to zero while the
        // display was still above zero.
        float tempHealth = HandHealthDisplay.HealthValue;

        BlueField.DoEffect();
        BlueWallHealth.GetComponent<WallHealthBarV2>().TakeDamage(damage);
        HandHealthDisplay.TakeDamage((int)damage);
        if (damage > 0)
        {
            // As with damage dealt, only the whole-number part of positive hits is added.
            DamageTaken += (int)damage;
        }

        if (BlueWallHealth.GetComponent<WallHealthBarV2>().Health <= 0 && tempHealth > 0)
        {
            DoEndScreen(WinLoseLogic.PLAYER.RED);
        }
    }

    void DoEndScreen(WinLoseLogic.PLAYER whoWon)
    {
        // blue becomes un interactable
        actualAI.gameObject.SetActive(false);

        // Example: 120 damage dealt over 90 s of timer gives 120 / 1.5 = 80 dpm; with 50 damage
        // taken the score is 1200 - 100 + 800 = 1900.
        float dpm = DamageDealt / (Timer / 60);
        int score = (int)(DamageDealt * 10 - DamageTaken * 2 + (int)(dpm * 10));

        GetComponent<WinLoseLogic>().score = score;
        GetComponent<WinLoseLogic>().dpm = dpm;
        GetComponent<WinLoseLogic>().damageDeal = (int)DamageDealt;
        GetComponent<WinLoseLogic>().damageTaken = (int)DamageTaken;
        GetComponent<WinLoseLogic>().headShot = HeadShotCount;

        GetComponent<WinLoseLogic>().SetWinner(whoWon, WinLoseLogic.PLAYER.BLUE);
    }

    void DeactivateRedWallHealth()
    {
        // left and right
        Material TempMat = RedWallHealth.transform.Find("LeftWall").GetComponent<MeshRenderer>().material;
        // Only alpha is changed, so the walls and rings keep the colour that the fade-in brings
        // back.
        TempMat.color = TempMat.color.CopyAndSetAlpha(0);
        TempMat = RedWallHealth.transform.Find("RightWall").GetComponent<MeshRenderer>().material;
        TempMat.color = TempMat.color.CopyAndSetAlpha(0);

        // rings
        TempMat = RedWallHealth.transform.FindRecurse("Ring1").GetComponent<MeshRenderer>().material;
        TempMat.color = TempMat.color.CopyAndSetAlpha(0);

        TempMat = RedWallHealth.transform.FindRecurse("Ring2").GetComponent<MeshRenderer>().material;
        TempMat.color = TempMat.color.CopyAndSetAlpha(0);

        TempMat = RedWallHealth.transform.FindRecurse("Ring3").GetComponent<MeshRenderer>().material;
        TempMat.color = TempMat.color.CopyAndSetAlpha(0);

        // markings
        RedWallHealth.transform.Find("Markings").transform.localScale = Vector3.zero;

        // off
        RedWallHealth.SetActive(false);
    }

    void ActivateRedWallHealth()
    {
        float dur = 1;

        // The walls fade to half alpha and the rings to full over one second, while the markings
        // grow from zero back to scale 1.
        Material TempMat = RedWallHealth.transform.Find("LeftWall").GetComponent<MeshRenderer>().material;
        TempMat.DOColor(TempMat.color.CopyAndSetAlpha(0.5f), dur);
        TempMat = RedWallHealth.transform.Find("RightWall").GetComponent<MeshRenderer>().material;
        TempMat.DOColor(TempMat.color.CopyAndSetAlpha(0.5f), dur);

        // rings
        TempMat = RedWallHealth.transform.FindRecurse("Ring1").GetComponent<MeshRenderer>().material;
        TempMat.DOColor(TempMat.color.CopyAndSetAlpha(1f), dur);

        TempMat = RedWallHealth.transform.FindRecurse("Ring2").GetComponent<MeshRenderer>().material;
        TempMat.DOColor(TempMat.color.CopyAndSetAlpha(1f), dur);

        TempMat = RedWallHealth.transform.FindRecurse("Ring3").GetComponent<MeshRenderer>().material;
        TempMat.DOColor(TempMat.color.CopyAndSetAlpha(1f), dur);

        // markings
        RedWallHealth.transform.Find("Markings").transform.DOScale(1f, dur);

        // This re-enables red damage without starting the timer; only MakeRedWallVulerable starts
        // it.
        RedCanTakeDamage = true;

        RedWallHealth.SetActive(true);
        RedWallHealth.GetComponent<WallHealthBarV2>().TutorialStartTakeDamage();
    }

    public void HeadShot()
    {
        // The total is passed to WinLoseLogic as headShot when the round ends.
        HeadShotCount++;
    }
}
