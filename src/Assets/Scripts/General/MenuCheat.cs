using UnityEngine;
using UnityEngine.SceneManagement;
/// <summary>
/// Debug shortcut. Pressing F1 on any frame jumps straight to the "TutorialTest" scene, which must
/// be in the build's scene list.
/// </summary>
public class MenuCheat : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    { }
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F1))
        {
            SceneManager.LoadScene("TutorialTest");
        }
    }
}
