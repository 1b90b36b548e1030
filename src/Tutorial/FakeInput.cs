using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine.SceneManagement;

/// <summary>
/// Only holds two inspector references and runs no logic of its own.
/// </summary>
public class FakeInput : MonoBehaviour
{
    public GameObject GestureShield;
    public GameObject ShieldEffect;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
