/*
 * Holds the guide's scene references and shared state. Start finds child objects by name, hides
 * the text and box templates, creates the bubble list and an empty talk sequence, and records the
 * hands' rest positions that the talk animations return to. SetManager must be called before
 * SpawnFirstFireOrb, which forwards to the manager it stores.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;
using UnityEngine.SceneManagement;

public partial class TutorialAI : MonoBehaviour
{
    List<TextBox> textBoxList;

    public GameObject AIShieldPrefab;
    public GameObject AIShieldReadyPrefab;

    public GameObject PlayerChild { get; private set; }
    public GameObject MainHead { get; private set; }

    public GameObject LeftHandModel { get; private set; }
    public GameObject RightHandModel { get; private set; }
    GameObject textPrefab;
    GameObject boxPrefab;

    public TutorialV2 TutorialManager { get; private set; }
    public L_HandMovementV2 LeftHand { get; private set; }
    public R_HandMovementV2 RightHand { get; private set; }

    public List<AudioClip> VoiceLines;

    Sequence talkSequence;

    void Start()
    {
        // If a named child is missing, Find returns null and reading gameObject throws, so these
        // names must match the hierarchy.
        PlayerChild = transform.Find("Player").gameObject;
        MainHead = PlayerChild.transform.Find("Enemy_01").gameObject;
        LeftHandModel = PlayerChild.transform.Find("Left").gameObject;
        RightHandModel = transform.Find("Player").Find("Right").gameObject;
        textPrefab = transform.Find("Text").gameObject;
        boxPrefab = transform.Find("Box").gameObject;
        textPrefab.SetActive(false);
        boxPrefab.SetActive(false);

        // An empty sequence gives the first talk animation something to Kill.
        talkSequence = DOTween.Sequence();
        textBoxList = new List<TextBox>();

        // Captured once, before any gesture has moved the hands.
        RightHandOriginalPosition = RightHandModel.transform.localPosition;
        LeftHandOriginalPosition = LeftHandModel.transform.localPosition;
    }

    public void SetManager(TutorialV2 tutManager)
    {
        TutorialManager = tutManager;
        LeftHand = tutManager.LeftHand;
        RightHand = tutManager.RightHand;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F2))
        {
            // Loading by name only works if the scene is in the build settings.
            SceneManager.LoadScene("Network 2");
        }
    }

    Vector3 RightHandOriginalPosition;
    Vector3 LeftHandOriginalPosition;

    public void SpawnFirstFireOrb()
    {
        TutorialManager.SpawnFirstFireOrb();
    }

    /// <summary>
    /// Pairs a box clone with its text clone and caches the components the fade tweens use. The
    /// box's first two children must carry LineRenderers, left first.
    /// </summary>
    class TextBox
    {
        public GameObject Box;
        public GameObject Text;

        public LineRenderer LeftRenderer;
        public LineRenderer RightRenderer;
        public TextMesh TextMeshObj;

        public TextBox(GameObject b, GameObject t)
        {
            Box = b;
            Text = t;

            LeftRenderer = Box.transform.GetChild(0).GetComponent<LineRenderer>();
            RightRenderer = Box.transform.GetChild(1).GetComponent<LineRenderer>();
            TextMeshObj = Text.GetComponent<TextMesh>();
        }
    }

    public bool DoFast
    {
        get
        {
            return false;
        }
    }
}
