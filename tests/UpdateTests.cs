/*
 * Tests the startup update check of the registration screen against a TUpdateServer serving a
 * folder under WorkDir on loopback. Each test seeds that folder with a setup file in "g" or with
 * news.txt, then StartUpdate builds the first scene, marks the licence valid and invokes the
 * private update step. WaitFor then pumps frames until the menu scene loads or the install offer
 * appears. The server port and the static menu news and licence flag are set per test and reset in
 * Dispose, because all three outlive a single test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UpdateServer;
using XMLSystem.Settings;
using Xunit;

// Issue 7: the update check behind the licence, against the update server stand-in on loopback.
public class UpdateTests : EngineTest
{
    readonly string serverDir;
    readonly TUpdateServer server;

    public UpdateTests()
    {
        serverDir = Path.Combine(WorkDir, "server");
        Directory.CreateDirectory(Path.Combine(serverDir, "g"));
        // Port 0 is passed and the real port is read back from server.Port, so the settings URL
        // always matches the running server.
        server = TUpdateServer.Start(0, serverDir);
        XMLSettings.SetValue("MAIN", "update_server_url", "127.0.0.1:" + server.Port);
        // These fields are static, so news left by an earlier test would otherwise satisfy
        // NewsReachesMenu's wait at once.
        Menu.newInfo = Menu.newInfoID = null;
    }

    public override void Dispose()
    {
        server.Dispose();
        // RegistrationIsOK is static, so StartUpdate's true would carry into the next test without
        // this reset.
        typeof(RegistrationFormScreen).GetProperty("RegistrationIsOK").SetValue(null, false);
        base.Dispose();
    }

    // Records what the progress bar showed in each frame and when it was hidden, and the threads that showed and hid it.
    class BarWatch : MonoBehaviour
    {
        /// <summary>
        /// Shown gets the label on every frame from LateUpdate, which lets a test find an
        /// intermediate percentage; Hidden gets it once per OnDisable.
        /// </summary>
        public readonly List<string> Shown = new List<string>(), Hidden = new List<string>();
        /// <summary>
        /// Ids from both OnEnable and OnDisable go into one set, so a single entry means the bar
        /// was shown and hidden on the same thread.
        /// </summary>
        public readonly HashSet<int> Threads = new HashSet<int>();
        string Label => GetComponentInChildren<TextMeshProUGUI>(true).text;
        void OnEnable() => Threads.Add(Environment.CurrentManagedThreadId);
        void LateUpdate() => Shown.Add(Label);

        void OnDisable()
        {
            Hidden.Add(Label);
            Threads.Add(Environment.CurrentManagedThreadId);
        }
    }

    // The first scene after its Start, with the licence taken as valid, as a valid licence's Start goes on.
    static RegistrationFormScreen StartUpdate()
    {
        var screen = FirstScene.Build();
        // The one frame lets the scene's Start run before the flag is set and the update step is
        // invoked directly.
        Frames(1);
        typeof(RegistrationFormScreen).GetProperty("RegistrationIsOK").SetValue(null, true);
        typeof(RegistrationFormScreen).GetMethod("StartUpdate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(screen, null);
        return screen;
    }

    // Runs frames, sleep ms apart, until done or for 5 s.
    static void WaitFor(Func<bool> done, int sleep = 10)
    {
        // done is checked before each frame, so a condition that is already true runs no frames;
        // on timeout the caller's assertion fails instead of the test hanging.
        for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < 5000 && !done(); Thread.Sleep(sleep))
            Engine.Frame();
    }

    static bool MenuLoaded() => SceneManager.GetActiveScene().name == "Menu";

    [Fact]
    public void NoNewerSetupLoadsMenu()
    {
        // The server offers 1.1 and Data/setup.exe.ver already says 1.1, so nothing is downloaded
        // and the menu loads.
        File.WriteAllText(Path.Combine(serverDir, "g", "1.1.exe"), "setup");
        Directory.CreateDirectory("Data");
        File.WriteAllText("Data/setup.exe.ver", "1.1");
        StartUpdate();
        WaitFor(MenuLoaded);
        Assert.True(MenuLoaded());
        Assert.Contains("VERSION OUT OF DATE", Engine.Log);
        Assert.False(File.Exists("Data/setup.exe"));
    }

    [Fact]
    public void CheckUpdateOnStartOffSkipsToMenu()
    {
        File.WriteAllText(Path.Combine(serverDir, "g", "1.1.exe"), "setup");
        XMLSettings.SetValue("MAIN", "CheckUpdateOnStart", false);
        StartUpdate();
        // A single frame is enough because, with the check off, the menu loads without waiting for
        // the server.
        Frames(1);
        Assert.True(MenuLoaded());
        Assert.False(File.Exists("Data/setup.exe.download"));
    }

    [Fact]
    public void NewerSetupIsDownloadedWithItsProgressOnTheFrameThreadAndOffered()
    {
        // Eight million random bytes keep the download running over several frames, and the fixed
        // seed makes the byte comparison repeatable.
        var setup = new byte[8000000];
        new System.Random(1).NextBytes(setup);
        File.WriteAllBytes(Path.Combine(serverDir, "g", "1.2.exe"), setup);
        var screen = StartUpdate();
        var watch = screen.transform.parent.Find("ProgressBar").gameObject.AddComponent<BarWatch>();
        var offer = screen.transform.parent.Find("MessageBoxInstalUpdate").gameObject;
        // Sleep 0 pumps frames as fast as possible so the bar is sampled often during the
        // download.
        WaitFor(() => offer.activeSelf, 0);
        Assert.True(offer.activeSelf);
        Assert.Equal(setup, File.ReadAllBytes("Data/setup.exe"));
        // The partial .download file must be gone once setup.exe is complete.
        Assert.False(File.Exists("Data/setup.exe.download"));
        Assert.Equal("start \"\" /wait \"Data/setup.exe\"\ndel \"Data/setup.exe\" /q\ndel %0", File.ReadAllText("startUpdate.bat"));
        Assert.Equal(new[] { "Загрузка обновления: 100%" }, watch.Hidden);
        // A label ending in neither " 0%" nor "100%" proves at least one frame showed real
        // progress.
        Assert.Contains(watch.Shown, label => !label.EndsWith(" 0%") && !label.EndsWith("100%"));
        Assert.Equal(new[] { Environment.CurrentManagedThreadId }, watch.Threads);
        Assert.False(watch.gameObject.activeSelf);
        // The offer waits for the user, so the menu must not load.
        Assert.False(MenuLoaded());
    }

    [Fact]
    public void DownloadCancelledAsTheProgressBarIsGoneIsNotInstalled()
    {
        File.WriteAllBytes(Path.Combine(serverDir, "g", "1.2.exe"), new byte[8000000]);
        var screen = StartUpdate();
        // Destroying the bar while the large file is still downloading ends the download; the menu
        // then loads and setup.exe is never written.
        UnityEngine.Object.Destroy(screen.transform.parent.Find("ProgressBar").gameObject);
        WaitFor(MenuLoaded, 0);
        Assert.True(MenuLoaded());
        Assert.False(File.Exists("Data/setup.exe"));
    }

    [Fact]
    public void NewsReachesMenu()
    {
        // The text before the first ">>" is the id, so "7>>Title>>Body" gives newInfoID "7" and
        // newInfo "Title>>Body".
        File.WriteAllText(Path.Combine(serverDir, "news.txt"), "7>>Title>>Body");
        StartUpdate();
        WaitFor(() => MenuLoaded() && Menu.newInfo != null);
        Assert.True(MenuLoaded());
        Assert.Equal("Title>>Body", Menu.newInfo);
        Assert.Equal("7", Menu.newInfoID);
    }

    [Fact]
    public void SeenNewsIsNotShownAgain()
    {
        File.WriteAllText(Path.Combine(serverDir, "news.txt"), "7>>Title>>Body");
        // A stored "Info" equal to the news id marks it as seen, so newInfo stays null.
        PlayerPrefs.SetString("Info", "7");
        StartUpdate();
        // newInfo stays null here, so the logged reply is the only signal that the news check
        // finished.
        WaitFor(() => MenuLoaded() && Engine.Log.Contains("getinfo 7>>Title>>Body"));
        Assert.Contains("getinfo 7>>Title>>Body", Engine.Log);
        Assert.Null(Menu.newInfo);
    }

    [Fact]
    public void ServerDownLoadsMenu()
    {
        // With the server stopped before the check, the menu must still load and no partial file
        // is left behind.
        server.Dispose();
        StartUpdate();
        WaitFor(MenuLoaded);
        Assert.True(MenuLoaded());
        Assert.False(File.Exists("Data/setup.exe.download"));
    }
}
