/*
 * Switches a wing mesh between a fixed green and its starting colour, which Start caches at full
 * opacity.
 */
using UnityEngine;

public class WingColor : MonoBehaviour {

    Color c;
    Material mat;
    Color green = new Color(141f / 255f, 1, 181f / 255f);

    // Use this for initialization
    void Start () {
        mat = GetComponent<MeshRenderer>().material;
        c = mat.color;
        c.a = 1;
    }
	
	public void Green()
    {
        mat.color = green;
    }

    public void White()
    {
        mat.color = c;
    }
}
