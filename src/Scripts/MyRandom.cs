/*
 * Keeps its own copy of Unity's random state, loading it before each Range draw and saving it
 * after, so other callers' draws don't shift this sequence.
 */
using UnityEngine;
public class MyRandom : MonoBehaviour
{
    static UnityEngine.Random.State state = UnityEngine.Random.state;
    public static void InitState(int seed)
    {
        UnityEngine.Random.InitState(seed);
        state = UnityEngine.Random.state;
    }
    public static int Range(int min, int max)
    {
        UnityEngine.Random.state = state;
        int i = UnityEngine.Random.Range(min, max);
        state = UnityEngine.Random.state;
        return i;
    }
}
