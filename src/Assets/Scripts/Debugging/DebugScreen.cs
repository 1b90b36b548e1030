/*
 * Shows the last 50 logged messages on a TextMesh through a static instance set in Start; Log
 * before that is dropped, while Clear, Hide and Show need the instance to exist.
 */
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;
public class DebugScreen : MonoBehaviour {

    public static DebugScreen instance { private set; get; }
    List<string> DebugMessages;
    TextMesh textMesh;
    // Use this for initialization
    void Start () {
        DebugMessages = new List<string>();
        textMesh = GetComponent<TextMesh>();
        instance = this;

    }

    

    public static void Log(System.Object obj) {
        if (instance == null)
            return;
        if (obj != null)
            instance.DebugMessages.Add(obj.ToString());
        else
            instance.DebugMessages.Add("null");
        // One message is added per call, so removing the oldest keeps the count at 50.
        if (instance.DebugMessages.Count > 50)
            instance.DebugMessages.RemoveAt(0);
        string s = string.Empty;
        foreach (string ss in instance.DebugMessages) {
            s += ss + '\n';
        }
        instance.textMesh.text = s;
    }

    public static void Clear() {
        instance.DebugMessages.Clear();
        instance.textMesh.text = string.Empty;
    }

    public static void Hide() {
        instance.textMesh.color = instance.textMesh.color.CopyAndSetAlpha(0f);
    }

    public static void Show() {
        instance.textMesh.color = instance.textMesh.color.CopyAndSetAlpha(1f);
    }

    // Update is called once per frame
    void Update () {
		if (Input.GetKeyDown(KeyCode.Backspace))
            textMesh.color = textMesh.color.CopyAndSetAlpha(1f - textMesh.color.a);
        if (Input.GetKeyDown(KeyCode.Backslash))
            Clear();
	}
}
