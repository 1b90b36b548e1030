/*
 * Toggles a ready button between its original colour and green and sets its label. ChangeText only
 * reads isWhite, while ToggleColor flips it, so the label shown depends on whether ChangeText is
 * called before or after ToggleColor.
 */
using UnityEngine;

public class ReadyButton : MonoBehaviour {

    Material mat;
    Color c;
    Color green = new Color(141f/255f, 1, 181f/255f);
    TextMesh tm;

    bool isWhite = true;

	// Use this for initialization
	void Start () {
        // Depends on child order: index 5 holds the tinted mesh, and the first child of index 4
        // holds the label.
        mat = transform.GetChild(5).GetComponent<MeshRenderer>().material;
        c = mat.color;
        // The original colour is cached fully opaque, so toggling back restores it at alpha 1.
        c.a = 1;
        tm = transform.GetChild(4).GetChild(0).GetComponent<TextMesh>();
    }
	
    public void ChangeText()
    {
        if (isWhite)
        {
            tm.text = "Ready";
        }
        else
        {
            tm.text = "Unready";
        }
    }
    public void ToggleColor()
    {
        if (isWhite)
        {
            mat.color = green;
        }
        else
        {
            mat.color = c;
        }

        isWhite = !isWhite;
    }
}
