/*
 * Spawns floating damage numbers at fixed world positions at each end of the arena. Each number is
 * a text object that is instantiated, coloured by side and headshot, knocked upward by a random
 * impulse, faded out over one second and then destroyed. The static methods rely on the instance
 * set in Awake, so a DamageSpawner must have woken in the scene before they are called.
 */
using UnityEngine;
using DG.Tweening;

public class DamageSpawner : MonoBehaviour
{
    public GameObject damageObject;
    /// <summary>
    /// Set to the last DamageSpawner to run Awake; the static methods spawn its damageObject.
    /// </summary>
    public static DamageSpawner instance;

    // Use this for initialization
    void Awake()
    {
        instance = this;
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public static void AddBlueDamage(int value, bool headshot = false)
    {
        GameObject damageNumber = Instantiate(instance.damageObject);
        damageNumber.transform.position = new Vector3(0f, 1.5f, 11.4f);
        if (headshot)
        {
            // Headshots double the spawned scale and use a lighter tint.
            damageNumber.transform.localScale = damageNumber.transform.localScale * 2;
        }
        TextMesh txt = damageNumber.GetComponent<TextMesh>();
        txt.text = value.ToString();
        txt.color = headshot ? new Color(114 / 255f, 255 / 255f, 255 / 255f) : new Color(57f / 255f, 114f / 255f, 255 / 255f);
        // Integer Random.Range excludes its maximum, so the sideways push is −5 to 4 and the
        // upward push 7 to 9.
        damageNumber.GetComponent<Rigidbody>().AddForce(new Vector3(Random.Range(-5, 5), Random.Range(7, 10), 0), ForceMode.Impulse);
        DOTween.ToAlpha(() => txt.color, x => txt.color = x, 0, 1);

        Destroy(damageNumber, 1);
    }

    public static void AddRedDamage(int value, bool headshot = false)
    {
        GameObject damageNumber = Instantiate(instance.damageObject);
        damageNumber.transform.position = new Vector3(0f, 1.5f, -11.4f);
        if (headshot)
        {
            damageNumber.transform.localScale = damageNumber.transform.localScale * 2;
        }
        TextMesh txt = damageNumber.GetComponent<TextMesh>();
        txt.text = value.ToString();
        txt.color = headshot ? new Color(1, 57f / 255f, 0.504f) : new Color(1, 57f / 255f, 57f / 255f);
        damageNumber.GetComponent<Rigidbody>().AddForce(new Vector3(Random.Range(-5, 5), Random.Range(7, 10), 0), ForceMode.Impulse);
        // Rotated 180° about Y, unlike the blue number at the opposite end.
        damageNumber.transform.Rotate(new Vector3(0, 180f, 0));
        DOTween.ToAlpha(() => txt.color, x => txt.color = x, 0, 1);

        // Lives half a second longer than the blue number, although the fade still finishes at one
        // second.
        Destroy(damageNumber, 1.5f);
    }
}
