/*
 * Drives the display of five modifier shapes and a light cone, using DOTween to fade material
 * alpha and pulse an "_Intensity" shader float. AddModifier and HideModifier light or dim one slot
 * and record it in ModEnabledList, which CombineInRange checks before pulsing the cone. ReachOut
 * must run before Update or DoSupportAnimation, since both read the hand references it stores.
 * DoSupportAnimation launches trails that Update steers toward the hands' midpoint.
 */
using DG.Tweening;
using ExtensionMethods;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class for handling and displaying the support modifiers.
/// </summary>
public class SupportDisplay : MonoBehaviour
{
    [Header("Prefabs")]
    public GameObject SupportDisplayBurstPrefab;
    public GameObject SupportDisplayTrailPrefab;

    /// <summary>
    /// All the modifier transforms.
    /// </summary>
    private Transform Bounce, Multishot, Range, Shrink, SpeedUp;

    /// <summary>
    /// All the materials used by the modifier objects.
    /// </summary>
    private Material BounceMat, MultishotMat, RangeMat, ShrinkMat, SpeedUpMat;

    /// <summary>
    /// Holds references to all the different transforms.
    /// Useful for the grouped shapes.
    /// </summary>
    private Transform[] transformList;

    /// <summary>
    /// Holds references to all the different materials.
    /// Useful for the grouped shapes.
    /// </summary>
    private Material[] materialList;

    private R_HandMovementV2 rHandMovement;
    private L_HandMovementV2 lHandMovement;

    /// <summary>
    /// Stores the original color of the objects.
    /// </summary>
    private Color OriginalColor;

    /// <summary>
    /// Sequence to show that the modifier is enabled.
    /// </summary>
    private Sequence[] sequenceList;

    private MeshRenderer LightConeMesh;
    private Sequence LightSeq;
    private bool[] ModEnabledList;

    void Start()
    {
        Bounce = transform.Find("Bounce");
        BounceMat = Bounce.GetComponent<MeshRenderer>().material;
        BounceMat.color = BounceMat.color.CopyAndSetAlpha(0f);

        Multishot = transform.Find("Multishot");
        MultishotMat = Multishot.GetComponent<MeshRenderer>().material;
        MultishotMat.color = MultishotMat.color.CopyAndSetAlpha(0f);

        Range = transform.Find("Range");
        RangeMat = Range.GetComponent<MeshRenderer>().material;
        RangeMat.color = RangeMat.color.CopyAndSetAlpha(0f);

        Shrink = transform.Find("Shrink");
        ShrinkMat = Shrink.GetComponent<MeshRenderer>().material;
        ShrinkMat.color = ShrinkMat.color.CopyAndSetAlpha(0f);

        SpeedUp = transform.Find("SpeedUp");
        SpeedUpMat = SpeedUp.GetComponent<MeshRenderer>().material;
        SpeedUpMat.color = SpeedUpMat.color.CopyAndSetAlpha(0f);

        // This order differs from the field order above: with index = type - 1, a type whose
        // integer value is 3 gives index 2, which is Shrink here, not Range. materialList must
        // keep the same order.
        transformList = new Transform[]
        {
            Bounce,
            Multishot,
            Shrink,
            Range,
            SpeedUp
        };

        materialList = new Material[]
        {
            BounceMat,
            MultishotMat,
            ShrinkMat,
            RangeMat,
            SpeedUpMat
        };

        ModEnabledList = new bool[5];

        OriginalColor = materialList[0].color;
        
        sequenceList = new Sequence[5];
        // Each slot starts with an empty sequence, so later Kill calls always have an object. Its
        // alpha ends at 0.1, the dim resting level that HideModifier also returns to.
        for (int i = 0; i < 5; ++i)
        {
            var mat = materialList[i];

            sequenceList[i] = DOTween.Sequence();

            mat.color = mat.color.CopyAndSetAlpha(0.1f);
            mat.SetFloat("_Intensity", 1.0f);
        }

        LightConeMesh = transform.Find("Light").GetComponent<MeshRenderer>();
        LightConeMesh.material.color = LightConeMesh.material.color.CopyAndSetAlpha(0f);
        LightSeq = DOTween.Sequence();
    }

    /// <summary>
    /// The rHand tells this to start the intro animation.
    /// </summary>
    /// <param name="rHand">The rHand script.</param>
    public void ReachOut(R_HandMovementV2 rHand)
    {
        rHandMovement = rHand;
        lHandMovement = rHand.LeftHandMovement;
    }

    /// <summary>
    /// When the two hands are in range of each other.
    /// </summary>
    public void CombineInRange()
    {
        bool anyEnabled = false;
        for (int i = 0; i < 5; ++i)
        {
            if (ModEnabledList[i])
            {
                anyEnabled = true;
                break;
            }
        }

        if (!anyEnabled)
        {
            return;
        }

        // Killing the old sequence first keeps two sequences from tweening the same color at once;
        // false leaves the color where it stopped instead of jumping to the end.
        LightSeq.Kill(false);

        var mat = LightConeMesh.material;

        LightSeq = DOTween.Sequence();
        LightSeq.Append(mat.DOColor(mat.color.CopyAndSetAlpha(0.5f), 0.3f).SetEase(Ease.InOutSine));
        LightSeq.Append(mat.DOColor(mat.color.CopyAndSetAlpha(0.2f), 0.3f).SetEase(Ease.InOutSine));
        // Each loop runs 0.6 seconds: alpha rises to 0.5, then falls to 0.2. A value of -1 repeats
        // the loop until it is killed.
        LightSeq.SetLoops(-1);
    }

    /// <summary>
    /// When the two hands are no longer in range.
    /// </summary>
    public void CombineOutOfRange()
    {
        LightSeq.Kill(false);

        var mat = LightConeMesh.material;

        LightSeq = DOTween.Sequence();
        LightSeq.Append(mat.DOColor(mat.color.CopyAndSetAlpha(0f), 0.3f).SetEase(Ease.InOutSine));
    }

    /// <summary>
    /// Add the desired modifier to the display.
    /// </summary>
    /// <param name="mod">The modifier.</param>
    public void AddModifier(BaseModifier mod)
    {
        var type = mod.type;
        // Slots are indexed by the modifier type's integer value minus one, so values 1 to 5 map
        // to indices 0 to 4.
        int index = (int)type - 1;

        // Fades to full alpha over 0.2 seconds; DoSupportAnimation treats any alpha above 0.2 as
        // lit.
        materialList[index].DOColor(materialList[index].color.CopyAndSetAlpha(1f), 0.2f);

        ModEnabledList[index] = true;

        sequenceList[index].Kill(false);
        sequenceList[index] = DOTween.Sequence();
        var seq = sequenceList[index];

        seq.Append(materialList[index].DOFloat(20.0f, "_Intensity", 0.5f).SetEase(Ease.InOutSine));
        // One loop lasts 1 second: intensity eases from its current value to 20, then back to 1,
        // repeating until the slot's sequence is killed.
        seq.Append(materialList[index].DOFloat(1.0f, "_Intensity", 0.5f).SetEase(Ease.InOutSine)).SetLoops(-1);
    }

    public Transform GetModTransform(BaseModifier mod)
    {
        var type = mod.type;
        int index = (int)type - 1;

        return transformList[index];
    }

    public void ModifierReachedHand(BaseModifier mod)
    {
        var type = mod.type;
        int index = (int)type - 1;

        // The burst faces opposite the shape's forward axis and is parented to this display, so it
        // moves with it.
        var burst = Instantiate(SupportDisplayBurstPrefab);
        burst.transform.position = transformList[index].position;
        burst.transform.forward = -transformList[index].forward;
        burst.transform.parent = this.transform;
    }

    /// <summary>
    /// Get rid of the modifier from the display.
    /// </summary>
    /// <param name="mod">The modifier.</param>
    public void HideModifier(BaseModifier mod)
    {
        var type = mod.type;
        int index = (int)type - 1;

        // DOKill stops the alpha tween that AddModifier started on this material, which is not
        // part of the slot's sequence, so it cannot keep pushing toward 1 during this fade.
        materialList[index].DOKill(false);
        materialList[index].DOColor(materialList[index].color.CopyAndSetAlpha(0.1f), 0.2f);

        ModEnabledList[index] = false;

        sequenceList[index].Kill(false);
        sequenceList[index] = DOTween.Sequence();
        var seq = sequenceList[index];

        // Replaces the looping pulse with a single 1-second ease back to intensity 1.
        seq.Append(materialList[index].DOFloat(1.0f, "_Intensity", 1.0f).SetEase(Ease.InOutSine));
    }

    /// <summary>
    /// Activate the support spell.
    /// </summary>
    public void DoSupportAnimation()
    {
        Vector3 lHandPos = lHandMovement.GetSpellPositionObject().position;
        Vector3 rHandPos = rHandMovement.GetSpellPositionObject().position;

        Vector3 avgPos = (lHandPos + rHandPos) * 0.5f;

        for (int i = 0; i < 5; ++i)
        {
            // Only slots above 0.2 alpha get a burst and a trail. A hidden slot rests at 0.1, and
            // a slot in mid-fade is judged by its alpha at this moment.
            if (!(materialList[i].color.a > 0.2f))
            {
                continue;
            }

            var burst = Instantiate(SupportDisplayBurstPrefab);
            burst.transform.position = transformList[i].position;
            burst.transform.forward = -transformList[i].forward;
            burst.transform.parent = this.transform;

            var trail = Instantiate(SupportDisplayTrailPrefab);
            trail.transform.position = transformList[i].position;
            trail.GetComponent<TrailRenderer>().widthMultiplier *= 0.5f;
            trail.GetComponent<TrailRenderer>().time = 0.2f;

            // The trail follows a curve through three keys: the shape's position, a bend point
            // pushed out along the burst direction and the right hand's up and forward axes, and
            // the hands' midpoint.
            var trail_tracker = new TrailTracker(trail);
            trail_tracker.SetPosition(0, trail.transform.position);
            trail_tracker.SetPosition(1, trail.transform.position + burst.transform.forward * 0.3f +
                rHandMovement.transform.up * 0.4f + rHandMovement.transform.forward * 0.1f);
            trail_tracker.SetPosition(2, avgPos);

            // Timer goes from 0 to 1 over 0.6 seconds, and Update uses it to move the trail along
            // the curve. A further 0.5-second delay then passes before the tracker is flagged for
            // removal.
            DOTween.To(() => trail_tracker.Timer, x => trail_tracker.Timer = x, 1f, 0.6f).OnComplete(() => {
                var seq_x = DOTween.Sequence().SetDelay(0.5f).OnComplete(() => {
                    trail_tracker.CanBeDeleted = true;
                });
            });

            trailTrackerList.Add(trail_tracker);
        }

        // Kill(true) completes the previous light sequence before replacing it, unlike the
        // Kill(false) calls elsewhere.
        LightSeq.Kill(true);

        var mat = LightConeMesh.material;
        
        LightSeq = DOTween.Sequence();
        LightSeq.Append(mat.DOColor(mat.color.CopyAndSetAlpha(1.0f), 0.2f).SetEase(Ease.InOutSine));
        LightSeq.Append(mat.DOColor(mat.color.CopyAndSetAlpha(0.7f), 0.1f).SetEase(Ease.InOutSine));
        LightSeq.Append(mat.DOColor(mat.color.CopyAndSetAlpha(0.9f), 0.1f).SetEase(Ease.InOutSine));
        LightSeq.Append(mat.DOColor(mat.color.CopyAndSetAlpha(0.7f), 0.1f).SetEase(Ease.InOutSine));
        LightSeq.Append(mat.DOColor(mat.color.CopyAndSetAlpha(0.9f), 0.1f).SetEase(Ease.InOutSine));
        LightSeq.Append(mat.DOColor(mat.color.CopyAndSetAlpha(0.7f), 0.1f).SetEase(Ease.InOutSine));
        LightSeq.Append(mat.DOColor(mat.color.CopyAndSetAlpha(0.9f), 0.1f).SetEase(Ease.InOutSine));
        // The color track lasts 1.3 seconds in all: 0.2 s up to full alpha, six 0.1 s flickers
        // between 0.7 and 0.9, then a 0.5 s fade to 0.
        LightSeq.Append(mat.DOColor(mat.color.CopyAndSetAlpha(0.0f), 0.5f).SetEase(Ease.InOutSine));
        LightSeq.Insert(0f, LightConeMesh.transform.DOLocalMove(new Vector3(0.01f, 0.0128f, -0.0333f), 0.2f).SetEase(Ease.InSine));
        // The return target is the local position read now, before the first move begins. The cone
        // shifts out over 0.2 s and settles back over the next 0.6 s, matching the 0.8 s punch
        // scale.
        LightSeq.Insert(0.2f, LightConeMesh.transform.DOLocalMove(LightConeMesh.transform.localPosition, 0.6f).SetEase(Ease.InSine));
        LightSeq.Insert(0f, LightConeMesh.transform.DOPunchScale(new Vector3(0.05f, 0.02f, 0.05f), 0.8f, 10, 1f));
    }

    private List<TrailTracker> trailTrackerList = new List<TrailTracker>();
    /// <summary>
    /// Holds one trail object and three per-axis curves keyed at times 0, 0.5 and 1. These give the
    /// trail's path from its start, through a bend point, to its end.
    /// </summary>
    private class TrailTracker
    {
        public GameObject TrailObject;
        public float Timer;

        public bool CanBeDeleted;

        public TrailTracker(GameObject obj)
        {
            TrailObject = obj;

            XCurve = new AnimationCurve();
            YCurve = new AnimationCurve();
            ZCurve = new AnimationCurve();

            // Seeding three keys up front means SetPosition always has a key at index 0, 1 or 2 to
            // remove.
            XCurve.AddKey(0f, 0f);
            YCurve.AddKey(0f, 0f);
            ZCurve.AddKey(0f, 0f);
            XCurve.AddKey(0.5f, 0.5f);
            YCurve.AddKey(0.5f, 0.5f);
            ZCurve.AddKey(0.5f, 0.5f);
            XCurve.AddKey(1f, 1f);
            YCurve.AddKey(1f, 1f);
            ZCurve.AddKey(1f, 1f);

            Timer = 0f;
            CanBeDeleted = false;
        }

        /// <summary>
        /// Index 0, 1 or 2 maps to time 0, 0.5 or 1, and any other index uses time 0. Keys are
        /// sorted by time, so removing index i and re-adding at that same time keeps the three keys
        /// in order.
        /// </summary>
        public void SetPosition(int index, Vector3 position)
        {
            float time = 0f;
            if (index == 1)
            {
                time = 0.5f;
            }
            else if (index == 2)
            {
                time = 1f;
            }

            XCurve.RemoveKey(index);
            XCurve.AddKey(time, position.x);

            YCurve.RemoveKey(index);
            YCurve.AddKey(time, position.y);

            ZCurve.RemoveKey(index);
            ZCurve.AddKey(time, position.z);
        }

        public Vector3 GetPosition(int index)
        {
            return new Vector3(XCurve.keys[index].value, YCurve.keys[index].value, ZCurve.keys[index].value);
        }

        /// <summary>
        /// At time 0.5 this returns the bend point; between keys it interpolates each axis from its
        /// curve.
        /// </summary>
        public Vector3 EvaulateAt(float time)
        {
            return new Vector3(XCurve.Evaluate(time), YCurve.Evaluate(time), ZCurve.Evaluate(time));
        }

        private AnimationCurve XCurve;
        private AnimationCurve YCurve;
        private AnimationCurve ZCurve;
    }

    private void Update()
    {
        Vector3 lHandPos = lHandMovement.GetSpellPositionObject().position;
        Vector3 rHandPos = rHandMovement.GetSpellPositionObject().position;

        Vector3 avgPos = (lHandPos + rHandPos) * 0.5f;

        // The index only advances when nothing was removed, so RemoveAt does not skip the next
        // tracker.
        for (int i = 0; i < trailTrackerList.Count; )
        {
            if (trailTrackerList[i].CanBeDeleted)
            {
                trailTrackerList.RemoveAt(i);
                continue;
            }
            if (trailTrackerList[i].Timer < 1f)
            {
                // While the trail is still travelling, its end key follows the hands' current
                // midpoint, so it reaches the hands even if they move. Once Timer hits 1, the
                // trail stays where it is until it is removed.
                trailTrackerList[i].SetPosition(2, avgPos);
                trailTrackerList[i].TrailObject.transform.position = trailTrackerList[i].EvaulateAt(trailTrackerList[i].Timer);
            }

            ++i;
        }
    }
}
