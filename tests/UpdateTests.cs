using System;
using System.Collections.Generic;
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
        server = TUpdateServer.Start(0, serverDir);
        XMLSettings.SetValue("MAIN", "update_server_url", "127.0.0.1:" + server.Port);
        Menu.newInfo = Menu.newInfoID = null;
    }

    public override void Dispose()
    {
        server.Dispose();
        typeof(RegistrationFormScreen).GetProperty("RegistrationIsOK").SetValue(null, false);
        base.Dispose();
    }

    // Records what the progress bar showed when it was hidden.
    class BarWatch : MonoBehaviour
    {
        public readonly List<string> Hidden = new List<string>();
        void OnDisable() => Hidden.Add(GetComponentInChildren<TextMeshProUGUI>(true).text);
    }

    // The first scene after its Start, with the licence taken as valid, as a valid licence's Start goes on.
    static RegistrationFormScreen StartUpdate()
    {
        var screen = FirstScene.Build();
        Frames(1);
        typeof(RegistrationFormScreen).GetProperty("RegistrationIsOK").SetValue(null, true);
        typeof(RegistrationFormScreen).GetMethod("StartUpdate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(screen, null);
        return screen;
    }

    static void WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++)
        {
            Engine.Frame();
            Thread.Sleep(10);
        }
    }

    static bool MenuLoaded() => SceneManager.GetActiveScene().name == "Menu";

    [Fact]
    public void NoNewerSetupLoadsMenu()
    {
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
        Frames(1);
        Assert.True(MenuLoaded());
        Assert.False(File.Exists("Data/setup.exe.download"));
    }

    [Fact]
    public void NewerSetupIsDownloadedAndOffered()
    {
        var setup = new byte[300000];
        new System.Random(1).NextBytes(setup);
        File.WriteAllBytes(Path.Combine(serverDir, "g", "1.2.exe"), setup);
        var screen = StartUpdate();
        var watch = screen.transform.parent.Find("ProgressBar").gameObject.AddComponent<BarWatch>();
        var offer = screen.transform.parent.Find("MessageBoxInstalUpdate").gameObject;
        WaitFor(() => offer.activeSelf);
        Assert.True(offer.activeSelf);
        Assert.Equal(setup, File.ReadAllBytes("Data/setup.exe"));
        Assert.False(File.Exists("Data/setup.exe.download"));
        Assert.Equal("start \"\" /wait \"Data/setup.exe\"\ndel \"Data/setup.exe\" /q\ndel %0", File.ReadAllText("startUpdate.bat"));
        Assert.Equal(new[] { "Загрузка обновления: 100%" }, watch.Hidden);
        Assert.False(watch.gameObject.activeSelf);
        Assert.False(MenuLoaded());
    }

    [Fact]
    public void NewsReachesMenu()
    {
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
        PlayerPrefs.SetString("Info", "7");
        StartUpdate();
        WaitFor(() => MenuLoaded() && Engine.Log.Contains("getinfo 7>>Title>>Body"));
        Assert.Contains("getinfo 7>>Title>>Body", Engine.Log);
        Assert.Null(Menu.newInfo);
    }

    [Fact]
    public void ServerDownLoadsMenu()
    {
        server.Dispose();
        StartUpdate();
        WaitFor(MenuLoaded);
        Assert.True(MenuLoaded());
        Assert.False(File.Exists("Data/setup.exe.download"));
    }
}
