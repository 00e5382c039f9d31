/*
 * Runs one round of the selected mini-game. It registers network commands, counts game time in
 * Update, and shows the score while running and the result when time is over. Round state lives in
 * static fields, so spawned objects report dragon and troll deaths, tower damage and popped balls
 * through static methods without a reference to this object. Restart resets the counters and shows
 * the start counter, StartGame then sets IsStarted, and while not started the Return key restarts.
 * In the Balls game a coroutine changes the target colour that CrashBall scores against.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XMLSystem;
using UnityEngine.SceneManagement;
using XMLSystem.Xml;

public class GameController : BaseGame
{
    public enum Game
    {
        Dragons,
        TowerDefence,
        Balls,
        Butterfly
    }

    /// <summary>
    /// Static, so it is shared with other scripts and outlives a scene load; OnDisable and
    /// OnDestroy clear it.
    /// </summary>
    public static bool IsStarted { get; private set; }
    public GameObject StartPanel;
    public GameObject StartGameCounter;
    public GameObject ScorePlate;
    public Text scoreText;
    public GameObject ResultPlate;
    public Text ResultText;
    static int deadlyDragon = 0;
    static int deadlyTroll = 0;
    [Space]
    float t = 0;
    public Game game;
    /// <summary>
    /// Round length in seconds; t counts up to it.
    /// </summary>
    private float GameTime = 60;
    public Image towerDamageProgress;
    /// <summary>
    /// Runs from TowerMaxHealth down and is shown as fillAmount = health / 100.
    /// </summary>
    static float towerHealth = 100;
    const float TowerMaxHealth = 100;
    [Space]
    static int ballsScore = 0;
    static ColorBall currentColor = ColorBall.Blue;
    static string colorName = "синие";

    public enum ColorBall
    {
        Red,
        Orange,
        Yellow,
        Green,
        LightBlue,
        Blue,
        Purple
    }
    public Image borderImg;
    public Color Red;
    public Color Orange;
    public Color Yellow;
    public Color Green;
    public Color LightBlue;
    public Color Blue;
    public Color Purple;

    // Use this for initialization
    protected override void Start()
    {
        base.Start();

        // "START"
        UDPController.Register("start", (string cmd) =>
        {
            Restart();
        });

        // GMTM
        UDPController.Register("infgmtm", (string cmd) =>
        {
            // Any value other than "true" (case-insensitive) restores the 60-second round.
            if (cmd.ToLower() == "true")
            {
                SetGameTime(float.PositiveInfinity);
            }
            else
            {
                SetGameTime(60);
            }
        });
        UDPController.Register("gmtm", (string cmd) =>
        {
            // Parsed with the XML system's culture, so the decimal separator follows that culture.
            SetGameTime(float.Parse(cmd, XmlDocumentNode.CurrentCulture));
        });

        // BALLS GAME
        if (game == Game.Balls)
        {
            // SPMV
            UDPController.Register("spmv", (string cmd) =>
            {
                string[] cmds = StringExtentions.Split(cmd, "|");
                // Commands have the form "level|flag": with a flag other than "true" the command
                // is ignored, and a level other than 0, 1 or 2 changes nothing. Here levels 0, 1
                // and 2 set ball speed 0.5, 1 and 4.
                if (cmds.Length > 1 && cmds[1].ToLower() != "true")
                    return;
                if (cmds[0] == "0")
                {
                    Ball.SetSpeed(0.5f);
                }
                else if (cmds[0] == "1")
                {
                    Ball.SetSpeed(1f);
                }
                else if (cmds[0] == "2")
                {
                    Ball.SetSpeed(4f);
                }
            });
            // SPCH
            UDPController.Register("spch", (string cmd) =>
            {
                string[] cmds = StringExtentions.Split(cmd, "|");
                if (cmds.Length > 1 && cmds[1].ToLower() != "true")
                    return;
                // Levels 0, 1 and 2 set the colour change interval to 10, 5 and 3 seconds.
                if (cmds[0] == "0")
                {
                    Ball.SetTimeChangeBorderColor(10);
                }
                else if (cmds[0] == "1")
                {
                    Ball.SetTimeChangeBorderColor(5);
                }
                else if (cmds[0] == "2")
                {
                    Ball.SetTimeChangeBorderColor(3);
                }
            });
        }

        // TOWER DEF
        if (game == Game.TowerDefence)
        {
            // DIF
            UDPController.Register("diff", (string cmd) =>
            {
                string[] cmds = StringExtentions.Split(cmd, "|");
                if (cmds.Length > 1 && cmds[1].ToLower() != "true")
                    return;
                // Same level|flag rule; levels 0, 1 and 2 set tank difficulty 0.5, 1 and 4.
                if (cmds[0] == "0")
                {
                    TD_Tank.SetDifficly(0.5f);
                }
                else if (cmds[0] == "1")
                {
                    TD_Tank.SetDifficly(1f);
                }
                else if (cmds[0] == "2")
                {
                    TD_Tank.SetDifficly(4f);
                }
            });
        }
    }

    public static void DragonIsDie()
    {
        deadlyDragon++;
    }

    public static void TrollIsDie()
    {
        deadlyTroll++;
    }

    public static void TowerDamage(float damage)
    {
        towerHealth -= damage;
    }

    public static void CrashBall(ColorBall color)
    {
        // Only balls of the current target colour score; others pop without points.
        if (currentColor == color)
        {
            ballsScore++;
        }
    }

    IEnumerator ColorChanger()
    {
        // Checked once per cycle, after each wait, so the coroutine stops within one interval
        // after the round time has passed.
        while (t < GameTime)
        {
            // The integer Random.Range excludes 7, so each of the seven colours 0 to 6 can come
            // up.
            currentColor = (ColorBall)Random.Range(0, 7);
            switch (currentColor)
            {
                case ColorBall.Red:
                    borderImg.color = Red;
                    colorName = "красные";
                    break;
                case ColorBall.Orange:
                    borderImg.color = Orange;
                    colorName = "оранжевые";
                    break;
                case ColorBall.Yellow:
                    borderImg.color = Yellow;
                    colorName = "желтые";
                    break;
                case ColorBall.Green:
                    borderImg.color = Green;
                    colorName = "зеленые";
                    break;
                case ColorBall.LightBlue:
                    borderImg.color = LightBlue;
                    colorName = "светло-синие";
                    break;
                case ColorBall.Blue:
                    borderImg.color = Blue;
                    colorName = "синие";
                    break;
                case ColorBall.Purple:
                    borderImg.color = Purple;
                    colorName = "фиолетовые";
                    break;
            }
            // The interval is read anew on each cycle, so a changed value applies from the next
            // wait.
            yield return new WaitForSeconds(Ball.TimeChangeBorderColor);
        }
    }

    protected override void Update()
    {
        base.Update();

        if (IsStarted)
        {
            // When time is over, the result plate replaces the score for the running game type and
            // IsStarted is cleared, which also halts ball spawning in SpawnerBalls.
            if (t > GameTime)
            {
                if (game == Game.Dragons)
                {
                    ScorePlate.SetActive(false);
                    ResultPlate.SetActive(true);
                    // Counts are shown troll first and dragon second, the same order as the
                    // running score.
                    ResultText.text = "Поздравляем!\n\n" + (deadlyTroll > deadlyDragon ? "Драконы победили\nциклопов со счетом\n\n" : "Циклопы победили\nдраконов со счетом\n\n") + deadlyTroll + ":" + deadlyDragon;
                }
                else if (game == Game.TowerDefence)
                {
                    StartGameCounter.SetActive(false);
                    ScorePlate.SetActive(false);
                    ResultPlate.SetActive(true);
                    ResultText.text = towerDamageProgress.fillAmount > 0 ? "Поздравляем!\n\nВы выдержали нападение." : "Вы проиграли!";
                }
                else if (game == Game.Balls)
                {
                    StartGameCounter.SetActive(false);
                    ScorePlate.SetActive(false);
                    ResultPlate.SetActive(true);
                    ResultText.text = "Поздравляем!\n\nВаш счет: " + ballsScore;
                }
                else if (game == Game.Butterfly)
                {
                    // закончилась игра
                    StartGameCounter.SetActive(false);
                    ScorePlate.SetActive(false);
                    ResultPlate.SetActive(true);
                    ResultText.text = "";
                }

                IsStarted = false;
            }
            else
            {
                t += Time.deltaTime;

                if (game == Game.Dragons)
                {
                    scoreText.text = deadlyTroll + ":" + deadlyDragon;
                }
                else if (game == Game.TowerDefence)
                {
                    towerDamageProgress.fillAmount = towerHealth / TowerMaxHealth;
                    if (towerDamageProgress.fillAmount <= 0)
                    {
                        // Pushing t past GameTime ends the round on the next frame, where the
                        // result shows a loss because fillAmount is 0 or less.
                        t = GameTime + TowerMaxHealth;   // закончилась игра
                        return;
                    }
                }
                else if (game == Game.Balls)
                {
                    scoreText.text = string.Format("<size=40>Лопайте {0} шары\n</size>Счет:{1}", colorName, ballsScore);
                }
                else if (game == Game.Butterfly)
                {
                    scoreText.text = "";
                }
            }
        }
        else
        {
            if (Input.GetKeyDown(KeyCode.Return))
                Restart();
        }
    }

    public void Restart()
    {
        // Restart does not set IsStarted; StartGame does. Tower health set earlier by
        // SetTowerHealth is overwritten here with full health.
        t = 0;
        deadlyDragon = 0;
        deadlyTroll = 0;
        towerHealth = TowerMaxHealth;
        ballsScore = 0;
        StartGameCounter.SetActive(true);
        ScorePlate.SetActive(false);
        ResultPlate.SetActive(false);
        StartPanel.SetActive(false);
    }

    public void StartGame()
    {
        IsStarted = true;
        ScorePlate.SetActive(true);

        if (game == Game.Balls)
        {
            // A colour changer left from the previous round is stopped first.
            StopAllCoroutines();
            StartCoroutine(ColorChanger());
        }
    }

    public void SetGameTime(float gameTime)
    {
        GameTime = gameTime;
    }

    public void SetWinScore(float health)
    {
    }

    public void SetTowerHealth(float health)
    {
        // health is a fraction of the maximum: 0.5 gives 50 of 100.
        towerHealth = TowerMaxHealth * health;
    }

    public void SetBallSpeed(float speed) => Ball.SetSpeed(speed);
    public void SetBallSize(float size) => Ball.SetSize(size);
    public void SetBorderChangeColorTime(float time) => Ball.SetTimeChangeBorderColor(time);

    /// <summary>
    /// Cleared here because the static flag would otherwise stay true into the next scene.
    /// </summary>
    private void OnDisable()
    {
        IsStarted = false;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        IsStarted = false;
        // Every game-specific command is unregistered, whichever game was selected.
        UDPController.Unregister("start");
        UDPController.Unregister("spmv");
        UDPController.Unregister("spch");

        UDPController.Unregister("infgmtm");
        UDPController.Unregister("gmtm");

        UDPController.Unregister("diff");
    }
}
