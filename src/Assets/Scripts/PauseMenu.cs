using UnityEngine;

public class PauseMenu : MonoBehaviour
{
	public GameObject pausePanel;
	//GameButtonUI panel; its VRButton calls MyNetworkManager.NetworkPauseToggle
	public GameObject pauseButton;

	bool buttonShown = false;

	void Start() {
		pausePanel.SetActive(false);
		pauseButton.SetActive(false);
	}

	public void NetworkPause() {
		Time.timeScale = 0f;
		pausePanel.SetActive(true);
	}

	public void NetworkUnpause() {
		Time.timeScale = 1f;
		pausePanel.SetActive(false);
	}

	//Tweens run in pause mode: the game is frozen while the button shows
	public void NetworkShowPauseButton() {
		if (buttonShown) return;

		buttonShown = true;
		pauseButton.SetActive(true);
		pauseButton.GetComponent<GameButtonUI>().FadeIn(() => {}, 1f, true);
	}

	public void NetworkHidePauseButton() {
		if (!buttonShown) return;

		buttonShown = false;
		pauseButton.GetComponent<GameButtonUI>().FadeOut(1f, true, () => {
			if (!buttonShown) pauseButton.SetActive(false);
		});
	}
}
