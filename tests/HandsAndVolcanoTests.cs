using System;
using Emgu.CV.Structure;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 4: hands and volcanoes found in the depth image (the Emgu CV replacement), ROI auto-calibration.
public class HandsAndVolcanoTests : EngineTest
{
    // The depth view with its mesh and preview; its Update is off, so tex keeps what the test draws.
    static DepthSourceViewNature View()
    {
        var go = new GameObject("KinectView");
        go.SetActive(false);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Chuvi/Terrain"));
        var view = go.AddComponent<DepthSourceViewNature>();
        view.debugPreview = new GameObject("DebugPreview").AddComponent<RawImage>();
        go.SetActive(true);
        view.enabled = false;
        return view;
    }

    static void Draw(DepthSourceViewNature view, Func<int, int, byte> f)
    {
        var tex = (Texture2D)view.GetComponent<MeshRenderer>().sharedMaterial.mainTexture;
        var b = new byte[tex.width * tex.height];
        for (int y = 0; y < tex.height; y++)
            for (int x = 0; x < tex.width; x++)
                b[y * tex.width + x] = f(x, y);
        tex.LoadRawTextureData(b);
    }

    static bool In(int x, int y, int x0, int y0, int w, int h) => x >= x0 && x < x0 + w && y >= y0 && y < y0 + h;

    static void Hand(RotatedRect r, float x, float y, float w, float h)
    {
        Assert.Equal(new Vector2(x / 432, y / 344), (Vector2)r.Center);
        Assert.Equal(new Vector2(w / 432, h / 344), (Vector2)r.Size);
        Assert.Equal(-90, r.Angle);
    }

    [Fact]
    public void HandsOverTheSandBecomeRotatedRectsOfTheRegion()
    {
        var view = View();
        view.ShowDebugView = true;
        Draw(view, (x, y) => (byte)(In(x, y, 100, 100, 40, 60) || In(x, y, 300, 250, 50, 40) ? 50 : 200));

        Assert.True(view.GetHand2(100, out RotatedRect[] rects));
        // Inside the 40 px margin (a 432 x 344 region), each blob grown 4 px by the blur; upright boxes come as
        // (height, width) at -90 degrees; the lower blob comes first.
        Assert.Equal(2, rects.Length);
        Hand(rects[0], 284.5f, 229.5f, 47, 57);
        Hand(rects[1], 79.5f, 89.5f, 67, 47);
        Assert.Equal(344, view.debugPreview.texture.height);
        // GetHand: the first blob's box centre in the region, over the texture size.
        Assert.True(view.GetHand(100, out Vector2 first));
        Assert.Equal(new Vector2(285f / 512, 230f / 424), first);

        Draw(view, (x, y) => (byte)(In(x, y, 100, 100, 10, 10) ? 50 : 200));
        Assert.False(view.GetHand2(100, out rects));
        Assert.Null(rects);
    }

    static Volcano MakeVolcano(DepthSourceViewNature view)
    {
        var pref = Engine.MakePrefab(new GameObject("VolcanoPref"));
        var lava = new GameObject("Lava");
        lava.transform.SetParent(pref.transform);
        lava.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Chuvi/Lava"));
        lava.AddComponent<ParticleSystem>();
        pref.AddComponent<VolcanoController>().aes = new[] { lava.AddComponent<AnimatedElementEx>() };
        var volcano = new GameObject("Volcano").AddComponent<Volcano>();
        volcano.kinectDataDepth = view;
        volcano.volcanoPref = pref;
        return volcano;
    }

    static byte Mound(int x, int y)
    {
        int d = (x - 300) * (x - 300) + (y - 150) * (y - 150);
        return (byte)(d < 1600 && d >= 100 ? 2 : 200);
    }

    [Fact]
    public void MoundWithCraterMakesAVolcanoThatStopsAndGoesWhenFlattened()
    {
        var view = View();
        var volcano = MakeVolcano(view);
        Draw(view, Mound);
        Frames(35, 0.1f);
        var obj = volcano.transform.GetChild(0);
        Assert.Equal(1, volcano.transform.childCount);
        // The crater box's centre (300.5, 150.5) over the texture, turned about the middle, times the 127 x 105 mesh.
        Assert.True(Vector3.Distance(new Vector3((0.5f - 300.5f / 512) * 127, 0, (0.5f - 150.5f / 424) * 105), obj.position) < 1e-3f);

        Draw(view, (x, y) => 200);
        var ae = obj.GetComponentInChildren<AnimatedElementEx>();
        // Flagged at the first flat frame; stopped after 2 s (at 2.1), destroyed 5 s after that.
        Frames(7, 0.3f);
        Assert.True(ae.Color.IsRepeat);
        Frames(1, 0.3f);
        Assert.False(ae.Color.IsRepeat);
        Assert.False(obj.GetComponentInChildren<ParticleSystem>().isPlaying);
        Frames(16, 0.3f);
        Assert.Equal(Color.clear, obj.GetComponentInChildren<MeshRenderer>().material.color);
        Assert.True(obj != null);
        Frames(1, 0.3f);
        Assert.True(obj == null);
    }

    [Fact]
    public void OfTwoVolcanoesOnlyTheFlattenedOneGoes()
    {
        var view = View();
        var volcano = MakeVolcano(view);
        Func<int, int, byte> other = (x, y) => Mound(x + 200, y - 100);
        Draw(view, (x, y) => Math.Min(Mound(x, y), other(x, y)));
        Frames(35, 0.1f);
        Assert.Equal(2, volcano.transform.childCount);
        // The last matched stays unflagged; flatten its mound and keep the other one.
        Transform kept = volcano.transform.GetChild(0), flattened = volcano.transform.GetChild(1);
        var keptAt = kept.position;
        Draw(view, flattened.position.x < 0 ? other : Mound);
        Frames(30, 0.3f);
        Assert.True(flattened == null);
        Assert.True(kept != null && kept.position == keptAt);
    }

    [Fact]
    public void AutoCalibrateTurnsTheDrawnRectangleIntoTheRoi()
    {
        var view = View();
        MakeVolcano(view);
        Draw(view, (x, y) => (byte)(In(x, y, 100, 80, 300, 250) ? 200 : 0));
        view.AutoCalibrate = true;
        Frames(35, 0.1f);
        Assert.Equal(new Rect(100, 80, 300, 250), view.ROI);
        Assert.False(view.AutoCalibrate);
    }

    [Fact]
    public void CalibrateMinDepthSweepKeepsTheLongestRun()
    {
        var view = Sweep(320, (d, x, y) => (d >= 60 && d < 80 && In(x, y, 140, 110, 220, 200)) || (d >= 120 && d < 160 && In(x, y, 100, 80, 300, 250)));
        // Rectangle A for distances 60..79, B for 120..159: the longer run wins, at its last distance.
        Assert.False(view.AutoCalibrateFull);
        Assert.Equal(159f, view.DepthDistance);
        Assert.Equal(new Rect(100, 80, 300, 250), view.ROI);
    }

    [Fact]
    public void CalibrateSweepWithOnlyAShortRunNarrowsTheBandAndSweepsAgain()
    {
        var view = Sweep(360, (d, x, y) => d >= 60 && d < 66 && In(x, y, 100, 80, 300, 250));
        // Six distances are no stable run: the band narrows from 20 to 19 and the next sweep passes them.
        Assert.Equal(19f, view.DepthSize);
        Assert.True(view.DepthDistance > 70, view.DepthDistance.ToString());
    }

    // Starts the min-depth calibration and runs its sweep over frames, the sand lit where lit(distance, x, y).
    static DepthSourceViewNature Sweep(int frames, Func<float, int, int, bool> lit)
    {
        var view = View();
        MakeVolcano(view);
        Frames(35, 0.1f);
        view.CalibrateMinDepth();
        for (int i = 0; i < frames; i++)
        {
            float d = view.DepthDistance;
            Draw(view, (x, y) => (byte)(lit(d, x, y) ? 200 : 0));
            Engine.Frame(0.1f);
        }
        return view;
    }
}
