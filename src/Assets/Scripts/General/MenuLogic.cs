/*
 * Sets up the menu scene on start: re-enables menu hand pointing, places the confirm ring and both
 * texts 1.5 units past the head on z but never beyond z = 1.5, and starts ambient music.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuLogic : MonoBehaviour
{

    public Transform confirmRing, confirmText, confirmTextShadow, playerHead;

    // Start is called before the first frame update
    void Start()
    {
        MenuHandBehavior.Enable = true;

        confirmRing.position = new Vector3(confirmRing.position.x, confirmRing.position.y, Mathf.Min(1.5f, playerHead.position.z + 1.5f));
        confirmText.position = new Vector3(confirmText.position.x, confirmText.position.y, Mathf.Min(1.5f, playerHead.position.z + 1.5f));
        confirmTextShadow.position = new Vector3(confirmTextShadow.position.x, confirmTextShadow.position.y, Mathf.Min(1.5f, playerHead.position.z + 1.5f));

        BGMManager.PlayAmbientBGM();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
