/*
 * Keeps running int and float totals in PlayerPrefs under string keys, reached through one static
 * instance that Start registers.
 */
using UnityEngine;

public class StatsManager : MonoBehaviour
{

    public static StatsManager instance = null;

    void Start()
    {
        // A second copy removes only this component, so its GameObject stays and the first
        // registered instance is kept.
        if (instance)
        {
            Destroy(this);
        }
        else
        {
            instance = this;
        }
    }

    /// <summary>
    /// A missing key counts as 0, so a first Add of 3 stores 3 and a later Add of 2 stores 5.
    /// </summary>
    public void Add(string key, int i)
    {
        int val = 0;
        if (PlayerPrefs.HasKey(key))
        {
            val = PlayerPrefs.GetInt(key);
        }

        PlayerPrefs.SetInt(key, val + i);
    }

    public void Add(string key, float f)
    {
        float val = 0;
        if (PlayerPrefs.HasKey(key))
        {
            val = PlayerPrefs.GetFloat(key);
        }

        PlayerPrefs.SetFloat(key, val + f);
    }

    public void Set(string key, int i)
    {
        PlayerPrefs.SetInt(key, i);
    }

    public void Set(string key, float f)
    {
        PlayerPrefs.SetFloat(key, f);
    }

    public int GetInt(string key)
    {
        if (PlayerPrefs.HasKey(key))
        {
            return PlayerPrefs.GetInt(key);
        }

        return 0;
    }

    public float GetFloat(string key)
    {
        if (PlayerPrefs.HasKey(key))
        {
            return PlayerPrefs.GetFloat(key);
        }

        return 0;
    }
}
