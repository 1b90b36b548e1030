/*
 * Holds at most one spell ball in a hand and throws it when controller motion looks like a throw.
 * AddRandomSpell spawns a random prefab under the hand pivot; Update then watches controller speed
 * each frame and, on release, detaches the spell, doubles its collider radius over 0.1 s, passes
 * it the world velocity and turns MenuHandBehavior updates back on.
 */
using UnityEngine;
using DG.Tweening;

public class MenuSpellHandBehavior : MonoBehaviour
{
    public bool isLeftHand;
    public Transform handPivot;
    private GameObject spell;
    float lastSpeed;
    public GameObject[] spells;
    float threshold = 1.15f;

    // Start is called before the first frame update
    void Start()
    {
        lastSpeed = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        if (spell == null)
        {
            return;
        }

        float speed = OVRInput.GetLocalControllerVelocity(isLeftHand ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch).magnitude;
        // Vector3 converts to a Vector4 with w = 0, so the root matrix rotates and scales the
        // tracking-space velocity into world space without adding translation.
        Vector4 throwVelocity = transform.root.localToWorldMatrix * OVRInput.GetLocalControllerVelocity(isLeftHand ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch);
        Transform head = transform.parent.Find("CenterEyeAnchor");

        // Fires while speed is still rising but by less than a factor of 1.15 × (1.4 − 0.5 × Throw
        // Threshold), above 2.5, with velocity along the head's forward. Example: threshold 0.5
        // gives 1.3225; a last speed of 2.4 then 3.0 passes, since 3.0 < 3.17.
        if (speed > lastSpeed
            && speed < lastSpeed * (threshold * (1.4f - PlayerPrefs.GetFloat("Throw Threshold") * 0.5f))
            && speed > 2.5f
            && Vector3.Dot(-head.forward, throwVelocity) < 0.0f)
        {
            spell.transform.SetParent(null);
            SphereCollider thrownCollider = spell.GetComponent<SphereCollider>();
            DOTween.To(() => { return thrownCollider.radius; },
                    x => { thrownCollider.radius = x; },
                    thrownCollider.radius * 2f, 0.1f);
            spell.GetComponent<BallBehaviour>().Throw(throwVelocity, LayerMask.NameToLayer("Blue Orbs"), !isLeftHand, false);
            spell = null;
            GetComponent<MenuHandBehavior>().UpdateHand = true;
        }

        lastSpeed = speed;
    }

    /// <summary>
    /// Does nothing while a spell is held; a type outside the six cases gets no combine sound.
    /// </summary>
    public void AddRandomSpell()
    {
        if (spell)
        {
            return;
        }

        spell = Instantiate(spells[Random.Range(0, spells.Length)]);

        switch (spell.GetComponent<BallBehaviour>().info.type)
        {
            case SpellInfo.SpellType.FIRE_BALL:
                SFXManager.PlayCombineEffect(spell, SFXManager.CombineEffect.FIREx2);
                break;
            case SpellInfo.SpellType.OVERLOAD:
                SFXManager.PlayCombineEffect(spell, SFXManager.CombineEffect.LIGHTNINGx2);
                break;
            case SpellInfo.SpellType.FROSTBITE:
                SFXManager.PlayCombineEffect(spell, SFXManager.CombineEffect.ICEx2);
                break;
            case SpellInfo.SpellType.EXPLOSIVE_BALL:
                SFXManager.PlayCombineEffect(spell, SFXManager.CombineEffect.FIRE_ICE);
                break;
            case SpellInfo.SpellType.PLASMA_BALL:
                SFXManager.PlayCombineEffect(spell, SFXManager.CombineEffect.FIRE_LIGHTNING);
                break;
            case SpellInfo.SpellType.SPARK_FLASH:
                SFXManager.PlayCombineEffect(spell, SFXManager.CombineEffect.ICE_LIGHTNING);
                break;
        }

        spell.transform.SetParent(handPivot.GetChild(0));
        spell.transform.localPosition = Vector3.zero;
        spell.transform.localScale = Vector3.one;
    }
}
