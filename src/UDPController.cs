/*
 * Interprets text commands from the tablet and applies them to the running scene. UDPCommand
 * checks the request against fixed tags by prefix in one if-else chain, so the first matching
 * branch wins and order matters; replies go back through UDPConnection.Send. Built-in branches
 * handle activation, sound, scene start, quitting, the games list, registration, and settings on
 * game components found with FindObjectOfType. Any other request is split on '|' and routed to
 * handlers that scenes add with Register and remove with Unregister. These sit in one static
 * dictionary holding at most one handler per command.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using XMLSystem.Settings;
using UnityEngine.SceneManagement;
using ChuviExtensions;
using System.Linq;
using XMLSystem;

public class UDPController : MonoBehaviour
{

    /// <summary>
    /// Static, so registrations outlive scene loads until Unregister removes them.
    /// </summary>
    static Dictionary<string, CommandHandler> handlers = new Dictionary<string, CommandHandler>();
    public delegate void CommandHandler(string command);

    public void UDPCommand(string request)
    {
        Debug.Log("get command from tablet: " + request);
        // Replies "#activation|ok" when registration is valid, and "#activation|needactivation"
        // when the status text starts with "License". In every other case it sends the status text
        // itself.
        if (request.StartsWith(Messages.GetActivation))
        {
            UDPConnection.Send(Messages.ActivationStatus + Messages.Separator +
                (RegistrationFormScreen.RegistrationIsOK ? Messages.ActivationStatusOk :
                RegistrationFormScreen.statustext.StartsWith("License") ? Messages.ActivationStatusNeedActivation :
                RegistrationFormScreen.statustext));
        }
        else if (request.StartsWith("#sound_mute"))
        {
            // The value after the separator becomes the master volume. The stored flag is "true"
            // only for exactly 0, so "#sound_mute|0" mutes and stores true.
            AudioListener.volume = request.After(Messages.Separator).ToFloat();
            PlayerPrefs.SetString("sound_mute", AudioListener.volume == 0f ? "true" : "false");
        }
        else if (request.StartsWith(Messages.StartGame))
        {
            // Format "#startgame|Scene|args": the middle field names the scene. The last field is
            // set as arguments before LoadScene, so the new scene can read them.
            var sc = request.After(Messages.Separator).Before(Messages.Separator);
            SceneArguments.SetArguments(request.AfterLast(Messages.Separator));
            SceneManager.LoadScene(sc);
        }
        else if (request.StartsWith(Messages.CloseConnection))
        {
            // A close message from the tablet quits the application, and so does a cancelled
            // registration below.
            Application.Quit();
        }
        else if (request.StartsWith(Messages.GetGames))
        {
            // Sends the whole games file from streaming assets as one datagram after "#games|".
            string GamesXml = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "GamesU.xml"));
            UDPConnection.Send($"{Messages.GetGamesResponce}{Messages.Separator}{GamesXml}");
        }
        else if (request.StartsWith("#getsound"))
        {
            // Answers with the stored mute flag, or "false" when none was saved.
            UDPConnection.Send("#sound_mute" + Messages.Separator + (PlayerPrefs.HasKey("sound_mute") ? PlayerPrefs.GetString("sound_mute") : "false"));
        }
        else if (request.StartsWith(Messages.Registration))
        {
            // The text after the separator goes to the registration check. On success the menu
            // scene loads; otherwise the collected error codes are sent back, e.g.
            // "#activation|Activation error. code(3, 7)".
            SecurityEVDEVAN.TSecurityEVDEVAN evdevan = new SecurityEVDEVAN.TSecurityEVDEVAN();
            evdevan.Initialize("");
            evdevan.Registration(request.After(Messages.Separator));
            if (evdevan.IsValid())
            {
                evdevan.Dispose();
                SecurityEVDEVAN.Debug.Clear();
                UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
            }
            else
            {
                var message = "Activation error. code(" + string.Join(", ", SecurityEVDEVAN.Debug.errorCodes.ConvertAll<string>(val => { return val.ToString(); }).ToArray()) + ")";
                UDPConnection.Send($"{Messages.ActivationStatus}{Messages.Separator}{message}");
            }
        }
        else if (request.StartsWith(Messages.CancelRegistration))
        {
            Application.Quit();
        }
        else if (request.StartsWith(Messages.SetupWaterDepth))
        {
            // Expects "#game:water|min|max" with fractions of the depth range from the KINECTDATA
            // settings; a failed parse or a missing DepthSourceViewNature does nothing.
            var minVal = request.After(Messages.Separator).Before(Messages.Separator);
            var maxVal = request.AfterLast(Messages.Separator);

            if (float.TryParse(minVal, out float min) && float.TryParse(maxVal, out float max))
            {
                var dsource = FindObjectOfType<DepthSourceViewNature>();
                if (dsource != null)
                {
                    var minDepth = XMLSettings.GetValue<float>("KINECTDATA", "MinDepth");
                    var maxDepth = XMLSettings.GetValue<float>("KINECTDATA", "MaxDepth");
                    var delta = maxDepth - minDepth;
                    
                    // Example with MinDepth 500, MaxDepth 1500 and a request of 0.2|0.8. The
                    // universal setup gets distance 500 + 0.2·1000 = 700 and size 0.6·1000 = 600.
                    // Otherwise MinDepth becomes 1500 − 800 = 700 and MaxDepth becomes 1500 − 200
                    // = 1300, so larger fractions mean nearer depths.
                    if (dsource.UseUniversalSetup)
                    {
                        dsource.DepthDistance = minDepth + (1f - max) * delta;
                        dsource.DepthSize = (max - min) * delta;
                    }
                    else
                    {
                        // write to MinDepth and MaxDepth
                        dsource.MinDepth = maxDepth - max * (maxDepth - minDepth);
                        dsource.MaxDepth = maxDepth - min * (maxDepth - minDepth);
                    }
                }
            }
        }
        else if (!request.StartsWith(Messages.SetupWaterIntencive))
        {
            if (request.StartsWith(Messages.TimeyearPause))
            {
                // Each time-of-year branch does nothing if the scene has no TimeOfYearController
                // or the value fails to parse.
                var timeyears = GameObject.FindObjectOfType<TimeOfYearController>();
                if (timeyears != null)
                {
                    // The flag means paused, so it is inverted: "#game:timeyearspause|true" stops
                    // the automatic advance.
                    if (bool.TryParse(request.After(Messages.Separator), out bool val))
                        timeyears.SetAvtoUpdate(!val);
                }
            }
            else if (request.StartsWith(Messages.TimeyearSpeed))
            {
                var timeyears = GameObject.FindObjectOfType<TimeOfYearController>();
                if (timeyears != null)
                {
                    if (float.TryParse(request.After(Messages.Separator), out float val))
                        timeyears.SetSpeed(val);
                }
            }
            else if (request.StartsWith(Messages.TimeyearTime))
            {
                var timeyears = GameObject.FindObjectOfType<TimeOfYearController>();
                if (timeyears != null)
                {
                    // Sets the raw cycle time, which the controller folds into 0..1 with PingPong.
                    if (float.TryParse(request.After(Messages.Separator), out float val))
                        timeyears.SetTime(val);
                }
            }
            else if (request.StartsWith(Messages.FrostSpeed))
            {
                var frostController = GameObject.FindObjectOfType<IceAgeController>();
                if (frostController != null)
                {
                    if (float.TryParse(request.After(Messages.Separator), out float val))
                        frostController.SetSpeed(val);
                }
            }
            else if (request.StartsWith(Messages.CnDStartGame))
            {
                // CnD start, TD start and SetGameStart all restart whichever GameController the
                // scene has.
                var gc = GameObject.FindObjectOfType<GameController>();
                if (gc != null)
                    gc.Restart();
            }
            else if (request.StartsWith(Messages.CnDSetGameTime))
            {
                if (float.TryParse(request.After(Messages.Separator), out float time))
                {
                    var gc = GameObject.FindObjectOfType<GameController>();
                    if (gc != null)
                        gc.SetGameTime(time);
                }
            }
            else if (request.StartsWith(Messages.TDStartGame) && !request.StartsWith(Messages.TDSetStartDamage))
            {
                // This branch excludes "#game:tdstartdamage", which also begins with
                // "#game:tdstart"; without that check, start-damage requests would restart the
                // game.
                var gc = GameObject.FindObjectOfType<GameController>();
                if (gc != null)
                    gc.Restart();
            }
            else if (request.StartsWith(Messages.TDSetGameTime))
            {
                if (float.TryParse(request.After(Messages.Separator), out float time))
                {
                    var gc = GameObject.FindObjectOfType<GameController>();
                    if (gc != null)
                        gc.SetGameTime(time);
                }
            }
            else if (request.StartsWith(Messages.TDSetStartDamage))
            {
                // Start damage and difficulty are set through the TD_Tank type itself, so they
                // need no object found in the scene.
                if (float.TryParse(request.After(Messages.Separator), out float val))
                    TD_Tank.SetStartDamage(val);
            }
            else if (request.StartsWith(Messages.TDSetDifficly))
            {
                if (float.TryParse(request.After(Messages.Separator), out float val))
                    TD_Tank.SetDifficly(val);
            }
            else if (request.StartsWith(Messages.NextShapes))
            {
                var cs = FindObjectOfType<ColouringSetupSystem>();
                if (cs != null)
                    cs.NextShape();
            }
            else if (request.StartsWith(Messages.GridSize))
            {
                // Expects "#game:gridsz|x|y" as the grid texture scale on the depth view's
                // material.
                var x = request.After(Messages.Separator).Before(Messages.Separator);
                var y = request.AfterLast(Messages.Separator);
                if (float.TryParse(x, out float valx) && float.TryParse(y, out float valy))
                {
                    var kinectPlane = FindObjectOfType<DepthSourceViewNature>();
                    if (kinectPlane)
                    {
                        var size = new Vector2(valx, valy);
                        var mat = kinectPlane.GetComponent<MeshRenderer>().material;
                        mat.SetTextureScale("_GridTex", size);
                        // Centres the scaled grid: a size of 0.8 gives an offset of 0.1, so the
                        // texture spans 0.1 to 0.9.
                        mat.SetTextureOffset("_GridTex", (Vector2.one - size) / 2f);
                    }
                }
            }
            else if (request.StartsWith(Messages.SetGameStart))
            {
                var gc = FindObjectOfType<GameController>();
                if (gc != null)
                    gc.Restart();
            }
            else if (request.StartsWith(Messages.BallSetSpeed))
            {   // скорость шариков
                // Ball speed, maximum size and border colour time go to the scene's
                // GameController; a failed parse or a missing controller does nothing.
                if (float.TryParse(request.After(Messages.Separator), out float val))
                {
                    var gc = FindObjectOfType<GameController>();
                    if (gc != null)
                        gc.SetBallSpeed(val);
                }
            }
            else if (request.StartsWith(Messages.BallSetSize))
            {   // максимальный размер шариков
                if (float.TryParse(request.After(Messages.Separator), out float val))
                {
                    var gc = FindObjectOfType<GameController>();
                    if (gc != null)
                        gc.SetBallSize(val);
                }
            }
            else if (request.StartsWith(Messages.BallSetBorderChangeColorTime))
            {   // время перерождения шариков
                if (float.TryParse(request.After(Messages.Separator), out float val))
                {
                    var gc = FindObjectOfType<GameController>();
                    if (gc != null)
                        gc.SetBorderChangeColorTime(val);
                }
            }
            else if (request.StartsWith(Messages.ButterflyHillMonsterSpeed))
            {
                if (float.TryParse(request.After(Messages.Separator), out float val))
                {
                    var monSpawner = FindObjectOfType<ButterflyHillSpawner>();
                    if (monSpawner != null)
                        monSpawner.SetMonsterSpeed(val);
                }
            }
            else if (request.StartsWith(Messages.ButterflyHillMonsterCount))
            {
                if (float.TryParse(request.After(Messages.Separator), out float val))
                {
                    var monSpawner = FindObjectOfType<ButterflyHillSpawner>();
                    if (monSpawner != null)
                        monSpawner.SetMonsterCount((int)val);
                }
            }
            else if (request.StartsWith(Messages.ButterflyHillMonsterSpawnPoints))
            {
                if (float.TryParse(request.After(Messages.Separator), out float val))
                {
                    var monSpawner = FindObjectOfType<ButterflyHillSpawner>();
                    if (monSpawner != null)
                        monSpawner.SetMonsterSpawnPoints((int)val);
                }
            }
            else if (request.StartsWith(Messages.NightAndDay))
            {
                if (float.TryParse(request.After(Messages.Separator), out float val))
                {
                    var dnc = FindObjectOfType<NightDayController>();
                    if (dnc != null)
                        dnc.SetSideDayOrNight(val);
                }
            }
            else
            {
                // Generic route: the first field names the handler, and the other fields are
                // joined again with '|', so "spch|2|true" passes "2|true". A bare "pause" passes
                // null, and commands with no handler are dropped.
                var cmd = request.Split('|');
                // вызов зарегистрированных обработчиков игровых команд
                if (handlers.ContainsKey(cmd[0]))
                {
                    if(cmd.Length > 1)
                        handlers[cmd[0]].Invoke(string.Join("|", cmd, 1, cmd.Length -1));
                    else handlers[cmd[0]].Invoke(null);
                }                   
            }
        }
    }

    /// <summary>
    /// Регистрация обработчиков игровых команд.
    /// "pause", (cmd) => { is updated? } но использовать Unregister на  OnDestroy,
    /// чтобы обработка команд не была продолжена после закрытия игры.
    /// </summary>
    /// <param name="command"></param>
    /// <param name="handler"></param>
    public static void Register(string command, CommandHandler handler)
    {
        // A duplicate command replaces the earlier handler after a warning instead of adding a
        // second one.
        if (!handlers.ContainsKey(command))
            handlers.Add(command, handler.Invoke);
        else
        {
            Debug.LogWarning("ONLY ONE HANDLER CAN REGISTERED");
            handlers[command] = handler;
        }
    }

    public static void Unregister(string command)
    {
        // Clears the entry and then removes it; an unknown command is a no-op.
        if (handlers.ContainsKey(command))
            handlers[command] = null;
        handlers.Remove(command);
    }
}
