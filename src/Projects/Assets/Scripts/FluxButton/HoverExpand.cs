/*
 * Grows a button when a hand collider enters its box and shrinks it when no hand remains, tinting
 * a border material to white and back. Start caches the border material and a child VRButton.
 * Update then does one of two things: once that button reports pressed, it locks the button in its
 * expanded state and disables this component; otherwise it polls an overlap box each frame. The
 * Expanding and Shrinking flags make each tween start once per transition rather than every frame.
 * Reset restores the resting scale and colour, clears the flags, re-enables polling and resets the
 * child button.
 */
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;

public class HoverExpand : MonoBehaviour
{
    BoxCollider triggerBox;
    /// <summary>
    /// Expanding and Shrinking record which tween was last started, so a held hover does not
    /// restart it every frame; both false means neither has run yet.
    /// </summary>
    bool Expanding;
    bool Shrinking;
    Color OriginalColor;
    Color HoveredColor;
    Material TargetMaterial;
    VRButton GameButton;

    // Use this for initialization
    void Start()
    {
        triggerBox = GetComponent<BoxCollider>();
        Expanding = Shrinking = false;

        Transform plane = transform.Find("Plane");
        if (plane)
        {
            Transform planeBorder = plane.Find("PlaneBorder");
            if (planeBorder)
            {
                // Reading .material gives this renderer its own material instance, so tinting
                // changes only this button's border.
                TargetMaterial = planeBorder.GetComponent<MeshRenderer>().material;
                OriginalColor = TargetMaterial.color;
                HoveredColor = Color.white;
            }
        }


        Transform button = transform.Find("Button");
        if (button)
        {
            GameButton = transform.Find("Button").GetComponent<VRButton>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (GameButton && GameButton.IsPressed)
        {
            // SetUpdate(true) runs the tween independent of Time.timeScale, so it still plays
            // while the game is paused or slowed.
            transform.DOScale(1.7f, 0.15f).SetUpdate(true);

            if (TargetMaterial)
            {
                TargetMaterial.DOColor(HoveredColor.CopyAndSetAlpha(TargetMaterial.color.a), 0.15f).SetUpdate(true);
            }

            // Disabling stops Update, so the button stays expanded and white until Reset
            // re-enables it.
            this.enabled = false;
        }
        else
        {
            // OverlapBox takes half extents, so the local size is halved and scaled by world
            // scale: size (1,1,1) at lossyScale 1.5 gives half extents 0.75. Only colliders on
            // this object's own layer are tested.
            Collider[] hitColliders = Physics.OverlapBox(transform.TransformPoint(triggerBox.center),
                 Vector3.Scale(transform.lossyScale, triggerBox.size / 2), transform.rotation, 1 << gameObject.layer);

            bool shouldShrink = true;
            for (int i = 0; i < hitColliders.Length; i++)
            {
                if (hitColliders[i].gameObject.layer == 0) // Default layer
                {
                    continue;
                }
                else if (!hitColliders[i].gameObject.GetComponent<L_HandMovementV2>() &&
                    !hitColliders[i].gameObject.GetComponent<R_HandMovementV2>())
                {
                    continue;
                }

                shouldShrink = false;

                if (!Expanding)
                {
                    Expanding = true;
                    Shrinking = false;
                    transform.DOScale(1.7f, 0.15f).SetUpdate(true);

                    if (TargetMaterial)
                    {
                        TargetMaterial.DOColor(HoveredColor.CopyAndSetAlpha(TargetMaterial.color.a), 0.15f).SetUpdate(true);
                    }
                }

                break;
            }

            // Runs only on a frame where no hand was found and a shrink has not already started;
            // 1.5 is the resting scale that Reset also uses.
            if (shouldShrink && !Shrinking)
            {
                Expanding = false;
                Shrinking = true;
                transform.DOScale(1.5f, 0.15f).SetUpdate(true);

                if (TargetMaterial)
                {
                    TargetMaterial.DOColor(OriginalColor.CopyAndSetAlpha(TargetMaterial.color.a), 0.15f).SetUpdate(true);
                }
            }
        }
    }

    public void Reset()
    {
        this.enabled = true;
        Expanding = Shrinking = false;

        // Set directly rather than tweened, so the reset is immediate.
        this.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        if (TargetMaterial)
        {
            TargetMaterial.color = OriginalColor;
        }
        
        if ( GameButton )
        {
            this.GameButton.Reset();
        }
    }
}
