/*
 * Each frame drives a material's _DissolveY from the average level of the audio output, read from
 * the global listener spectrum rather than from this object's AudioSource.
 */
using UnityEngine;
[RequireComponent(typeof(AudioSource))]
public class AudioSpectrumListener : MonoBehaviour
{
    public Renderer fxRenderer;
    public float startY;
    public float height;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        float[] spectrum = new float[64];
        // Fills 64 frequency bins from channel 0; the array length must be a power of two within
        // Unity's accepted range.
        AudioListener.GetSpectrumData(spectrum, 0, FFTWindow.Rectangular);

        float avg = 0.0f;

        foreach (float each in spectrum)
        {
            avg += each;
        }

        avg /= spectrum.Length;

        // height scales the average into shader units: an average of 0.02 with height 50 and
        // startY 1 gives 2.
        fxRenderer.material.SetFloat("_DissolveY", startY + avg * height);
    }
}
