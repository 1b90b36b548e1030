/*
 * A countdown display. Start hides the object until StartTimer shows it, so Update counts down
 * only after that call. Every second the fractional part of the elapsed time sweeps the border
 * material's "_Cutoff" value, and the text shows the remaining whole seconds. The object shrinks
 * to nothing when the count reaches zero.
 */
using UnityEngine;

public class TimerV1 : MonoBehaviour
{
    private float ElapsedTime;

    public float StartTime = 120;

    private Material borderMat;
    // Start is called before the first frame update

    

    void Start()
    {
        gameObject.SetActive(false);
        // Caches the first child's material, which drives the border sweep in Update.
        borderMat = gameObject.transform.GetChild(0).GetComponent<MeshRenderer>().material;
    }

    public void StartTimer()
    {
        gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        StartTime -= Time.deltaTime;
        ElapsedTime += Time.deltaTime;

        if(ElapsedTime > 1)
        {
            // Keeps only the fraction, e.g. 1.02 becomes 0.02, so the cutoff restarts each second.
            ElapsedTime = ElapsedTime - Mathf.Floor(ElapsedTime);
        }

        // An exact zero is replaced by 0.01 before it reaches the shader.
        float CutOff = ElapsedTime == 0? 0.01f : ElapsedTime;
        borderMat.SetFloat("_Cutoff", CutOff);

        // The int cast truncates toward zero, so values from -0.99 to 0.99 all round to 0.
        int rounded_time = ((int)(StartTime));

        if(rounded_time >= 0 )
        {
            TextMesh textMesh= transform.Find("Text").GetComponent<TextMesh >();
            textMesh.text = ((int)StartTime).ToString();

            if(rounded_time == 0)
            {
                // Hides the timer by scaling it to zero; Update keeps running and keeps counting
                // down.
                transform.localScale = Vector3.zero;
            }
        }
        

        

    }
}
