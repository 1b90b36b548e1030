/*
 * Fills a menu stats panel: on start it turns stored match scores into bar heights and percentages
 * and writes throw and game stats from PlayerPrefs, creating missing keys first. Every half second
 * Update samples the frame rate, sets the current-FPS bar and scrolls a ten-sample history of
 * bars.
 */
using UnityEngine;
using DG.Tweening;

public class MenuStatsPanel : MonoBehaviour
{
    private static float invTargetFPS = 1.0f / 90f;

    public TextMesh fps;
    public Transform fpsBar;
    public Transform[] fpsHistoryBar;
    public Transform[] accHistory;
    public TextMesh[] accText;
    public TextMesh throwsText;
    public TextMesh gameStatsText;

    private float[] fpsHistory;
    private float timer;

    // Start is called before the first frame update
    void Start()
    {
        fpsHistory = new float[10];
        timer = 0;

        //populate acc history
        int idx = 0;
        // Scores are normalized between the lowest and highest stored score, reading negatives and
        // missing keys as 0.
        int maxScore = 0, minScore = int.MaxValue;

        for (int i = 0; i < accHistory.Length; i++)
        {
            maxScore = Mathf.Max(maxScore, PlayerPrefs.GetInt("MatchScore" + i.ToString(), 0));
            minScore = Mathf.Max(0, Mathf.Min(minScore, PlayerPrefs.GetInt("MatchScore" + i.ToString(), 0)));
        }

        float scoreRange = maxScore - minScore;

        foreach (Transform tr in accHistory)
        {
            // With all scores equal the range is 0 and bars are left untouched, avoiding a
            // division by zero.
            if (scoreRange > 0)
            {
                int score = Mathf.Max(0, PlayerPrefs.GetInt("MatchScore" + idx.ToString(), 0));
                // Example: scores 20, 50, 80 give min 20 and range 60; the 50 maps to 0.5, a bar
                // height of 0.4 centered at 0.74, shown as 50%.
                float value = (score - minScore) / scoreRange;

                tr.DOScaleY(value * 0.8f, 2).SetEase(Ease.OutSine);
                tr.DOLocalMoveY(0.54f + value * 0.8f * 0.5f, 2).SetEase(Ease.OutSine);
                accText[idx].text = ((int)(value * 100)).ToString() + "%";
            }
            idx++;
        }

        //populate thorws history
        if (!PlayerPrefs.HasKey("Throws1")) PlayerPrefs.SetInt("Throws1", 0);
        if (!PlayerPrefs.HasKey("Throws2")) PlayerPrefs.SetInt("Throws2", 0);
        if (!PlayerPrefs.HasKey("Throws3")) PlayerPrefs.SetInt("Throws3", 0);
        throwsText.text = PlayerPrefs.GetInt("Throws1").ToString() + "\n" +
            PlayerPrefs.GetInt("Throws2").ToString() + "\n" +
            PlayerPrefs.GetInt("Throws3").ToString();


        //populate stats
        if (!PlayerPrefs.HasKey("Stats1")) PlayerPrefs.SetInt("Stats1", 0);
        if (!PlayerPrefs.HasKey("Stats2")) PlayerPrefs.SetInt("Stats2", 0);
        if (!PlayerPrefs.HasKey("Stats3")) PlayerPrefs.SetInt("Stats3", 0);
        // Win and total counts default to 1, so the ratio reads 100% when neither key exists.
        if (!PlayerPrefs.HasKey("Stats4-W")) PlayerPrefs.SetInt("Stats4-W", 1);
        if (!PlayerPrefs.HasKey("Stats4-T")) PlayerPrefs.SetInt("Stats4-T", 1);
        if (!PlayerPrefs.HasKey("Stats5")) PlayerPrefs.SetInt("Stats5", 0);
        if (!PlayerPrefs.HasKey("Stats6")) PlayerPrefs.SetInt("Stats6", 0);

        gameStatsText.text = PlayerPrefs.GetInt("Stats1").ToString() + "\n" +
            PlayerPrefs.GetInt("Stats2").ToString() + "\n" +
            PlayerPrefs.GetInt("Stats3").ToString() + "\n" +
            (PlayerPrefs.GetInt("Stats4-W") / (float)PlayerPrefs.GetInt("Stats4-T") * 100f).ToString() + "%" + "\n\n" +
            PlayerPrefs.GetInt("Stats5").ToString() + "\n" +
            PlayerPrefs.GetInt("Stats6").ToString();
    }

    // Update is called once per frame
    void Update()
    {
        // The timer counts scaled time, while the FPS reading uses unscaled frame time.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
            return;
        }

        timer = 0.5f;

        //Update fps logic
        float newfps = 1.0f / Time.unscaledDeltaTime;
        // The fourth power makes drops stand out: 81 FPS gives 0.9^4 ≈ 0.66, and 90 or more clamps
        // to 1.
        float normalizedFPS = Mathf.Min(1.0f, Mathf.Pow((newfps * invTargetFPS), 4));
        fps.text = "FPS " + Mathf.RoundToInt(newfps).ToString();

        fpsBar.DOScaleX(normalizedFPS * 0.75f, 0.25f).SetEase(Ease.InOutSine);
        fpsBar.DOLocalMoveX(-1.7f + normalizedFPS * 0.5f * 0.75f, 0.25f).SetEase(Ease.InOutSine);

        // Shifts the history left so slot 9 holds the newest sample; slots start at 0.
        for (int i = 0; i < 9; i++)
        {
            fpsHistory[i] = fpsHistory[i + 1];

            fpsHistoryBar[i].DOScaleY(fpsHistory[i] * 0.25f, 0.25f).SetEase(Ease.InOutSine);
            fpsHistoryBar[i].DOLocalMoveY(0.75f + fpsHistory[i] * 0.5f * 0.25f, 0.25f).SetEase(Ease.InOutSine);
        }
        fpsHistory[9] = normalizedFPS;

        fpsHistoryBar[9].DOScaleY(normalizedFPS * 0.25f, 0.25f).SetEase(Ease.InOutSine);
        fpsHistoryBar[9].DOLocalMoveY(0.75f + normalizedFPS * 0.5f * 0.25f, 0.25f).SetEase(Ease.InOutSine);
    }
}
