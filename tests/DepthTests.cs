using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Windows.Kinect;
using XMLSystem.Settings;
using Xunit;

// Issue 5: depth frames to terrain (DepthSourceViewNature, DepthSourceManager), record/replay, depth view
// controls, Setup, Coloring and the tablet's water level and grid.
public class DepthTests : EngineTest
{
    /// <summary>
    /// Sensor frame size in samples; TextureOf bytes are indexed row * W + column, and Height steps
    /// W / 4 = 128 vertices per row.
    /// </summary>
    const int W = 512, H = 424;

    // The terrain as a scene holds it: mesh, renderer, collider, the manager, and optionally the debug preview.
    static DepthSourceViewNature Terrain(bool preview = false)
    {
        var manager = new GameObject("DepthSourceManager").AddComponent<DepthSourceManager>();
        var go = new GameObject("KinectView");
        // Kept inactive while parts and fields are attached, so the view wakes only at
        // SetActive(true) below, with its manager, material and preview already in place.
        go.SetActive(false);
        go.AddComponent<MeshFilter>();
        // TextureOf reads the terrain texture back from this shared material's main texture.
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Chuvi/Terrain"));
        go.AddComponent<MeshCollider>();
        var view = go.AddComponent<DepthSourceViewNature>();
        view.DepthSourceManager = manager;
        if (preview)
        {
            var img = new GameObject("DebugPreview", typeof(RectTransform));
            var rt = (RectTransform)img.transform;
            // A 512 x 424 rect centred at (256, 212), so the preview covers screen pixels 0..512 x
            // 0..424, which the Setup drag test relies on.
            rt.sizeDelta = new Vector2(W, H);
            rt.anchoredPosition = new Vector2(W / 2, H / 2);
            view.debugPreview = img.AddComponent<RawImage>();
            var dp = img.AddComponent<DebugPreview>();
            // The children's names matter: tests later find Toggle and Image/MinDepthText by path,
            // and this Toggle drives GroundInvertByX.
            Child<Toggle>(img.transform, "Toggle").onValueChanged.AddListener(dp.GroundInvertByX);
            Child<Toggle>(img.transform, "Toggle (1)").onValueChanged.AddListener(dp.GroundInvertByY);
            var image = Child<Image>(img.transform, "Image").transform;
            Child<Text>(image, "MinDepthText");
            Child<Text>(image, "MaxDepthText");
            Child<Slider>(img.transform, "Slider").maxValue = 255;
            view.debugText = new GameObject("DebugText").AddComponent<Text>();
        }
        go.SetActive(true);
        return view;
    }

    /// <summary>
    /// Adds a named child holding T, so transform.Find can reach it by name.
    /// </summary>
    static T Child<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    // A plane at 1400 mm with a mound at 1300 mm over sensor columns 100..199, rows 150..249.
    static ushort Mound(int x, int y) => (ushort)(x >= 100 && x < 200 && y >= 150 && y < 250 ? 1300 : 1400);

    // Replay, depth band 1200..1600 mm, no easing, ROI x 100..400, y 50..350; Awake reads the file.
    static void ReplaySettings()
    {
        XMLSettings.SetValue("KINECTDATA", "ReadFromFile", true);
        XMLSettings.SetValue("KINECTDATA", "MinDepth", 120f);
        XMLSettings.SetValue("KINECTDATA", "MaxDepth", 160f);
        XMLSettings.SetValue("KINECTDATA", "speedSmoothPhys", 1f);
        XMLSettings.SetValue("KINECTDATA", "speedSmoothTexture", 1f);
        XMLSettings.SetValue("Volcano", "roi", new Rect(100, 50, 300, 300));
        // Saved to Settings.xml, so this must run before Terrain() creates the view.
        XMLSettings.Save();
    }

    // Frames with short sleeps, so the worker thread gets its turn.
    static void FramesUntil(Func<bool> done)
    {
        // At most 300 frames, and it does not assert, so a condition that is never met shows up in
        // the assertions that follow.
        for (int i = 0; i < 300 && !done(); i++)
        {
            Engine.Frame();
            Thread.Sleep(2);
        }
    }

    static byte[] TextureOf(DepthSourceViewNature view) => ((Texture2D)view.GetComponent<MeshRenderer>().sharedMaterial.mainTexture).GetRawTextureData();

    /// <summary>
    /// Vertex y at vertex row yI, column xI.
    /// </summary>
    static float Height(DepthSourceViewNature view, int xI, int yI) => view.TerrainMesh.vertices[yI * (W / 4) + xI].y;

    [Fact]
    public void ReplayedFrameBecomesMeshHeightsTextureAndCollider()
    {
        WriteDepth(1, (f, x, y) => Mound(x, y));
        ReplaySettings();
        var view = Terrain();
        var collider = view.GetComponent<MeshCollider>();
        // One frame in, the collider holds no mesh yet; it is checked again after a second.
        Engine.Frame();
        Assert.Null(collider.sharedMesh);

        // Waits until the replayed mound has reached the mesh, with its vertex passing 29.
        FramesUntil(() => Height(view, 85, 50) > 29f);
        // Vertex column 85 is x 340: it reads the mirrored sensor column 171 (mound), 160 - 130.
        Assert.Equal(30f, Height(view, 85, 50), 3);
        // Vertex column 43 is x 172, where the mound lies unmirrored: it reads column 339 (plane), 160 - 140.
        Assert.Equal(20f, Height(view, 43, 50), 3);
        // x 80 mirrors to 432, outside the ROI; the border row is flat too.
        Assert.Equal(0f, Height(view, 20, 50), 3);
        Assert.Equal(0f, Height(view, 64, 0), 3);
        // Texture pixel i holds sample i over 1200..1600 mm: 1300 -> 63, 1400 -> 127, outside the ROI as well.
        var tex = TextureOf(view);
        // The expected bytes fit (depth - 1200) / 400 * 255 rounded down: 1300 gives 63.75 and
        // 1400 gives 127.5. Row 200, column 171 lies in the mound and column 339 on the plane.
        Assert.Equal(63, tex[200 * W + 171]);
        Assert.Equal(127, tex[200 * W + 339]);
        Assert.Equal(127, tex[10 * W + 10]);

        // Frames run until engine time passes 1.05 s; only then is the collider expected to share
        // the terrain mesh.
        while (Time.time <= 1.05f)
            Engine.Frame();
        Assert.Same(view.TerrainMesh, collider.sharedMesh);
    }

    [Fact]
    public void ReplayLoopsOverTheFileAndPauseHoldsOneFrame()
    {
        // Frame 0 is all 1400 mm and frame 1 is all 1300 mm, so byte 1000 of the texture tells
        // which frame is shown.
        WriteDepth(2, (f, x, y) => (ushort)(f == 0 ? 1400 : 1300));
        ReplaySettings();
        var view = Terrain();
        var seen = new System.Collections.Generic.HashSet<byte>();
        for (int i = 0; i < 40; i++)
        {
            Engine.Frame();
            Thread.Sleep(2);
            seen.Add(TextureOf(view)[1000]);
            // The file is read into a buffer of its own; the sensor's frames (zeros) stay as they are.
            Assert.Equal(0, view.DepthSourceManager.GetData()[1000]);
        }
        // Seeing both values within 40 frames shows that the replay moves on through the file
        // instead of staying on one frame.
        Assert.Equal(new byte[] { 63, 127 }, seen.OrderBy(b => b));

        view.PauseReadFromFile = true;
        // A few frames and a pause let a frame already under way land before the held value is
        // read.
        Frames(3);
        Thread.Sleep(20);
        Engine.Frame();
        byte held = TextureOf(view)[1000];
        for (int i = 0; i < 20; i++)
        {
            Engine.Frame();
            Thread.Sleep(2);
            Assert.Equal(held, TextureOf(view)[1000]);
        }
    }

    [Fact]
    public void WriteToFileRecordsSensorFramesUntilTheSizeThenLoadsSceneZero()
    {
        // The values i % 5000 vary along the frame, so the check at the end also proves row order.
        var frame = Enumerable.Range(0, W * H).Select(i => (ushort)(i % 5000)).ToArray();
        KinectSensor.SetDepth(frame);
        // This is the only scene name added, so the load the test waits for reports Start.
        Engine.SceneNames.Add("Start");
        XMLSettings.SetValue("KINECTDATA", "WriteToFile", true);
        // A size of 1 stops past 1,024,000 bytes: after the third frame.
        XMLSettings.SetValue("KINECTDATA", "SavedFileSize", 1);
        XMLSettings.Save();
        var view = Terrain();

        FramesUntil(() => SceneManager.GetActiveScene().name == "Start");

        // Unity's equality makes the destroyed view compare equal to null once the scene has
        // changed.
        Assert.True(view == null);
        var bytes = File.ReadAllBytes("depthData.bin");
        // A 4-byte sample count, then three frames of 512 * 424 * 2 = 434,176 bytes, for 1,302,532
        // bytes in all; two frames, 868,356 bytes, stay under 1,024,000.
        Assert.Equal(4 + 3 * W * H * 2, bytes.Length);
        Assert.Equal(W * H, BitConverter.ToInt32(bytes, 0));
        // The last frame recorded is the sensor's frame, row by row.
        Assert.Equal(frame, Enumerable.Range(0, W * H).Select(i => BitConverter.ToUInt16(bytes, 4 + 2 * W * H * 2 + 2 * i)));
    }

    [Fact]
    public void StoredCalibrationQuadIsDrawnUntilTheViewIsDestroyed()
    {
        XMLSettings.SetValue("KINECTDATA", "ShowCalibrateQuad", true);
        XMLSettings.Save();
        var view = Terrain();
        // True while any post-render callback on the camera belongs to this view; after Destroy
        // and one frame, none may remain.
        Func<bool> drawn = () => Camera.onPostRender != null && Camera.onPostRender.GetInvocationList().Any(d => ReferenceEquals(d.Target, view));
        view.ShowCalibrationQuad(true);
        Assert.True(drawn());
        UnityEngine.Object.Destroy(view.gameObject);
        Engine.Frame();
        Assert.False(drawn());
    }

    [Fact]
    public void DebugViewKeysAndPreviewCallsChangeAndStoreTheSettings()
    {
        XMLSettings.SetValue("KINECTDATA", "GroundScale", new Vector3(2, 5, 3));
        XMLSettings.Save();
        var view = Terrain(preview: true);
        var volcano = new GameObject("Volcano").AddComponent<Volcano>();
        volcano.kinectDataDepth = view;
        var preview = view.debugPreview.GetComponent<DebugPreview>();
        // The stored scale (2, 5, 3) is applied with Y as 1.
        Assert.Equal(new Vector3(2, 1, 3), view.transform.localScale);

        // F1 held for one frame switches the debug view on.
        Engine.SetKey(KeyCode.F1, true);
        Engine.Frame();
        Engine.SetKey(KeyCode.F1, false);
        Assert.True(view.ShowDebugView);

        // Turns on the X inversion through the listener that Terrain wired to this Toggle.
        view.debugPreview.transform.Find("Toggle").GetComponent<Toggle>().isOn = true;
        Engine.SetKey(KeyCode.KeypadPlus, true);
        // Five 0.1 s frames of plus take the scale from 2 and 3 to 2.5 and 3.5 in size; two 0.1 s
        // frames of left arrow then move the position to x -2.
        Frames(5, 0.1f);
        Engine.SetKey(KeyCode.KeypadPlus, false);
        Engine.SetKey(KeyCode.LeftArrow, true);
        Frames(2, 0.1f);
        Engine.SetKey(KeyCode.LeftArrow, false);
        // The mirrored X grows in size and keeps its sign.
        Assert.Equal(-2.5f, view.transform.localScale.x, 3);
        Assert.Equal(3.5f, view.transform.localScale.z, 3);
        Assert.Equal(-2f, view.transform.position.x, 3);

        preview.MinDepthCalibrate(true);
        preview.MaxDepthCalibrate(false);
        Assert.Equal("150.1", view.debugPreview.transform.Find("Image/MinDepthText").GetComponent<Text>().text);
        Assert.Equal("349.9", view.debugPreview.transform.Find("Image/MaxDepthText").GetComponent<Text>().text);
        // 40.6 is stored as 40: the fraction is dropped, not rounded.
        preview.VolkanoTreshold(40.6f);
        Assert.Equal(40, volcano.threshold);
        preview.SaveDebugSetup();

        // Reloading from disk shows that SaveDebugSetup wrote each value to Settings.xml and did
        // not only hold it in memory.
        XMLSettings.ReloadXML("Settings.xml");
        Assert.True(XMLSettings.GetValue<bool>("KINECTDATA", "GroundScaleInvertX"));
        Assert.Equal(150.1f, XMLSettings.GetValue<float>("KINECTDATA", "MinDepth"), 3);
        Assert.Equal(349.9f, XMLSettings.GetValue<float>("KINECTDATA", "MaxDepth"), 3);
        Assert.Equal(-2.5f, XMLSettings.GetValue<Vector3>("KINECTDATA", "GroundScale").x, 3);
        Assert.Equal(-2f, XMLSettings.GetValue<Vector3>("KINECTDATA", "PositionOffset").x, 3);
        Assert.Equal(40, XMLSettings.GetValue<int>("Volcano", "threshold"));
    }

    [Fact]
    public void SetupWizardStoresHeightsRoiAndVolcanoThenGoesToMenu()
    {
        // MaxDepth 150 and MinDepth 140 show in the wizard as a height of 150 and a sand height of
        // 150 - 140 = 10.
        XMLSettings.SetValue("KINECTDATA", "MaxDepth", 150f);
        XMLSettings.SetValue("KINECTDATA", "MinDepth", 140f);
        XMLSettings.SetValue("Volcano", "roi", new Rect(100, 50, 300, 300));
        XMLSettings.Save();
        var view = Terrain(preview: true);
        var volcano = new GameObject("Volcano").AddComponent<Volcano>();
        volcano.kinectDataDepth = view;
        var setup = new GameObject("Setup").AddComponent<Setup>();
        setup.kinectDataDepth = view;
        setup.volcano = volcano;
        setup.ifield_KinectHeight = new GameObject("Height").AddComponent<InputField>();
        setup.ifield_KinectSandHeight = new GameObject("SandHeight").AddComponent<InputField>();
        setup.ifield_FullXML = new GameObject("FullXML").AddComponent<InputField>();

        // Setup turns the debug view on by itself; the test waits for that.
        FramesUntil(() => view.ShowDebugView);
        Assert.Equal("150", setup.ifield_KinectHeight.text);
        Assert.Equal("10", setup.ifield_KinectSandHeight.text);
        Assert.False(view.ShowGray);

        // The stored MinDepth follows as the new height less the sand height: 160 - 10 = 150.
        setup.SetKinectHeight("160");
        Assert.Equal(150f, XMLSettings.GetValue<float>("KINECTDATA", "MinDepth"));
        // A sand height of 11 gives the view MinDepth 160 - 11 = 149 and DepthSize 11.
        setup.IncreaseKinectSandHeight(setup.ifield_KinectSandHeight);
        Assert.Equal("11", setup.ifield_KinectSandHeight.text);
        Assert.Equal(160f, view.MaxDepth);
        Assert.Equal(149f, view.MinDepth);
        Assert.Equal(11f, view.DepthSize);

        // The preview spans screen pixels 0..512 x 0..424; a drag from (50, 100) to (306, 312).
        setup.BeginDrag(new PointerEventData(null) { position = new Vector2(50, 100) });
        setup.Drag(new PointerEventData(null) { position = new Vector2(306, 312) });
        // Mid-drag, the view's ROI already has the dragged width 306 - 50 = 256, while the stored
        // roi keeps its old x of 100 until EndDrag.
        Engine.Frame();
        Assert.Equal(256f, view.ROI.width, 2);
        Assert.Equal(100f, XMLSettings.GetValue<Rect>("Volcano", "roi").x);
        setup.EndDrag(new PointerEventData(null) { position = new Vector2(306, 312) });
        var roi = XMLSettings.GetValue<Rect>("Volcano", "roi");
        Assert.Equal(50f, roi.x, 2);
        Assert.Equal(100f, roi.y, 2);
        // The stored rect starts at the press point, and its height is 312 - 100 = 212.
        Assert.Equal(212f, roi.height, 2);

        // The Y offset lands in the volcano's Z: (5, 0, 7).
        setup.VolcanoOffsetX(5);
        setup.VolcanoOffsetY(7);
        setup.VolcanoThreshold(30.6f);
        Assert.Equal(new Vector3(5, 0, 7), volcano.offset);
        setup.ShowFullXML();
        Assert.Contains("KINECTDATA", setup.ifield_FullXML.text);
        setup.GoToMenu();
        Engine.Frame();
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);

        // Volcano reads its offset back under the key Setup stores it.
        XMLSettings.ReloadXML("Settings.xml");
        Assert.Equal(new Vector3(5, 0, 7), XMLSettings.GetValue<Vector3>("Volcano", "offset"));
        Assert.Equal(30, XMLSettings.GetValue<int>("Volcano", "threshold"));
        Assert.Equal(149f, XMLSettings.GetValue<float>("KINECTDATA", "MinDepth"));
    }

    [Fact]
    public void ColoringPaintsEachDepthWithItsHueAndSwitchesStencilOnClick()
    {
        // Bands of 85 rows at 50 mm, 300, 400, 500 and 800 mm.
        KinectSensor.SetDepth(Enumerable.Range(0, W * H).Select(i => (ushort)new[] { 50, 300, 400, 500, 800 }[i / W / 85]).ToArray());
        var manager = new GameObject("DepthSourceManager").AddComponent<DepthSourceManager>();
        var go = new GameObject("Coloring");
        go.SetActive(false);
        // Three stencil children exist before Coloring is added; once the object is active,
        // exactly one of them is shown.
        for (int i = 0; i < 3; i++)
            new GameObject("Stencil" + i).transform.SetParent(go.transform);
        var coloring = go.AddComponent<Coloring>();
        coloring.DepthSourceManager = manager.gameObject;
        coloring.screenImage = new GameObject("Screen").AddComponent<RawImage>();
        coloring.minDepth = 100;
        coloring.maxDepth = 700;
        go.SetActive(true);
        Func<int> shown = () => Enumerable.Range(0, 3).Count(i => go.transform.GetChild(i).gameObject.activeSelf);
        Assert.Equal(1, shown());

        Engine.Frame();
        // Under the range hue 0.9, then hues 1/3 (green), 1/2 (cyan), 2/3 (blue), and over the range hue 0 (red).
        var texture = (Texture2D)coloring.screenImage.texture;
        // Bands are rows i / W / 85, so rows 40, 120, 200, 300 and 400 fall one in each band. The
        // hues fit (depth - 100) / 600 over the 100..700 range: 300 gives 1/3, 400 gives 1/2 and
        // 500 gives 2/3.
        Assert.Equal(new[] { new Color(1, 0, 0.6f, 1), Color.green, new Color(0, 1, 1, 1), Color.blue, Color.red },
            new[] { 40, 120, 200, 300, 400 }.Select(y => texture.GetPixel(100, y)));

        // With all three stencils on, one frame with the left button down leaves exactly one
        // shown.
        foreach (Transform t in go.transform)
            t.gameObject.SetActive(true);
        Engine.SetMouseButton(0, true);
        Engine.Frame();
        Assert.Equal(1, shown());
    }

    [Fact]
    public void TabletWaterLevelAndGridReachTheDepthView()
    {
        XMLSettings.SetValue("KINECTDATA", "MinDepth", 120f);
        XMLSettings.SetValue("KINECTDATA", "MaxDepth", 160f);
        XMLSettings.Save();
        var view = Terrain();
        var udp = new GameObject("UDP").AddComponent<UDPController>();

        // The levels are fractions of the 120..160 band: 120 + 0.2 * 40 = 128 and 120 + 0.8 * 40 =
        // 152.
        udp.UDPCommand("#game:water|0.2|0.8");
        Assert.Equal(128f, view.MinDepth, 3);
        Assert.Equal(152f, view.MaxDepth, 3);

        udp.UDPCommand("#game:gridsz|2|4");
        // material gives the renderer's own instance, which is where the grid settings from the
        // command are expected.
        var mat = view.GetComponent<MeshRenderer>().material;
        Assert.Equal(new Vector2(2, 4), mat.GetTextureScale("_GridTex"));
        // The offsets fit (1 - scale) / 2: (1 - 2) / 2 = -0.5 and (1 - 4) / 2 = -1.5, which keeps
        // the grid centred.
        Assert.Equal(new Vector2(-0.5f, -1.5f), mat.GetTextureOffset("_GridTex"));
    }

    [Fact]
    public void WaterLevelGivesTheSameBandWithTheUniversalSetup()
    {
        XMLSettings.SetValue("KINECTDATA", "MinDepth", 120f);
        XMLSettings.SetValue("KINECTDATA", "MaxDepth", 160f);
        XMLSettings.Save();
        var view = Terrain();
        // Set after the view has woken; one frame after the water command, the band must still be
        // 128..152.
        view.UseUniversalSetup = true;

        new GameObject("UDP").AddComponent<UDPController>().UDPCommand("#game:water|0.2|0.8");
        Engine.Frame();
        Assert.Equal(128f, view.MinDepth, 3);
        Assert.Equal(152f, view.MaxDepth, 3);
    }
}
