/*
 * Runs a match-timer intro. The seconds text counts up from 0 toward MatchTime over
 * TimeUpTweenTime seconds. After a 2 s pause the timer then shrinks and moves to a "FinalPosition"
 * child, while an animation holder scales in and has its Animation enabled. At the same time the
 * "Time Left" header is scrambled into random letters that settle into the real text over two
 * seconds.
 */
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;

public class TimerV2 : MonoBehaviour {
    public float MatchTime;
    public float TimeUpTweenTime;
    private float CurrentTimer = 0;
    private Transform TimerObject;
    private Transform TimerTextObject;
    private Transform TimerHeaderObject;
    private TextMesh TimerText;
    private TextMesh TimerHeaderText;
    private float TweenToFinalTime = 2.0f;

    private bool DoTextRandomization = false;
    private int[] TextRandomOrder;
    private float TextRandomTimer = 0;
    private int SkipFrameCounter = 0;

    private Transform AnimationHolderObject;
	// Use this for initialization
	void Start () {
        TimerObject = this.transform.Find("TimerObject");

        TimerTextObject = TimerObject.Find("Seconds");
        TimerText = TimerTextObject.GetComponent<TextMesh>();
        TimerText.text = string.Empty;

        TimerHeaderObject = TimerObject.Find("Header");
        TimerHeaderText = TimerHeaderObject.GetComponent<TextMesh>();

        AnimationHolderObject = TimerObject.Find("AnimationHolder");
        // Hidden and zero-scaled so it can scale in at the end of the count-up.
        AnimationHolderObject.localScale = Vector3.zero;
        AnimationHolderObject.gameObject.SetActive(false);
    }

    /// <summary>
    /// Gives each of the nine letters of "Time Left" a random rank through ten random swaps; a swap
    /// may pick the same index twice. UpdateRandomText reveals letters in rank order.
    /// </summary>
    void FirstDelayDone()
    {
        SkipFrameCounter = 0;
        TextRandomTimer = 0;
        DoTextRandomization = true;
        TextRandomOrder = new int["Time Left".Length];
        for (int i = 0; i < TextRandomOrder.Length; ++i)
        {
            TextRandomOrder[i] = i;
        }

        for(int i = 0; i < 10; ++i)
        {
            int index1 = Random.Range(0, TextRandomOrder.Length);
            int index2 = Random.Range(0, TextRandomOrder.Length);
            int temp = TextRandomOrder[index1];
            TextRandomOrder[index1] = TextRandomOrder[index2];
            TextRandomOrder[index2] = temp;
        }
    }

    void StartTimer()
    {
        AnimationHolderObject.GetComponent<Animation>().enabled = true;
    }

    // Update is called once per frame
    void Update () {
        if (CurrentTimer < TimeUpTweenTime)
        {
            CurrentTimer += Time.deltaTime;
            // Maps elapsed time onto the match length. For example, with MatchTime 90 and
            // TimeUpTweenTime 3, 1.5 s shows 45.
            int TimeElapsed = (int)((CurrentTimer / TimeUpTweenTime) * MatchTime);
            TimerText.text = TimeElapsed.ToString();

            // True on only one frame, because the outer check fails from the next frame on, so the
            // end sequence is built once.
            if (CurrentTimer > TimeUpTweenTime)
            {
                Sequence s = DOTween.Sequence();
                s.Append(TimerObject.DOLocalMove(transform.Find("FinalPosition").transform.localPosition, TweenToFinalTime));
                s.Insert(0, TimerObject.DOScale(0.25f, TweenToFinalTime));
                s.Insert(0, TimerHeaderObject.DOLocalMoveY(2.25f, TweenToFinalTime));
                // The holder scales in during the last second of the 2 s move and only then gets
                // its Animation enabled.
                s.Insert(0, AnimationHolderObject.DOScale(1f, TweenToFinalTime - 1).SetDelay(1f).OnComplete(StartTimer));
                s.SetDelay(2.0f);

                AnimationHolderObject.gameObject.SetActive(true);
                AnimationHolderObject.GetComponent<Animation>().enabled = false;

                Sequence s2 = DOTween.Sequence();
                // An empty sequence used as a 2 s timer to start the header scramble.
                s2.SetDelay(2f).OnComplete(FirstDelayDone);
            }
        }
        UpdateRandomText();
	}

    void UpdateRandomText()
    {
        if (DoTextRandomization == false) { return; }
        TextRandomTimer += Time.deltaTime;
        // After TweenToFinalTime seconds the header is set to the real text on every frame.
        if (TextRandomTimer > TweenToFinalTime)
        {
            TimerHeaderText.text = "Time Left";
            return;
        }
        ++SkipFrameCounter;
        // The header changes only every 15th frame, so the scramble speed follows the frame rate.
        if (SkipFrameCounter < 15) { return; }
        SkipFrameCounter = 0;

        char[] chars = new char[TimerHeaderText.text.Length];
        float perc = TextRandomTimer / TweenToFinalTime;
        // Letters whose rank is below this count show their real character. For example, 1 s into
        // the 2 s scramble keeps (int)(0.5 * 9) = 4 letters.
        int numberToKeep = (int)(perc * TextRandomOrder.Length);
        for (int i = 0; i < TextRandomOrder.Length; ++i)
        {
            if (TextRandomOrder[i] < numberToKeep)
            {
                chars[i] = "Time Left"[i];
            }
            else
            {
                // Unity's integer Random.Range excludes the maximum, so codes run from 65 to 121.
                chars[i] = (char)Random.Range(65,122);
            }
        }
        TimerHeaderText.text = new string(chars);
    }
}
