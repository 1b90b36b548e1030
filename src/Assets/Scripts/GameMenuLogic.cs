/*
 * Routes UI button presses, given as integers, to actions: a black fade and then loading MainMenu,
 * or starting the arena countdown at one of three AI levels. Start fills the lookup table, so
 * OnPress fails if it is called before Start runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class GameButtonLogic : MonoBehaviour
{
    private delegate void FunctionType();
    /// <summary>
    /// Maps each button to its handler and is filled in Start; every enum value has an entry.
    /// </summary>
    private Dictionary<GameButton, FunctionType> FunctionList;
    public enum GameButton
    {
        DEFAULT = -1,
        TO_MAINMENU = 0,
        AI_EASY = 1,
        AI_NORMAL = 2,
        AI_HARD = 3,
    }

    private GameButton buttonAction = GameButton.DEFAULT;
    public GameObject black_fade; //Fade ins when things trigger
    public GameObject rightCanvas;
    public GameObject leftCanvas;
    public GameObject ctrCanvas;


    void Start()
    {
        FunctionList = new Dictionary<GameButton, FunctionType>()
        {
            {GameButton.TO_MAINMENU, ToMainMenu},
            {GameButton.DEFAULT, DefaultFunction},
            {GameButton.AI_EASY, EasyAI},
            {GameButton.AI_NORMAL, NormalAI},
            {GameButton.AI_HARD, HardAI}
        };

    }

    void Update()
    {
    }

    /// <summary>
    /// Takes the enum's integer value, so 2 runs NormalAI; a value outside -1..3 has no entry, and
    /// the dictionary lookup throws KeyNotFoundException.
    /// </summary>
    public void OnPress(int gameButton)
    {
        this.buttonAction = (GameButton)gameButton;
        FunctionList[this.buttonAction]();
    }

    private void DefaultFunction()
    {
    }
    
    private void ToMainMenu()
    {
        FadeIn(() =>
        {
            SceneManager.LoadScene("MainMenu");
        }, 0.5f);
        this.buttonAction = GameButton.DEFAULT;

    }

    private void EasyAI()
    {
        // Easy, normal and hard pass 0, 1 and 2 to the countdown on the object named Game Logic.
        GameObject.Find("Game Logic").GetComponent<ArenaLogic>().StartCountDown(0);
        this.buttonAction = GameButton.DEFAULT;
    }
    
    private void NormalAI()
    {
        GameObject.Find("Game Logic").GetComponent<ArenaLogic>().StartCountDown(1);
        this.buttonAction = GameButton.DEFAULT;
    }
    
    private void HardAI()
    {
        GameObject.Find("Game Logic").GetComponent<ArenaLogic>().StartCountDown(2);
        this.buttonAction = GameButton.DEFAULT;
    }
    
    /// <summary>
    /// Spawns a copy of black_fade under each of the three canvases and fades every copy to opaque
    /// over fade_dur seconds; only the center tween's completion runs fn.
    /// </summary>
    private void FadeIn(TweenCallback fn, float fade_dur)
    {
        Image rightFade = Instantiate(black_fade, rightCanvas.transform).GetComponent<Image>();
        rightFade.DOFade(1.0f, fade_dur);
        Image leftFade = Instantiate(black_fade, leftCanvas.transform).GetComponent<Image>();
        leftFade.DOFade(1.0f, fade_dur);
        Image centerFade = Instantiate(black_fade, ctrCanvas.transform).GetComponent<Image>();
        centerFade.DOFade(1.0f, fade_dur).OnComplete(() =>
        {
            fn();
        });

    }
}
