/*
 * Covers the menu built from StreamingAssets/Games.xml, the UDP tablet remote and how scene
 * arguments reach the next scene. In the remote, UDPConnection receives on 35353 and answers to
 * 35354, and UDPController turns datagrams into commands. BuildMenu wires a Menu by hand as its
 * scene would. WithGames swaps the base directory so the menu reads XML written into the test's
 * folder. ArgsOfNextScene hooks the next sceneLoaded so that a SceneArguments there records what
 * it is given. The statics the tests touch are restored in finally blocks: Menu.newInfo,
 * RegistrationFormScreen.statustext, AudioListener.volume, registered UDP commands and
 * TD_Tank.StartDamage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Issue 8: the menu, the tablet remote over UDP and scene arguments.
public class MenuAndTabletTests : EngineTest
{
    // The next scene gets a SceneArguments whose listener collects what it is handed.
    static List<string> ArgsOfNextScene()
    {
        var got = new List<string>();
        // The delegate is declared null first so the lambda can refer to itself and unsubscribe;
        // it therefore fires only for the next scene loaded.
        Action<Scene, LoadSceneMode> build = null;
        build = (scene, mode) =>
        {
            SceneManager.sceneLoaded -= build;
            // The list returned below stays empty until that scene applies its arguments.
            new GameObject("Args").AddComponent<SceneArguments>().OnApplyArgs.AddListener(got.Add);
        };
        SceneManager.sceneLoaded += build;
        return got;
    }

    static Menu BuildMenu()
    {
        // Page reads EventSystem.current, so an EventSystem must exist next to the menu.
        new GameObject("MainController").AddComponent<MainController>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        // The button prefab has a child Label holding a Text, which Page reads for each entry.
        var prefab = Engine.MakePrefab(new GameObject("MenuButton"));
        var label = new GameObject("Label");
        label.transform.SetParent(prefab.transform);
        label.AddComponent<Text>();
        var menu = new GameObject("Menu").AddComponent<Menu>();
        menu.buttonPref = prefab.AddComponent<MenuButton>();
        menu.menuGrid = new GameObject("Grid", typeof(RectTransform)).GetComponent<RectTransform>();
        menu.titleText = new GameObject("Title").AddComponent<Text>();
        menu.newInfoBtn = new GameObject("InfoButton").AddComponent<Button>();
        // click_source is a private field set by reflection; after a rename GetField returns null
        // and this call throws.
        typeof(Menu).GetField("click_source", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu, menu.gameObject.AddComponent<AudioSource>());
        return menu;
    }

    /// <summary>
    /// Joins the grid's labels and appends the selected button's label, for example "G0,G1,G2,G3 /
    /// G0"; it throws when nothing is selected.
    /// </summary>
    static string Page(Menu menu) =>
        string.Join(",", menu.menuGrid.GetComponentsInChildren<Text>().Select(t => t.text)) + " / " +
        EventSystem.current.currentSelectedGameObject.GetComponentInChildren<Text>().text;

    /// <summary>
    /// The key is held for one frame, then released for two frames before the next check.
    /// </summary>
    static void Press(KeyCode key)
    {
        Engine.SetKey(key, true);
        Frames(1);
        Engine.SetKey(key, false);
        Frames(2);
    }

    [Fact]
    public void MenuPagesFourEntriesWrapsAndAClickLoadsTheEntrysSceneWithItsArgument()
    {
        // Six entries, G0 to G5, each loading scene S{i} with argument a{i}.
        WithGames("<Menu><Title><En>Six games</En></Title><Games>" +
            string.Concat(Enumerable.Range(0, 6).Select(i => $"<Game><Name><En>G{i}</En></Name><Scene arg=\"a{i}\">S{i}</Scene></Game>")) + "</Games></Menu>", () =>
        {
            var menu = BuildMenu();
            Frames(3);
            Assert.Equal("Six games", menu.titleText.text);
            // Four entries per page: six entries make one full page and one page of two.
            Assert.Equal("G0,G1,G2,G3 / G0", Page(menu));
            // Up from G0 wraps to the last entry, G5 on the second page; two more Ups step back to
            // G3 on the first page.
            Press(KeyCode.UpArrow);
            Assert.Equal("G4,G5 / G5", Page(menu));
            Press(KeyCode.UpArrow);
            Press(KeyCode.UpArrow);
            Assert.Equal("G0,G1,G2,G3 / G3", Page(menu));
            Assert.DoesNotContain(Engine.Log, line => line.Contains("Exception"));
            // Right moves to the next page's first entry and wraps from the last page to the
            // first.
            Press(KeyCode.RightArrow);
            Assert.Equal("G4,G5 / G4", Page(menu));
            Press(KeyCode.RightArrow);
            Assert.Equal("G0,G1,G2,G3 / G0", Page(menu));
            Press(KeyCode.LeftArrow);
            Press(KeyCode.DownArrow);
            Press(KeyCode.DownArrow);
            Assert.Equal("G0,G1,G2,G3 / G0", Page(menu));
            // The Left and two Downs end on G0, so this further Down selects G1, whose click must
            // load S1 with a1.
            Press(KeyCode.DownArrow);

            // Hooked before the click so the scene load it starts is caught; two frames let the
            // load and the argument handling run.
            var args = ArgsOfNextScene();
            EventSystem.current.currentSelectedGameObject.GetComponent<MenuButton>().OnClick();
            Frames(2);
            Assert.Equal("S1", SceneManager.GetActiveScene().name);
            Assert.Equal(new[] { "a1" }, args);
        });
    }

    [Fact]
    public void MenuWithNoEntriesBuildsAnEmptyPageWithoutAnError()
    {
        // An empty Games list must leave the grid with no children and log no exception.
        WithGames("<Menu><Title><En>No games</En></Title><Games></Games></Menu>", () =>
        {
            var menu = BuildMenu();
            Frames(3);
            Assert.Equal(0, menu.menuGrid.childCount);
            Assert.DoesNotContain(Engine.Log, line => line.Contains("Exception"));
        });
    }

    // Runs with the program's StreamingAssets/Games.xml read from the test's folder.
    void WithGames(string gamesXml, Action run)
    {
        // The test relies on the base directory being read from this AppContext entry, so swapping
        // it makes StreamingAssets resolve under WorkDir.
        const string baseDirectory = "APP_CONTEXT_BASE_DIRECTORY";
        object programDirectory = AppContext.GetData(baseDirectory);
        Directory.CreateDirectory(Path.Combine(WorkDir, "StreamingAssets"));
        File.WriteAllText(Path.Combine(WorkDir, "StreamingAssets", "Games.xml"), gamesXml);
        // A trailing separator is added, as a real base directory has one, so paths joined onto it
        // stay well formed.
        AppContext.SetData(baseDirectory, WorkDir + Path.DirectorySeparatorChar);
        try
        {
            run();
        }
        finally
        {
            // Restored even when run throws, so later tests read the program's own Games.xml.
            AppContext.SetData(baseDirectory, programDirectory);
        }
    }

    // The menu scene's info box, visible as the scene holds it.
    static InfoBox Box()
    {
        var box = new GameObject("InfoBox").AddComponent<InfoBox>();
        box.headingText = new GameObject("Heading").AddComponent<Text>();
        box.bodyText = new GameObject("Body").AddComponent<Text>();
        return box;
    }

    [Fact]
    public void InfoButtonShowsAfterASecondAndShowInfoOpensTheBoxOfEachMenuScene()
    {
        // The text before ">>" becomes the heading and the rest becomes the body. ShowInfo stores
        // the ID under the PlayerPrefs key "Info".
        Menu.newInfo = "News>>Body text";
        Menu.newInfoID = "7";
        try
        {
            var menu = BuildMenu();
            var box = Box();
            Assert.False(box.gameObject.activeSelf);
            // The button is hidden first, so its later showing is the menu's doing: still hidden
            // after 45 frames, shown by 55.
            menu.newInfoBtn.gameObject.SetActive(false);
            Frames(45);
            Assert.False(menu.newInfoBtn.gameObject.activeSelf);
            Frames(10);
            Assert.True(menu.newInfoBtn.gameObject.activeSelf);

            // A single call fills the box, shows it, hides the button and stores the ID.
            menu.ShowInfo();
            Assert.Equal(("News", "Body text"), (box.headingText.text, box.bodyText.text));
            Assert.True(box.gameObject.activeSelf);
            Assert.False(menu.newInfoBtn.gameObject.activeSelf);
            Assert.Equal("7", PlayerPrefs.GetString("Info"));

            // This builds a new menu and box in a fresh Menu scene. ShowInfo opens the box again
            // even though the ID is already stored.
            SceneManager.LoadScene("Menu");
            Frames(1);
            menu = BuildMenu();
            box = Box();
            menu.ShowInfo();
            Assert.Equal(("News", "Body text"), (box.headingText.text, box.bodyText.text));
            Assert.True(box.gameObject.activeSelf);
        }
        finally
        {
            // Both fields are static, so they are cleared for the tests that follow.
            Menu.newInfo = Menu.newInfoID = null;
        }
    }

    static void Until(Func<bool> done)
    {
        // Same polling as in the licence tests, with a 3 s limit.
        for (var clock = Stopwatch.StartNew(); !done(); Thread.Sleep(5))
        {
            Assert.True(clock.ElapsedMilliseconds < 3000, "timed out");
            Engine.Frame();
        }
    }

    [Fact]
    public void TabletDatagramsOnLoopbackGetRepliesAndReachARegisteredHandler()
    {
        // A receiver closed before lets go of the port only when its thread ends.
        bool Listening() => IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().Any(e => e.Port == 35353);
        // Starts only once nothing holds 35353, so the next listener seen belongs to this test.
        Until(() => !Listening());
        // A connection of the scene before, gone with its scene.
        new GameObject("UDPConnection").AddComponent<UDPConnection>();
        // The first connection must bind the port before the scene load destroys it, and the port
        // must be free again before the second connection starts.
        Until(Listening);
        SceneManager.LoadScene("Menu");
        Frames(1);
        Until(() => !Listening());
        var go = new GameObject("UDPConnection");
        // Datagrams reach UDPCommand through OnDataRecieved on the same object.
        go.AddComponent<UDPConnection>().OnDataRecieved.AddListener(go.AddComponent<UDPController>().UDPCommand);
        using var tablet = new UdpClient(new IPEndPoint(IPAddress.Loopback, 35354));
        Until(Listening);
        void Send(string request) => tablet.Send(Encoding.UTF8.GetBytes(request), new IPEndPoint(IPAddress.Loopback, 35353));
        string Ask(string request)
        {
            Send(request);
            Until(() => tablet.Available > 0);
            IPEndPoint from = null;
            return Encoding.UTF8.GetString(tablet.Receive(ref from));
        }
        string handled = null;
        // The handler receives what follows the command name and its first "|": "upd|5|x" gives
        // "5|x".
        UDPController.Register("upd", args => handled = args);
        try
        {
            // With a licence error as the status text, the answer to #getactivation is expected to
            // be "needactivation".
            RegistrationFormScreen.statustext = "License error. code(3)";
            Assert.Equal("#activation|needactivation", Ask("#getactivation"));
            // The games answer is "#games|" followed by the full text of GamesU.xml from
            // streamingAssetsPath.
            Assert.Equal("#games|" + File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "GamesU.xml")), Ask("#getgames"));
            // Two datagrams within one frame.
            Send("#sound_mute|0");
            Send("upd|5|x");
            // The pause lets both datagrams arrive before any further frame runs, so both are
            // queued together and each must still be handled.
            Thread.Sleep(100);
            // "#sound_mute|0" is expected to set the listener volume to 0, after which #getsound
            // answers "true".
            Until(() => AudioListener.volume == 0f && handled != null);
            Assert.Equal("#sound_mute|true", Ask("#getsound"));
            Assert.Equal("5|x", handled);
        }
        finally
        {
            // The registration and these statics outlive the test, so they are undone here.
            UDPController.Unregister("upd");
            RegistrationFormScreen.statustext = "";
            AudioListener.volume = 1f;
        }
    }

    // A chest finder scene (a BaseGame with a Start of its own) with no treasures.
    static FinderGame Finder()
    {
        // AddComponent runs Awake at once. The private threasures field is set to an empty array
        // right after, before Start runs on the first frame.
        var game = new GameObject("Game").AddComponent<FinderGame>();
        typeof(FinderGame).GetField("threasures", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, new GameObject[0]);
        return game;
    }

    [Fact]
    public void GameHandsMenuAndEscapeToSceneZeroCloseappQuitsAndItFreesItsCommands()
    {
        // Registers Menu as a scene that the menu command can load.
        Engine.SceneNames.Add("Menu");
        var remote = new GameObject("UDP");
        var controller = remote.AddComponent<UDPController>();
        // Kept across scene loads, so the same controller can still send commands after Menu
        // loads.
        UnityEngine.Object.DontDestroyOnLoad(remote);
        var game = Finder();
        Frames(1);
        controller.UDPCommand("menu");
        Frames(1);
        // The menu command destroys the running game and makes Menu the active scene.
        Assert.True(game == null);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        // With no game in the Menu scene, closeapp does not quit.
        controller.UDPCommand("closeapp");
        Frames(1);
        Assert.False(Engine.HasQuit);

        game = Finder();
        // Escape while a game runs destroys the game.
        Engine.SetKey(KeyCode.Escape, true);
        Frames(1);
        Assert.True(game == null);

        // Escape is released before the next game is built, so that game is not closed at once.
        Engine.SetKey(KeyCode.Escape, false);
        Finder();
        Frames(1);
        // With a game present, closeapp quits.
        controller.UDPCommand("closeapp");
        Frames(1);
        Assert.True(Engine.HasQuit);
    }

    [Fact]
    public void StartGameFromTheTabletHandsItsArgumentToTheNextScene()
    {
        var args = ArgsOfNextScene();
        // The command carries the scene name, then the argument that the next scene's
        // SceneArguments receives.
        new GameObject("UDP").AddComponent<UDPController>().UDPCommand("#startgame|Colouring|2");
        Frames(2);
        Assert.Equal("Colouring", SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { "2" }, args);
    }

    [Fact]
    public void TabletStartDamageReachesTheTanksRatherThanTheRestart()
    {
        // StartDamage is static, so its value is saved and restored for the other tests.
        float startDamage = TD_Tank.StartDamage;
        try
        {
            // The "#game:"-prefixed command is expected to set StartDamage directly.
            new GameObject("UDP").AddComponent<UDPController>().UDPCommand("#game:tdstartdamage|7");
            Assert.Equal(7f, TD_Tank.StartDamage);
        }
        finally
        {
            TD_Tank.StartDamage = startDamage;
        }
    }
}
