/*
 * Exercises the licence start-up scene built by FirstScene.Build, its registration form and its
 * UDP tablet channel, plus the internet licence client, the DBT.dat time-log check and the
 * TTCPListener and TKMSClient pair. Every test runs with XDG_DATA_HOME pointed at the test's
 * WorkDir. UDPConnection's private statics are reset in the constructor and again after base
 * disposal, so a receiver stopped by one test does not leave the next without one. Until pumps
 * Engine.Frame while it polls, so code that answers from the main loop keeps running during each
 * wait.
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
using LicenseServer;
using SecurityEVDEVAN;
using SecurityEVDEVAN.InternetClient;
using StandartHelperLibrary.FileHelper;
using TCPNET;
using TELNEBEX;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XMLSystem.Settings;
using Xunit;

// Licence check, registration (form and tablet), time log and the TCP library, through the start's first scene.
public class LicenceTests : EngineTest
{
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the value from before the
    /// test changed it, and Dispose puts it back.
    /// </summary>
    readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public LicenceTests()
    {
        // The licence folder (TFile.GetLicensePath) goes into the working directory.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", WorkDir);
        FreshUdp();
    }

    public override void Dispose()
    {
        // The base teardown runs first and the UDP statics are reset after it, so whatever the
        // teardown stopped is undone before the next test.
        base.Dispose();
        FreshUdp();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
    }

    // UDPConnection keeps its receiver in statics, stopped for good once destroyed: give each test a fresh process's state.
    static void FreshUdp()
    {
        // GetField returns null for a missing or renamed private field, and SetValue then throws a
        // NullReferenceException here.
        typeof(UDPConnection).GetField("isRunning", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
        typeof(UDPConnection).GetField("tRec", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }

    static void Until(Func<bool> done)
    {
        // The condition is checked before any frame runs, so nothing runs when it already holds.
        // Otherwise one frame runs every 5 ms, and the test fails after 5 s.
        for (var clock = Stopwatch.StartNew(); !done(); Thread.Sleep(5))
        {
            Assert.True(clock.ElapsedMilliseconds < 5000, "timed out");
            Engine.Frame();
        }
    }

    /// <summary>
    /// Find returns null when the box has no Form/MessageText child, and GetComponent then throws.
    /// </summary>
    static string MessageText(RegistrationFormScreen screen) =>
        screen.MessageBoxError.transform.Find("Form/MessageText").GetComponent<Text>().text;

    [Fact]
    public void FirstSceneShowsTheLicenceErrorAndTheForm()
    {
        var screen = FirstScene.Build();
        Frames(1);
        Assert.Equal("License error. code(-200)", MessageText(screen));
        Assert.True(screen.MessageBoxError.activeSelf && screen.form.activeSelf && !screen.loadingText.activeSelf);
        // The error code is also appended to dbg.dmp in the working directory, so the box text and
        // the log are checked separately.
        Assert.Contains("code: -200", File.ReadAllText("dbg.dmp"));
    }

    [Fact]
    public void PastedKeyWithWrongCheckCharactersIsRefusedWithItsCodeAndCancelQuits()
    {
        var screen = FirstScene.Build();
        Frames(1);
        // Removing the log after the first frame leaves only what the activation attempt writes,
        // so the earlier -200 entry cannot satisfy the -700 check.
        File.Delete("dbg.dmp");
        var buttons = screen.form.GetComponentsInChildren<Button>();
        // A 32-character key, "1" followed by 31 zeros, is put on the clipboard for the form to
        // paste.
        GUIUtility.systemCopyBuffer = "1" + new string('0', 31);
        // Buttons are indexed in hierarchy order. The third and then the first are expected to
        // give the activation error, and the second to quit.
        buttons[2].onClick.Invoke();
        buttons[0].onClick.Invoke();
        Assert.Equal("Activation error. code(-200)", MessageText(screen));
        Assert.Contains("code: -700", File.ReadAllText("dbg.dmp"));
        // A refused key writes no license.dat into the licence folder.
        Assert.False(File.Exists(Path.Combine(TFile.GetLicensePath(), "license.dat")));
        buttons[1].onClick.Invoke();
        Frames(1);
        Assert.True(Engine.HasQuit);
    }

    [Fact]
    public void TabletRegistrationAndStatusAreAnswered()
    {
        FirstScene.Build();
        // The tablet socket is bound to 35354, where replies are expected; requests go to 35353.
        using var tablet = new UdpClient(new IPEndPoint(IPAddress.Loopback, 35354));
        // The receiver may not be bound yet when Build returns, so the test waits until port 35353
        // appears among the active UDP listeners.
        Until(() => IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().Any(e => e.Port == 35353));
        string Ask(string request)
        {
            tablet.Send(Encoding.UTF8.GetBytes(request), new IPEndPoint(IPAddress.Loopback, 35353));
            Until(() => tablet.Available > 0);
            IPEndPoint from = null;
            return Encoding.UTF8.GetString(tablet.Receive(ref from));
        }
        // A reply is "#activation|" followed by the same status text the error box shows.
        Assert.Equal("#activation|Activation error. code(-200)", Ask("#registration|XYZ"));
        // The first scene loaded again: its second tablet connection goes, the kept one goes on.
        SceneManager.LoadScene("Registration");
        Frames(1);
        FirstScene.Build();
        Frames(1);
        Assert.Equal("#activation|needactivation", Ask("#getactivation"));
    }

    [Fact]
    public void StandInServerRefusesTheInternetClientsRequest()
    {
        // Port 0 lets the OS pick a free port, which server.Port reports; using stops the server
        // when the test ends.
        using var server = TLicenseServer.Start(0);
        XMLSettings.SetValue("LICENSESERVER", "port", server.Port);
        // errorCodes is a static list reached by reflection. Clearing it leaves only the codes
        // this Ask records, expected to be a single -666.
        var codes = (List<int>)typeof(TSecurityEVDEVAN).Assembly.GetType("SecurityEVDEVAN.Debug").GetField("errorCodes").GetValue(null);
        codes.Clear();
        Assert.False(new TInternetClient().Ask("activate", "XYZ"));
        Assert.Equal(new[] { -666 }, codes);
    }

    [Fact]
    public void TimeLogIsValidOnlyWhileItsTimesDoNotRunBackOrPastTheClock()
    {
        var test = new GameObject("Test").AddComponent<Test>();
        Directory.CreateDirectory("TestFolder");
        string Check(params int[] days)
        {
            // Each line holds one round-trip ("o") UTC timestamp, offset by the given days. (-2,
            // -1) rises and stays in the past, so it gives True. (-1, 1) has a future entry and
            // (-1, -2) runs backwards, so both give False.
            File.WriteAllLines(Path.Combine("TestFolder", "DBT.dat"), days.Select(d => DateTime.UtcNow.AddDays(d).ToString("o")));
            test.CheckDBTDat();
            return Engine.Log[^1];
        }
        Assert.Equal("True", Check(-2, -1));
        Assert.Equal("False", Check(-1, 1));
        Assert.Equal("False", Check(-1, -2));
    }

    class Listener : TTCPListener
    {
        /// <summary>
        /// server is TTCPListener's listening socket; after Initialize with port 0 this reports the
        /// port the OS chose.
        /// </summary>
        public int Port => ((IPEndPoint)server.LocalEndpoint).Port;
        public void Stop() => ServerAllowWork = false;
    }

    [Fact]
    public void KmsClientAndListenerExchangeLinesAndTheClientSeesTheDrop()
    {
        var listener = new Listener();
        string heard = null, answer = null, seen = null, answered = null;
        // Both handlers receive every message; this first one answers with a CRLF-terminated
        // "pong".
        listener.OnGotMessage += (data, client) =>
        {
            heard = Encoding.ASCII.GetString(data);
            listener.SendMessageTo("pong\r\n", client);
        };
        listener.OnGotMessage += (data, client) => seen = Encoding.ASCII.GetString(data);
        listener.Initialize(new IPEndPoint(IPAddress.Loopback, 0));
        var kms = new TKMSClient("127.0.0.1", listener.Port);
        kms.OnMessage += message => answer = message;
        kms.OnMessage += message => answered = message;
        try
        {
            Assert.True(kms.Connect());
            // A second client, connected and gone before the first one talks.
            var other = new TKMSClient("127.0.0.1", listener.Port);
            Assert.True(other.Connect());
            other.Disconnect();
            kms.SendMessage("ping");
            Until(() => answer != null && answered != null);
            // The listener sees "ping" with the CRLF the client adds, while both client handlers
            // get "pong" without it.
            Assert.Equal(("ping\r\n", "pong", "ping\r\n", "pong"), (heard, answer, seen, answered));
            // kms connected before other, so it is the first entry; closing its server side must
            // turn IsConnect off on the client.
            listener.Clients[0].Client.Close();
            Until(() => !kms.IsConnect);
        }
        finally
        {
            // This runs even when an assertion fails, so no client socket or listener is left open
            // for later tests.
            kms.Disconnect();
            listener.Stop();
        }
    }

    [Fact]
    public void KmsClientToAPortNobodyListensOnFailsAtOnce()
    {
        // Binding port 0 and stopping at once gives a port with no listener. The connect is
        // expected to be refused within a second rather than wait for a timeout.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var clock = Stopwatch.StartNew();
        Assert.False(new TKMSClient("127.0.0.1", port).Connect());
        Assert.InRange(clock.ElapsedMilliseconds, 0, 1000);
    }
}
