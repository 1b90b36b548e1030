/*
 * BallBehaviour drives a spell projectile. Awake caches its components, and Start colours it red
 * or blue by which side of z = 0 it spawned on. Throw or Shoot launches it. After that, Update
 * adds homing drift toward x = 0, counts down freezes and samples its path, while FixedUpdate
 * cancels half of gravity for lobs. Collisions after launch go to BallManager. Modifiers are kept
 * one per type and activated one second after a throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Random = UnityEngine.Random;

public class BallBehaviour : MonoBehaviour {
    public static float ColliderRadius = 0.5f;

    [Tooltip("What kind of spell you adding?")]
    public SpellInfo info;
    private Collider col;

    private bool isShot;
    private bool isSlowed;
    private bool isHoming;
    private bool isThrownByRight;
    private bool isHalfGravity;

    public float DamageMultiplier = 1;

    private bool isFreeze;

    private Transform homing_tf;

    private static float Height_Threshold = 0.18f;
    /// <summary>
    /// Compared with the dot of world up and the normalized impulse; below 0.5 means the throw
    /// points more than 60° away from straight up.
    /// </summary>
    private static float Lob_Threshold = 0.5f;
    public static float Velocity_Boost = 3.5f;
    private static float Homing_Rate = 3.75f;
    private static float FreezeDuration = 4.0f;

    [HideInInspector]
    public string OwnerTag;
    private Vector3 init_pos = Vector3.zero;

    private static GameObject player_core;
    private static GameObject enemy_core;
    
    private float x_homing;
    private float freezeTimer;
    private List<BaseModifier> _modifiers;

    private Rigidbody rb;
    private Light attachedLight;
    private List<Vector3> PositionList = new List<Vector3>();
    private float PositionAddTimer;

    public bool IsRedOrb { get; set; }
    /// <summary>
    /// IsBlueOrb is simply the negation of IsRedOrb, so setting either one sets both.
    /// </summary>
    public bool IsBlueOrb { get { return !IsRedOrb; } set { IsRedOrb = !value; } }

    public bool IsShot() {
        return isShot;
    }

    public void SetNotHoming() {
        isHoming = false;
    }

    public List<Vector3> GetPositionList() {
        return PositionList;
    }
    public void AddCurrentPositionToList()
    {
        PositionList.Add(transform.position);
    }

    void Awake() {
        _modifiers = new List<BaseModifier>();
        col = GetComponent<Collider>();
        rb = GetComponent<Rigidbody>();
        attachedLight = GetComponent<Light>();
        // The core lookups are static, so only the first ball to wake while a core is missing
        // searches for it.
        if (!enemy_core)
        {
            enemy_core = GameObject.FindGameObjectWithTag("EnemyCore");
        }
        if (!player_core)
        {
            player_core = GameObject.FindGameObjectWithTag("PlayerCore");
        }
    }

    void Start() {
        init_pos = transform.position;
        // A spawn z of exactly 0 counts as red.
        if(init_pos.z < 0)
        {
            IsBlueOrb = true;
        }
        else
        {
            IsRedOrb = true;
        }
    }

    void OnDestroy()
    {
        if (SimpleAI.instance && IsBlueOrb)
            SimpleAI.instance.RemoveProjectile(this.gameObject);
    }

    // Update is called once per frame
    void Update() {
        if (isShot && isHoming && !isFreeze) {
            Vector3 v = rb.velocity;
            // The direction always pushes toward x = 0. Because x_homing accumulates, the sideways
            // pull grows over time: after 1 s left of centre, x_homing is about 3.75.
            int direction = (transform.position.x < 0 ? 1 : (transform.position.x > 0 ? -1 : 0));
            x_homing += Homing_Rate * direction * Time.deltaTime;
            v.x += x_homing * Time.deltaTime;
            rb.velocity = v;
        }

        // While frozen, homing is paused and the rigidbody is kinematic until the 4 s timer runs
        // out.
        if (isFreeze) {
            freezeTimer -= Time.deltaTime;
            if (freezeTimer <= 0) {
                rb.isKinematic = false;
                isFreeze = false;
            }
        }

        if (isShot)
        {
            PositionAddTimer += Time.deltaTime;
            // Launches set the timer to 1, so the first position is recorded on the first update
            // after the shot; later ones follow every 0.5 s.
            if (PositionAddTimer > 0.5f)
            {
                AddCurrentPositionToList();
                PositionAddTimer = 0.0f;
            }
        }
    }

    private void FixedUpdate() {
        if (isShot && isHalfGravity) {
            // With rigidbody gravity on, removing half a gravity step each physics tick leaves
            // half of the normal downward acceleration.
            rb.velocity -= (Physics.gravity / 2) * Time.fixedDeltaTime;
        }
    }

    // Shoot without homing.
    public void Shoot(Vector3 impulse, int layer)
    {
        // The impulse goes through AddForce, so the velocity change depends on mass; this path
        // never homes.
        gameObject.layer = layer;
        rb.isKinematic = false;
        rb.AddForce(impulse, ForceMode.Impulse);
        isShot = true;
        isThrownByRight = true;
        attachedLight.enabled = true;
        PositionAddTimer = 1;
        GetComponent<SphereCollider>().isTrigger = false; // idk why this is such a hacky method but alas
    }

    public void Throw(Vector3 impulse, int layer, bool isRightHand, bool isAi = false) {
        gameObject.layer = layer;
        rb.isKinematic = false;
        // Hand velocity is boosted directly: an impulse of 2 m/s becomes 7 m/s.
        rb.velocity = impulse * Velocity_Boost;
        isShot = true;
        isHoming = true;
        attachedLight.enabled = true;
        isThrownByRight = isRightHand;

        if (SimpleAI.instance && IsBlueOrb)
            SimpleAI.instance.AddProjectile(this.gameObject);

        Transform head = OVRHandData.centerEye;
        Vector3 hand_pos = (isRightHand ? OVRHandData.GetRightHand().GetWorldPosition() : OVRHandData.GetLeftHand().GetWorldPosition());
        Vector3 dir = hand_pos - OVRHandData.centerEye.position;
        // A negative dot means the hand is below eye level.
        float dot = Vector3.Dot(dir, OVRHandData.centerEye.up);

        GetComponent<SphereCollider>().isTrigger = false; //hacky, but it works...

        if (info.type == SpellInfo.SpellType.PLASMA_BALL)
        {
            transform.DOScale(1.8f, 0.15f);
        }
        PositionAddTimer = 1.0f;
        
        // Lob 
        if (dot < 0) {
            float headHeightDiff = head.position.y - hand_pos.y;

            // A hand more than 0.18 below the head counts as a lob. Flat lobs get half gravity and
            // Throws3, steeper ones Throws2, and hands just below eye level are not counted.
            if (headHeightDiff > Height_Threshold) {
               if (Vector3.Dot(new Vector3(0, 1, 0), impulse.normalized) < Lob_Threshold) {
                    isHalfGravity = true;
                    if (StatsManager.instance && !isAi)
                        StatsManager.instance.Add("Throws3", 1);
                } else {
                    if (StatsManager.instance && !isAi)
                        StatsManager.instance.Add("Throws2", 1);
                }
            }
        } else {
            if (!isAi && StatsManager.instance)
                StatsManager.instance.Add("Throws1", 1);
        }
        // Activation is delayed by 1 s, so modifiers added in that second still activate.
        Invoke("ActivateMods", 1);
    }

    private void ActivateMods()
    {
        foreach (BaseModifier mod in modifiers) {
            mod.OnActivate(this.gameObject);
        }
    }

    /// <summary>
    /// This path sets the velocity and gravity directly and leaves homing, throwing hand and
    /// sampling timer untouched.
    /// </summary>
    public void Shoot(Vector3 velocity, int layer, bool gravity) {
        gameObject.layer = layer;
        rb.isKinematic = false;
        rb.useGravity = gravity;
        rb.velocity = velocity;
        isShot = true;
        attachedLight.enabled = true;
    }

    public void Slow() {
        // The isSlowed flag keeps repeated calls from compounding, and Unslow divides by the same
        // factor. A factor of 0.5 would turn 10 into 5 and back into 10.
        if (isSlowed == false && isShot) {
            isSlowed = true;
            rb.velocity *= FrostbiteEffect.slow;
        }
    }

    public void Unslow() {
        if (isSlowed == true && isShot) {
            isSlowed = false;
            rb.velocity /= FrostbiteEffect.slow;
        }
    }

    public  void Freeze() {
        // Freezing again while frozen does not restart the timer.
        if (!isFreeze) {
            isFreeze = true;
            freezeTimer = FreezeDuration;
            rb.isKinematic = true;
        }
    }

    void OnCollisionEnter(Collision collision) {
        // Collisions before launch are ignored.
        if (isShot) {
            BallManager.GetInstance().ResolveCollision(info, collision, this.transform, isThrownByRight, this);
        }
    }

    public List<BaseModifier> modifiers {
        get {
            return _modifiers;
        }
    }

    public bool AddModifier(BaseModifier mod) 
    {
        // Only one modifier per type is kept. A duplicate returns false and leaves the list
        // unchanged.
        foreach (BaseModifier existing in _modifiers)
        {
            if (existing.type == mod.type)
            {
                return false;
            }
        }
        _modifiers.Add(mod);
        return true;
    }

}
