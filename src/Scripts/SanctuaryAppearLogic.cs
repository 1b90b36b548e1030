using UnityEngine;
using DG.Tweening;

public class SanctuaryAppearLogic : MonoBehaviour
{
    
    // Start is called before the first frame update
    void Start()
    {
        GameObject child = transform.Find("Base").gameObject;
        (child.GetComponent<MeshRenderer>().material).DOFade(1, 1.5f);
    }
}
