using UnityEngine;
using DG.Tweening;

public class SanctuaryAppearLogic : MonoBehaviour
{
    
    // Start is called before the first frame update
    void Start()
    {
        // Fades to opaque over 1.5 s. This needs a child named Base with a MeshRenderer.
        transform.Find("Base").gameObject.GetComponent<MeshRenderer>().material.DOFade(1, 1.5f);
    }
}
