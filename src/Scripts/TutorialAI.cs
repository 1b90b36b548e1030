/*
 * Shows the tutorial guide's speech bubbles and plays its talking gestures. AddTextBox clones the
 * hidden box and text templates under the Player child and grows them from zero scale at that
 * child's origin to the requested size and position over 0.4s. If a bubble is already listed, that
 * bubble is slid out along local X and faded over 0.7s, then destroyed, so the list never holds
 * more than one bubble. Each talk animation kills the shared talkSequence and builds a new one on
 * the models that Start located.
 */
using DG.Tweening;
using UnityEngine;
using System.Linq;
using ExtensionMethods;
using UnityEngine.SceneManagement;
using UnityEngine.Assertions.Must;

public partial class TutorialAI : MonoBehaviour
{
    public void AddTextBox(Vector3 localPos, Vector3 boxSize, Vector3 textSize, 
        string text, int dialogueAction)
    {
        AddTextBox(localPos, boxSize, textSize, text);
    }

    public void AddTextBox(Vector3 localPos, Vector3 boxSize, Vector3 textSize, string text)
    {
        // The templates are deactivated in Start, so each clone has to be switched on.
        GameObject boxObj = Instantiate(boxPrefab);
        boxObj.SetActive(true);
        // Assigning transform.parent keeps the world position, so local position and scale are
        // reset afterwards to make the tweens start from the Player child's origin.
        boxObj.transform.parent = PlayerChild.transform;
        boxObj.transform.localPosition = Vector3.zero;
        boxObj.transform.localScale = Vector3.zero;
        boxObj.transform.forward = transform.forward;

        GameObject textObj = Instantiate(textPrefab);
        textObj.SetActive(true);
        textObj.transform.parent = PlayerChild.transform;
        textObj.transform.localPosition = Vector3.zero;
        textObj.transform.localScale = Vector3.zero;
        textObj.GetComponent<TextMesh>().text = text;
        textObj.transform.forward = transform.forward;

        var tsec = 0.4f;
        boxObj.transform.DOScale(boxSize, tsec);
        boxObj.transform.DOLocalMove(localPos, tsec);

        textObj.transform.DOScale(textSize, tsec);
        textObj.transform.DOLocalMove(localPos, tsec);

        // For example, with list [A], adding B slides A out and fades it, drops A from the list,
        // then appends B, leaving [B].
        if (textBoxList.Count > 0)
        {
            var currentTextBox = textBoxList[0];
            var closeTime = 0.7f;

            currentTextBox.Box.transform.DOLocalMoveX(10, closeTime);
            currentTextBox.Text.transform.DOLocalMoveX(10, closeTime);

            currentTextBox.LeftRenderer.DOColor(new Color2(Color.white, Color.white), new Color2(Color.white.CopyAndSetAlpha(0), Color.white.CopyAndSetAlpha(0)), closeTime);
            currentTextBox.RightRenderer.DOColor(new Color2(Color.white, Color.white), new Color2(Color.white.CopyAndSetAlpha(0), Color.white.CopyAndSetAlpha(0)), closeTime);
            // The text fade uses a generic getter/setter tween on the TextMesh color. It lasts as
            // long as the line fades, so destroying both objects in its OnComplete happens once
            // the whole bubble has faded.
            DOTween.To(() => currentTextBox.TextMeshObj.color, x => currentTextBox.TextMeshObj.color = x, Color.white.CopyAndSetAlpha(0), closeTime)
                .OnComplete(() =>
                {
                    Destroy(currentTextBox.Box);
                    Destroy(currentTextBox.Text);
                });
            // The bubble leaves the list at once while the closure keeps its reference, so a
            // second call during the fade targets the next bubble instead.
            textBoxList.RemoveAt(0);
        }

        TextBox tb = new TextBox(boxObj , textObj);
        textBoxList.Add(tb);
    }

    /// <summary>
    /// Dismisses the oldest bubble with the same slide and fade but adds nothing. It does nothing
    /// when the list is empty.
    /// </summary>
    public void RemoveText()
    {
        if (textBoxList.Count > 0)
        {
            var currentTextBox = textBoxList[0];
            var closeTime = 0.7f;

            currentTextBox.Box.transform.DOLocalMoveX(10, closeTime);
            currentTextBox.Text.transform.DOLocalMoveX(10, closeTime);

            currentTextBox.LeftRenderer.DOColor(new Color2(Color.white, Color.white), new Color2(Color.white.CopyAndSetAlpha(0), Color.white.CopyAndSetAlpha(0)), closeTime);
            currentTextBox.RightRenderer.DOColor(new Color2(Color.white, Color.white), new Color2(Color.white.CopyAndSetAlpha(0), Color.white.CopyAndSetAlpha(0)), closeTime);
            DOTween.To(() => currentTextBox.TextMeshObj.color, x => currentTextBox.TextMeshObj.color = x, Color.white.CopyAndSetAlpha(0), closeTime)
                .OnComplete(() =>
                {
                    Destroy(currentTextBox.Box);
                    Destroy(currentTextBox.Text);
                });
            textBoxList.RemoveAt(0);
        }
    }

    public void DoTalkAnimation1()
    {
        // Killing the running sequence stops two gestures from tweening the same transforms; each
        // model stays wherever the killed tweens left it.
        talkSequence.Kill();
        talkSequence = DOTween.Sequence();

        // The appended steps run back to back: rise over 0.5s, six 0.2s bobs between 0.9 and 1,
        // then a 0.7s drop to Y 0, for 2.4s in all.
        talkSequence.Append(RightHandModel.transform.DOLocalMoveY(1, 0.5f));
        talkSequence.Append(RightHandModel.transform.DOLocalMoveY(0.9f, 0.2f));
        talkSequence.Append(RightHandModel.transform.DOLocalMoveY(1, 0.2f));
        talkSequence.Append(RightHandModel.transform.DOLocalMoveY(0.9f, 0.2f));
        talkSequence.Append(RightHandModel.transform.DOLocalMoveY(1, 0.2f));
        talkSequence.Append(RightHandModel.transform.DOLocalMoveY(0.9f, 0.2f));
        talkSequence.Append(RightHandModel.transform.DOLocalMoveY(1, 0.2f));
        talkSequence.Append(RightHandModel.transform.DOLocalMoveY(0, 0.7f));

        // Insert uses absolute times, so the head tilt runs alongside the hand chain: out over 0
        // to 0.5s, back from 0.8s to 1.3s.
        talkSequence.Insert(0, MainHead.transform.DORotate(new Vector3(0, 0, -18), 0.5f));
        talkSequence.Insert(0.8f, MainHead.transform.DORotate(new Vector3(0, 0, 0), 0.5f));
    }

    public void DoTalkAnimation2()
    {
        talkSequence.Kill();
        talkSequence = DOTween.Sequence();

        talkSequence.Append(RightHandModel.transform.DOLocalMove(new Vector3(-0.456f, 0.175f, -0.488f), 0.5f));
        talkSequence.Append(RightHandModel.transform.DOLocalMove(new Vector3(-0.425f, -0.389f, -0.615f), 0.2f));
        // Returns the hand to the rest position recorded in Start. The hand chain totals 1.1s,
        // while the head tilt runs to 1.2s.
        talkSequence.Append(RightHandModel.transform.DOLocalMove(RightHandOriginalPosition, 0.4f));

        talkSequence.Insert(0, MainHead.transform.DORotate(new Vector3(0, 0, -6), 0.3f));
        talkSequence.Insert(0.3f, MainHead.transform.DORotate(new Vector3(0, 0, 6), 0.6f));
        talkSequence.Insert(0.9f, MainHead.transform.DORotate(new Vector3(0, 0, 0), 0.3f));

        talkSequence.Insert(0, LeftHandModel.transform.DOLocalMove(new Vector3(0.5f, 0f, -0.6f), 0.5f));
        talkSequence.Insert(0.5f, LeftHandModel.transform.DOLocalMove(LeftHandOriginalPosition, 0.5f));
    }

    public void DoTalkAnimation3()
    {
        talkSequence.Kill();
        talkSequence = DOTween.Sequence();

        // Every step here is inserted, so all parts run in parallel: the head and left hand go out
        // over 0 to 0.5s and back over 0.5 to 1.0s, and the right hand takes 0.8s each way, ending
        // at 1.6s.
        talkSequence.Insert(0, MainHead.transform.DOLocalRotate(new Vector3(-9, 0, 0), 0.5f));
        talkSequence.Insert(0.5f, MainHead.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.5f));

        talkSequence.Insert(0, LeftHandModel.transform.DOLocalMoveY(-0.4f, 0.5f));
        talkSequence.Insert(0, LeftHandModel.transform.DOLocalRotate(new Vector3(-73.5f, 0, 0), 0.5f));
        talkSequence.Insert(0.5f, LeftHandModel.transform.DOLocalMoveY(0, 0.5f));
        talkSequence.Insert(0.5f, LeftHandModel.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.5f));

        talkSequence.Insert(0, RightHandModel.transform.DOLocalMove(new Vector3(-0.423f, 0f, -0.263f), 0.8f));
        talkSequence.Insert(0, RightHandModel.transform.DOLocalRotate(new Vector3(0, 0, -67.1f), 0.8f));
        talkSequence.Insert(0.8f, RightHandModel.transform.DOLocalMove(RightHandOriginalPosition, 0.8f));
        talkSequence.Insert(0.8f, RightHandModel.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.8f));
    }
}
