/*
 * Trigger zone that multiplies the damage of any spell ball passing through and spawns a hit
 * effect. When the zone is on the opposing side, it also reports a headshot to ArenaLogic or,
 * failing that, to the tutorial.
 */
using UnityEngine;

public class HeadshotModifier : MonoBehaviour
{
    public enum Sides
    {
        Mine = 0, Not_Mine = 1
    }
    public Sides side;
    public GameObject HeadshotEffect;

    private ArenaLogic logic;
    private TutorialV2 tutLogic;

    public float Multiplier = 1.5f;

    // Start is called before the first frame update
    void Start()
    {
        logic = GameObject.Find("Game Logic").GetComponent<ArenaLogic>();
        // The tutorial object is optional; when it is absent, `tutLogic` stays null.
        var go = GameObject.Find("TutorialV2");
        if (go)
            tutLogic = go.GetComponent<TutorialV2>();
    }

    private void OnTriggerEnter(Collider other)
    {
        var ball = other.GetComponent<BallBehaviour>();
        if (ball)
        {
            // Player-owned balls are ignored by the player's own zone, and nothing is spawned for
            // them.
            if (ball.OwnerTag == "Player" && side == Sides.Mine)
                return;
            // This multiplies the current value rather than setting it, so two zones compound: 1 ×
            // 1.5 × 1.5 = 2.25.
            ball.DamageMultiplier *= Multiplier;
            Instantiate(HeadshotEffect, other.transform.position, Quaternion.identity);

            if (side == Sides.Not_Mine)
            {
                // ArenaLogic is used only when it exists and is enabled; otherwise the tutorial
                // gets the headshot, if one was found.
                if (logic && logic.enabled)
                    logic.HeadShot();
                else if (tutLogic)
                    tutLogic.HeadShot();
            }
        }
    }
}
