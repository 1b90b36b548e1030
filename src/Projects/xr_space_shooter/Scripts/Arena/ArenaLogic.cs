/*
 * Runs one arena match from lobby to result. Start slides the monoliths open, dims lights, starts
 * lobby music and caches light baselines. StartCountDown sets the AI difficulty and schedules
 * announcer lines, while Update counts three seconds down on screen. At zero, Update fades the AI
 * menu and dissolves the centre wall, whose completion marks the game started and brings in
 * element spawns, supports and the AI. After that, Update waits out WaitTimer, accumulates play
 * time and dissolves the arena box before starting both timers. RedTakeDamage and BlueTakeDamage
 * change health, flash lights, tally stats for the local player and forward hits, then
 * CheckGameState decides a winner, records the score history and ends spawned effects.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using ExtensionMethods;

public class ArenaLogic : MonoBehaviour
{
    public MeshRenderer ArenaBox;

    public TimerV1 RedTimer;
    public TimerV1 BlueTimer;
    public GameObject PlatformBlastParticle;
    public GameObject BlueWallHealth;
    public GameObject RedWallHealth;
    public float MinY;
    /// <summary>
    /// MaxY is where the arena box dissolve starts and MinY where it ends. DissolveSpeed is in
    /// units per second, so MaxY 10, MinY 0 and speed 1 take ten seconds.
    /// </summary>
    public float MaxY = 10.0f;
    public float DissolveSpeed = 1.0f;
    /// <summary>
    /// Seconds to hold after the match starts before the play timer and the dissolve advance.
    /// </summary>
    public float WaitTimer = 0.0f;

    /// <summary>
    /// Receives the local player's damage: blue's when offline or on the server, red's on a client.
    /// </summary>
    public HealthDisplayV2 Player;

    public Transform MonolithPlayerLeft;
    public Transform MonolithPlayerRight;
    public Transform MonolithPlayerScreen;
    public Transform MonolithEnemyLeft;
    public Transform MonolithEnemyRight;
    public Transform MonolithEnemyScreen;

    public ElementSpawner elementSpawner;

    public Light RedLight;
    public MeshRenderer RedScreen;
    public Light BlueLight;
    public MeshRenderer BlueScreen;

    /// <summary>
    /// Baseline light colours and ranges captured in Start; the hit flash tweens ranges away from
    /// these values and back.
    /// </summary>
    Color RedLightColor;
    Color BlueLightColor;
    float BlueLightRange;
    float RedLightRange;

    /// <summary>
    /// Current dissolve height; it starts at MaxY and is lowered toward MinY once the match runs.
    /// </summary>
    private float _currentY;
    /// <summary>
    /// Both healths stay within 0 to 100, since each damage call clamps them.
    /// </summary>
    private float _RedHealth;
    private float _BlueHealth;

    private bool _gameStarted;
    private bool _gameOver;

    bool _countDownStarted;
    float _countDownTimer;
    /// <summary>
    /// Kept so that a repeated StartCountDown can kill the previous announcer sequence before
    /// scheduling a new one.
    /// </summary>
    private Sequence countdownSeq;

    // For Win lose logic
    int dmg_dealt;
    /// <summary>
    /// Damage per minute, derived only when the game ends.
    /// </summary>
    float dpm;
    int headshot;
    int dmg_taken;
    /// <summary>
    /// Seconds of play since WaitTimer ran out; this is the divisor for dpm.
    /// </summary>
    float timer;

    public bool IsGameOver()
    {
        return _gameOver;
    }

    void Start()
    {
        // The chained assignment stores 0 in each int and float field.
        timer = dpm = dmg_dealt = headshot = dmg_taken = 0;

        _currentY = MaxY;
        _RedHealth = _BlueHealth = 100.0f;

        _gameStarted = false;
        _gameOver = false;

        PlatformBlastParticle.SetActive(false);

        // Monoliths slide to world X of ±2.5 over one second, overshooting slightly. Their screens
        // then fade to 70% opacity once the slide ends.
        MonolithPlayerLeft.DOMoveX(-2.5f, 1.0f).SetEase(Ease.OutBack);
        MonolithPlayerRight.DOMoveX(2.5f, 1.0f).SetEase(Ease.OutBack);
        MonolithPlayerScreen.gameObject.GetComponent<Renderer>().material.DOFade(0.7f, 1.0f).SetDelay(1.0f);

        MonolithEnemyLeft.DOMoveX(-2.5f, 1.0f).SetEase(Ease.OutBack);
        MonolithEnemyRight.DOMoveX(2.5f, 1.0f).SetEase(Ease.OutBack);
        MonolithEnemyScreen.gameObject.GetComponent<Renderer>().material.DOFade(0.7f, 1.0f).SetDelay(1.0f);

        _countDownStarted = false;
        _countDownTimer = 3.0f;

        if ( elementSpawner )
        {
            elementSpawner.DimLights();
        }
        else
        {
            Debug.Log("Please pass Element spawner to Arena logic");
        }

        BGMManager.PlayLobbyBGM(1, 0.5f);

        // This must run before any damage call, because the hit flash restores the lights to these
        // cached ranges.
        RedLightColor = RedLight.color;
        BlueLightColor = BlueLight.color;
        RedLightRange = RedLight.range;
        BlueLightRange = BlueLight.range;
    }

    /// <summary>
    /// Marks the match started at once, which skips the countdown path in Update along with its
    /// element and AI setup.
    /// </summary>
    public void StartGame()
    {
        _gameStarted = true;
        BGMManager.PlayGameBGM(1, 0.5f);
    }

    public void StartCountDown(int aiDifficulty)
    {
        _countDownStarted = true;
        // Resetting the timer lets a second call restart the count from three.
        _countDownTimer = 3.0f;

        SimpleAI.instance.SetDifficultyLevel(aiDifficulty);

        GameObject go2D = GameObject.Find("2DSounds");
        // Killing the earlier sequence stops a repeated selection from playing two sets of
        // announcer lines.
        if (this.countdownSeq != null && this.countdownSeq.IsActive())
        {
            this.countdownSeq.Kill();
        }

        this.countdownSeq = DOTween.Sequence();
        // Callbacks at 0, 1 and 2 seconds play countdown clips from index 2 down to 0, alongside
        // the 3, 2, 1 shown by Update. At 3 seconds one of the first two opener clips plays, since
        // integer Random.Range excludes its maximum.
        this.countdownSeq.AppendCallback(() =>
        {
            SFXManager.PlaySFX(go2D, SFXManager.instance.AnnoucerCountDownSFXList[2]);
        });

        this.countdownSeq.InsertCallback(1, () =>
        {
            SFXManager.PlaySFX(go2D, SFXManager.instance.AnnoucerCountDownSFXList[1]);
        });

        this.countdownSeq.InsertCallback(2, () =>
        {
            SFXManager.PlaySFX(go2D, SFXManager.instance.AnnoucerCountDownSFXList[0]);
        });
        
        this.countdownSeq.InsertCallback(3, () =>
        {
            SFXManager.PlaySFX(go2D, SFXManager.instance.AnnoucerOpenMatchSFXList[UnityEngine.Random.Range(0, 2)]);
        });
    }

    void Update()
    {
        // Before the match starts only the countdown runs, and the early return keeps the dissolve
        // and timer code below waiting.
        if (!_gameStarted)
        {
            if (_countDownStarted)
            {
                _countDownTimer -= Time.deltaTime;

                TextMesh centerText = GameObject.Find("CenterText").GetComponent<TextMesh>();
                // CeilToInt rounds up, so 2.3 seconds left shows 3; Max holds the display at 0
                // once the timer goes negative. Difficulty 0 reads Easy, 1 Normal and anything
                // else Hard.
                centerText.text = Mathf.Max(0, Mathf.CeilToInt(_countDownTimer)).ToString() + "\n" + "Selected: " + (SimpleAI.instance.difficultyLevel == 0 ? "Easy" : SimpleAI.instance.difficultyLevel == 1 ? "Normal" : "Hard");

                if (_countDownTimer <= 0)
                {
                    // Clearing the flag makes the menu fade and the wall dissolve happen once.
                    _countDownStarted = false;

                    GameObject menu = GameObject.Find("AISelectionMenu");
                    
                    menu.transform.Find("EasyAIButton").GetComponent<GameButtonUI>().FadeOut(0.5f);
                    menu.transform.Find("EasyAIButton").GetComponent<GameButtonUI>().HideModel();

                    menu.transform.Find("NormalAIButton").GetComponent<GameButtonUI>().FadeOut(0.5f);
                    menu.transform.Find("NormalAIButton").GetComponent<GameButtonUI>().HideModel();
                    
                    menu.transform.Find("HardAIButton").GetComponent<GameButtonUI>().FadeOut(0.5f);
                    menu.transform.Find("HardAIButton").GetComponent<GameButtonUI>().HideModel();

                    DOTween.ToAlpha(() => centerText.color, x => centerText.color = x, 0, 0.5f);
                    MeshRenderer centerWall = GameObject.Find("CenterWall").GetComponent<MeshRenderer>();
                    // The match only counts as started when the one-second wall dissolve finishes;
                    // at that point both element spawns, the support spawner and the AI begin.
                    centerWall.material.DOFloat(1, "_DissolveAmount", 1).onComplete = () =>
                    {
                        _gameStarted = true;

                        //Initialize elements
                        GameObject.Find("ElementManager").GetComponent<ElementSpawner>().InitBlueSpawn();
                        GameObject.Find("ElementManager").GetComponent<ElementSpawner>().InitRedSpawn();   

                        GameObject.Find("SupportManager").GetComponent<SupportSpawner>().enabled = true;

                        SimpleAI.instance.ActivateAI();
                    };
                    BGMManager.PlayGameBGM(0.5f, 0.5f);
                }
            }
            return;
        }

        // While WaitTimer is positive, neither the play timer nor the arena dissolve advances.
        if (WaitTimer > 0)
        {
            WaitTimer -= Time.deltaTime;
            return;
        }
        //timer calculation
        timer += Time.deltaTime;

        /* Dissolve out animation */
        if (_currentY > MinY)
        {
            // The material receives the height from before this frame's step.
            ArenaBox.material.SetFloat("_DissolveY", _currentY);
            // Max clamps at MinY, so the equality below becomes true exactly once. On later frames
            // the outer check fails and the timers are not started again.
            _currentY = Mathf.Max(MinY, _currentY - (Time.deltaTime * DissolveSpeed));

            // Start timer after dissolve animation is done
            if (_currentY == MinY)
            {
                if (RedTimer)
                {
                    RedTimer.StartTimer();
                }

                if (BlueTimer)
                {
                    BlueTimer.StartTimer();
                }

                if (MyNetworkManager.GetInstance())
                {
                }
            }
        }
    }

    /// <summary>
    /// Ends spawned effects at game over. When networked, overload and ice wall effects are
    /// deactivated through their network object and given zero duration, while smoke screens are
    /// only deactivated. Offline, only overload and ice wall durations are zeroed.
    /// </summary>
    void DestroySpawns()
    {
        if ( MyNetworkManager.GetInstance() )
        {
            OverloadEffect[] overloads = GameObject.FindObjectsOfType<OverloadEffect>();
            foreach (OverloadEffect each in overloads)
            {
                each.GetComponent<MyNetworkObject>().DeactivateDestroy();
                each.Duration = 0;
            }

            IcewallEffect[] icewalls = GameObject.FindObjectsOfType<IcewallEffect>();
            foreach (IcewallEffect each in icewalls)
            {
                each.GetComponent<MyNetworkObject>().DeactivateDestroy();
                each.Duration = 0;
            }

            SmokeScreenEffect[] smokeScreens = GameObject.FindObjectsOfType<SmokeScreenEffect>();
            foreach (SmokeScreenEffect each in smokeScreens)
            {
                each.GetComponent<MyNetworkObject>().DeactivateDestroy();
            }
        }
        else
        {
            OverloadEffect[] overloads = GameObject.FindObjectsOfType<OverloadEffect>();
            foreach (OverloadEffect each in overloads)
            {
                each.Duration = 0;
            }
            IcewallEffect[] icewalls = GameObject.FindObjectsOfType<IcewallEffect>();
            foreach (IcewallEffect each in icewalls)
            {
                each.Duration = 0;
            }
        }
    }
    // Check if either side win
    public void CheckGameState()
    {
        // Guards against recording stats and match scores more than once per match, since every
        // damage call ends here.
        if ( _gameOver )
        {
            return;
        }

        if (!MyNetworkManager.GetInstance())
        {
            // Offline, the game ends when either side reaches zero. A tie, including both at zero,
            // goes to red because blue must be strictly higher.
            if ((_RedHealth <= 0.0f) || (_BlueHealth <= 0.0f))
            {
                _gameOver = true;
                // timer is in seconds, so 300 damage over 120 s gives dpm 150. Score adds 100 per
                // damage dealt, subtracts 20 per damage taken, adds 100 per dpm unit (truncated)
                // and 100 per headshot. With 50 taken and 2 headshots that is 30000 − 1000 + 15000
                // + 200 = 44200.
                dpm = dmg_dealt / (timer / 60);
                int score = (dmg_dealt * 100) - (dmg_taken * 20) + (int)(dpm * 100) + (headshot * 100);
                GetComponent<WinLoseLogic>().score = score;
                GetComponent<WinLoseLogic>().dpm = dpm;
                GetComponent<WinLoseLogic>().damageDeal = dmg_dealt;
                GetComponent<WinLoseLogic>().damageTaken = dmg_taken;
                GetComponent<WinLoseLogic>().headShot = headshot;

                SimpleAI.instance.DeactivateAI();

                StatsManager.instance.Add("Stats1", headshot);
                StatsManager.instance.Add("Stats2", dmg_dealt);
                StatsManager.instance.Add("Stats3", dmg_taken);

                // Shifts a five-entry history down one slot, dropping MatchScore0, and then stores
                // this match's score in MatchScore4.
                for (int i = 0; i < 4; i++)
                {
                    StatsManager.instance.Set("MatchScore" + i, StatsManager.instance.GetInt("MatchScore" + (i + 1)));
                }
                StatsManager.instance.Set("MatchScore4", score);

                if (_BlueHealth > _RedHealth)
                {
                    // The second argument is BLUE offline, matching Player receiving blue's
                    // damage.
                    GetComponent<WinLoseLogic>().SetWinner(WinLoseLogic.PLAYER.BLUE, WinLoseLogic.PLAYER.BLUE);
                }
                else
                {
                    GetComponent<WinLoseLogic>().SetWinner(WinLoseLogic.PLAYER.RED, WinLoseLogic.PLAYER.BLUE);
                }
                DestroySpawns();
            }

        }
        else
        {
            // When networked, a side loses below 1 health while the other is above 0. If both fall
            // together, neither branch runs and the game does not end here.
            if (_BlueHealth < 1.0f && _RedHealth > 0.0f)
            {
                dpm = dmg_dealt / (timer / 60);
                int score = (dmg_dealt * 100) - (dmg_taken * 20) + (int)(dpm * 100) + (headshot*100);
                GetComponent<WinLoseLogic>().score = score;
                GetComponent<WinLoseLogic>().dpm = dpm;
                GetComponent<WinLoseLogic>().damageDeal = dmg_dealt;
                GetComponent<WinLoseLogic>().damageTaken = dmg_taken;
                GetComponent<WinLoseLogic>().headShot = headshot;
                StatsManager.instance.Add("Stats1", headshot);
                StatsManager.instance.Add("Stats2", dmg_dealt);
                StatsManager.instance.Add("Stats3", dmg_taken);

                for (int i = 0; i < 4; i++)
                {
                    StatsManager.instance.Set("MatchScore" + i, StatsManager.instance.GetInt("MatchScore" + (i + 1)));
                }
                StatsManager.instance.Set("MatchScore4", score);

                // The second argument is BLUE on the server and RED on a client, matching which
                // side's damage each feeds to Player.
                GetComponent<WinLoseLogic>().SetWinner(WinLoseLogic.PLAYER.RED, MyNetworkManager.GetInstance().IsServer() ? WinLoseLogic.PLAYER.BLUE : WinLoseLogic.PLAYER.RED);
                _gameOver = true;
                DestroySpawns();
            }
            else if (_BlueHealth > 0.0f && _RedHealth < 1.0f)
            {
                dpm = dmg_dealt / (timer / 60);
                int score = (dmg_dealt * 100) - (dmg_taken * 20) + (int)(dpm * 100) + (headshot * 100);
                GetComponent<WinLoseLogic>().score = score;
                GetComponent<WinLoseLogic>().dpm = dpm;
                GetComponent<WinLoseLogic>().damageDeal = dmg_dealt;
                GetComponent<WinLoseLogic>().damageTaken = dmg_taken;
                GetComponent<WinLoseLogic>().headShot = headshot;
                StatsManager.instance.Add("Stats1", headshot);
                StatsManager.instance.Add("Stats2", dmg_dealt);
                StatsManager.instance.Add("Stats3", dmg_taken);

                for (int i = 0; i < 4; i++)
                {
                    StatsManager.instance.Set("MatchScore" + i, StatsManager.instance.GetInt("MatchScore" + (i + 1)));
                }
                StatsManager.instance.Set("MatchScore4", score);

                GetComponent<WinLoseLogic>().SetWinner(WinLoseLogic.PLAYER.BLUE, MyNetworkManager.GetInstance().IsServer() ? WinLoseLogic.PLAYER.BLUE : WinLoseLogic.PLAYER.RED);
                _gameOver = true;
                DestroySpawns();
            }
        }
    }

    /// <summary>
    /// Applies damage to red (negative values heal) and clamps health to 0–100. It then flashes the
    /// lights and red screen, forwards the hit over the network when send is true, tallies stats
    /// from the local player's side and checks for a winner.
    /// </summary>
    public void RedTakeDamage(float dmg, bool send = true)
    {
        float previous = _RedHealth;
        _RedHealth -= dmg;

        // Only a hit that leaves health at 0 or above gets the flash; a hit that drops health
        // below 0 is clamped and skips it.
        if (_RedHealth < 0)
            _RedHealth = 0;
        else if (dmg > 0)
        {
            // This means that red health is not drop to 0
            DOTween.To(() => BlueLight.range, x => BlueLight.range = x, BlueLightRange * 2.0f, 0.2f);

            // The red light shrinks to 40% and the blue one grows to double over 0.2 s. Both then
            // return to baseline over 0.8 s, and the red screen fades back to full opacity.
            DOTween.To(() => RedLight.range, x => RedLight.range = x, RedLightRange * 0.4f, 0.2f).OnComplete(() =>
            {
                DOTween.To(() => RedLight.range, x => RedLight.range = x, RedLightRange, 0.8f);
                DOTween.To(() => BlueLight.range, x => BlueLight.range = x, BlueLightRange, 0.8f);
                RedScreen.material.DOColor(RedScreen.material.color.CopyAndSetAlpha(1.0f), 0.4f);
            });
        }

        if (_RedHealth > 100)
        {
            _RedHealth = 100;
        }
        if (RedWallHealth)
        {
            RedWallHealth.GetComponent<WallHealthBarV2>().TakeDamage(dmg);
        }

        // Every call, even a heal, dips the red screen to 10% opacity within 0.1 s. The flash
        // callback later restores it, but a hit below zero leaves it dim.
        RedScreen.material.DOColor(RedScreen.material.color.CopyAndSetAlpha(0.1f), 0.1f);

        if (!MyNetworkManager.GetInstance())
        {
            if (dmg > 0)
            {
                // The cast truncates, so 12.7 damage counts as 12.
                dmg_dealt += (int)dmg; //Player dealt
            }
        }
        else
        {
            if (send)
            {
                // Side code 1 marks red. A call with send false applies the damage locally without
                // calling NetworkDamage.
                MyNetworkManager.GetInstance().NetworkDamage((int)dmg, 1);
            }

            // A client plays red, so it feeds red's damage to Player and counts it as taken; the
            // server counts the same damage as dealt.
            if (!MyNetworkManager.GetInstance().IsServer())
            {
                Player.TakeDamage((int)dmg);
                if (dmg > 0)
                {
                    dmg_taken += (int)dmg; //Player taken in multi
                }

                // The low-health cue plays only on the hit that crosses from 20 or more to below
                // 20 while still alive.
                if (_RedHealth < 20 && previous >= 20 && _RedHealth > 0)
                {
                    GameObject go2D = GameObject.Find("2DSounds");
                    SFXManager.PlaySFX(go2D, SFXManager.instance.AILowHealthSFXList[0]);
                }
            }
            else
            {
                if (dmg > 0)
                {
                    dmg_dealt += (int)dmg; //Player dealt in multi
                }
            }
                
        }

        CheckGameState();
    }

    /// <summary>
    /// Mirrors RedTakeDamage for blue, using side code 0; blue is the local player offline and on
    /// the server.
    /// </summary>
    public void BlueTakeDamage(float dmg, bool send = true)
    {
        float previousHealth = _BlueHealth;
        _BlueHealth -= dmg;

        if (_BlueHealth < 0)
            _BlueHealth = 0;
        else if (dmg > 0)
        {
            DOTween.To(() => RedLight.range, x => RedLight.range = x, RedLightRange * 2.0f, 0.2f);

            DOTween.To(() => BlueLight.range, x => BlueLight.range = x, BlueLightRange * 0.4f, 0.2f).OnComplete(() =>
            {
                DOTween.To(() => BlueLight.range, x => BlueLight.range = x, BlueLightRange, 0.8f);
                DOTween.To(() => RedLight.range, x => RedLight.range = x, RedLightRange, 0.8f);
                BlueScreen.material.DOColor(BlueScreen.material.color.CopyAndSetAlpha(1.0f), 0.4f);
            });
        }

        if (_BlueHealth > 100)
        {
            _BlueHealth = 100;
        }
        if (BlueWallHealth)
        {
            BlueWallHealth.GetComponent<WallHealthBarV2>().TakeDamage(dmg);
        }

        if (!MyNetworkManager.GetInstance())
        {
            Player.TakeDamage((int)dmg);
            if (dmg > 0)
            {
                dmg_taken += (int)dmg; //Player taken
            }

            // Offline this check has no alive condition, so a hit going from 20 or more straight
            // to 0 still plays the cue.
            if (_BlueHealth < 20 && previousHealth >= 20)
            {
                GameObject go2D = GameObject.Find("2DSounds");
                SFXManager.PlaySFX(go2D, SFXManager.instance.AILowHealthSFXList[0]);
            }
        }
        else
        {
            if (send)
            {
                MyNetworkManager.GetInstance().NetworkDamage((int)dmg, 0);
            }

            if (MyNetworkManager.GetInstance().IsServer())
            {
                if (dmg > 0)
                {
                    dmg_taken += (int)dmg; //Player taken in multi
                }
                Player.TakeDamage((int)dmg);

                if (_BlueHealth < 20 && previousHealth >= 20 && _BlueHealth > 0)
                {
                    GameObject go2D = GameObject.Find("2DSounds");
                    SFXManager.PlaySFX(go2D, SFXManager.instance.AILowHealthSFXList[0]);
                }
            }
            else
            {
                if (dmg > 0)
                {
                    dmg_dealt += (int)dmg; //Player dealt in multi
                }
            }
        }

        CheckGameState();
    }
    public void HeadShot()
    {
        // Headshots are counted into the score and into Stats1 at game end.
        headshot++;
    }
}
