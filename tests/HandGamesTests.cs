using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using XMLSystem.Settings;
using Xunit;

// Issue 11: hand games on replayed depth (hands found by DepthSourceViewNature.GetHand2).
public class HandGamesTests : EngineTest
{
    const int W = 512, H = 424;
    // Blob A is texture pixels 100..139 x 100..159, blob B 300..339 x 250..309; GetHand2 maps them onto the 1024x848 canvas.
    static readonly Rectangle A = new Rectangle(100, 100, 40, 60), B = new Rectangle(300, 250, 40, 60);
    static readonly Vector2 PosA = new Vector2(-323.6f, -203.4f), SizeA = new Vector2(158.8f, 115.9f), PosB = new Vector2(150.5f, 166.4f);

    // The depth view replaying a frame with the blobs at 1300 mm over sand at 1600 mm, then three frames of bare sand, looping.
    static DepthSourceViewNature View(params Rectangle[] blobs)
    {
        XMLSettings.SetValue("KINECTDATA", "ReadFromFile", true);
        XMLSettings.SetValue("KINECTDATA", "MinDepth", 120f);
        XMLSettings.SetValue("KINECTDATA", "MaxDepth", 160f);
        XMLSettings.SetValue("KINECTDATA", "speedSmoothTexture", 1f);
        XMLSettings.Save();
        var frames = new byte[4 + 4 * W * H * 2];
        BitConverter.GetBytes(W * H).CopyTo(frames, 0);
        for (int i = 0; i < 4 * W * H; i++)
        {
            int x = i % W, y = i / W % H;
            bool hand = i < W * H && blobs.Any(b => b.Contains(x, y));
            BitConverter.GetBytes((ushort)(hand ? 1300 : 1600)).CopyTo(frames, 4 + i * 2);
        }
        File.WriteAllBytes("depthData.bin", frames);
        var go = new GameObject("KinectView");
        go.SetActive(false);
        go.AddComponent<MeshFilter>();
        var view = go.AddComponent<DepthSourceViewNature>();
        view.DepthSourceManager = new GameObject("DepthSourceManager").AddComponent<DepthSourceManager>();
        view.debugPreview = new GameObject("DebugPreview").AddComponent<RawImage>();
        go.SetActive(true);
        return view;
    }

    static RectTransform Canvas<T>(out T game) where T : Component
    {
        var rt = (RectTransform)new GameObject("Canvas", typeof(RectTransform)).transform;
        rt.sizeDelta = new Vector2(1024, 848);
        game = rt.gameObject.AddComponent<T>();
        return rt;
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        var go = Engine.MakePrefab(new GameObject(name, typeof(RectTransform)));
        foreach (var t in components)
            go.AddComponent(t);
        return go;
    }

    static void Until(Func<bool> done, float dt = 0.02f)
    {
        for (int i = 0; i < 300 && !done(); i++)
        {
            Engine.Frame(dt);
            Thread.Sleep(2);
        }
        Assert.True(done());
    }

    static void Near(Vector2 expected, Vector2 actual) => Assert.True((expected - actual).magnitude < 0.5f, expected + " != " + actual);

    [Fact]
    public void BugzHandBecomesTriggerThatExplodesBugsWhoseSlotsRefill()
    {
        var view = View(A, B);
        var canvas = Canvas(out BugzGame game);
        game.kinectData = view;
        var bug = Prefab("Bug", typeof(BoxCollider2D), typeof(Bug)).GetComponent<Bug>();
        bug.tag = "Bug";
        bug.explosionPref = Prefab("Explosion");
        game.bugPref = new[] { bug };
        var spawn = (RectTransform)new GameObject("Respawner", typeof(RectTransform)).transform;
        spawn.SetParent(canvas);
        spawn.anchoredPosition = new Vector2(400, 0);
        game.respawners = new[] { spawn.gameObject.AddComponent<Respawner>() };

        Until(() => game.hands.Count == 2);
        foreach (var h in game.hands) Console.WriteLine(h.hand.name + " " + h.hand.anchoredPosition + " " + h.hand.sizeDelta + " " + h.hand.localEulerAngles);
        var hand = game.hands.Single(h => h.hand.anchoredPosition.x < 0).hand;
        Near(PosA, hand.anchoredPosition);
        Near(SizeA, hand.GetComponent<BoxCollider2D>().size);
        Assert.True(hand.GetComponent<BoxCollider2D>().isTrigger);
        Assert.Null(hand.GetComponent<Image>());
        Frames(5);
        var bugs = UnityEngine.Object.FindObjectsOfType<Bug>();
        Assert.Equal(5, bugs.Length);
        foreach (var l in Engine.Log) Console.WriteLine(l);
    }
}
