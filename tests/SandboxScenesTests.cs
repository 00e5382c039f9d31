using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XMLSystem.Settings;
using Xunit;

// Issue 12: colourings, sandbox hotkeys and treasure, plants and animals, day and night, seasons, ice age, fish, small behaviours.
public class SandboxScenesTests : EngineTest
{
    static DepthSourceViewNature Terrain()
    {
        var go = new GameObject("KinectView");
        go.SetActive(false);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Chuvi/Terrain"));
        go.AddComponent<MeshCollider>();
        var view = go.AddComponent<DepthSourceViewNature>();
        view.DepthSourceManager = new GameObject("DepthSourceManager").AddComponent<DepthSourceManager>();
        go.SetActive(true);
        return view;
    }

    static Material Mat(DepthSourceViewNature view) => view.GetComponent<MeshRenderer>().sharedMaterial;

    static T Add<T>(string name = null, bool prefab = false) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        if (prefab)
            Engine.MakePrefab(go);
        return go.AddComponent<T>();
    }

    static void Tablet(string command) => new GameObject("UDP").AddComponent<UDPController>().UDPCommand(command);

    static void Press(KeyCode key)
    {
        Engine.SetKey(key, true);
        Engine.Frame();
        Engine.SetKey(key, false);
    }

    static void Set(object target, string field, object value) => target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

    static void Store(string group, params (string key, object value)[] items)
    {
        foreach (var (key, value) in items)
            XMLSettings.SetValue(group, key, value);
        XMLSettings.Save();
    }

    static ColouringSetupSystem Colouring(string arg, Texture[] shapes = null, bool setup = false)
    {
        var cs = Add<ColouringSetupSystem>();
        cs.shapes = shapes;
        cs.IsShapeColoring = shapes != null;
        cs.IsSetupMode = setup;
        Slider S(UnityEngine.Events.UnityAction<float> f, float v)
        {
            var s = Add<Slider>();
            s.minValue = -1;
            s.maxValue = 2;
            s.SetValueWithoutNotify(v);
            s.onValueChanged.AddListener(f);
            return s;
        }
        cs.sliderTileX = S(cs.TilingX, 1);
        cs.sliderTileY = S(cs.TilingY, 1);
        cs.sliderOffsetX = S(cs.OffsetX, 0);
        cs.sliderOffsetY = S(cs.OffsetY, 0);
        cs.gameObject.AddComponent<SceneArguments>().OnApplyArgs.AddListener(cs.ArgumentsLoad);
        SceneArguments.SetArguments(arg);
        return cs;
    }

    [Fact]
    public void ArgumentTwoPutsThePlaceholderColouringOnTheDepthViewWithTheStoredTiling()
    {
        Store("COLOURING", ("TextureTiling", new Vector2(0.8f, 0.9f)), ("TextureOffset", new Vector2(0.12f, 0.05f)));
        var view = Terrain();
        var depthTex = Mat(view).mainTexture;
        var cs = Colouring("2", setup: true);
        Engine.Frame();
        Assert.Equal("Splatmap(Colouring 2) (Instance)", Mat(view).name);
        Assert.Same(depthTex, Mat(view).mainTexture);
        Assert.Equal(new Vector2(0.8f, 0.9f), Mat(view).GetTextureScale("_Splat2"));
        Assert.Equal(new Vector2(0.12f, 0.05f), Mat(view).GetTextureOffset("_Splat1"));

        Frames(30);
        Assert.Equal(0.02f, cs.sliderOffsetX.value, 4);
        cs.sliderTileX.value = 0.6f;
        Assert.Equal(new Vector2(0.22f, 0.05f), Mat(view).GetTextureOffset("_Splat0"));
        Assert.Equal(new Vector2(0.6f, 0.9f), XMLSettings.GetValue<Vector2>("COLOURING", "TextureTiling"));
    }

    [Fact]
    public void SetupModeKeepsTheStoredOffsetWhenTheSlidersAlreadyShowTheTiling()
    {
        Store("COLOURING", ("TextureTiling", Vector2.one), ("TextureOffset", new Vector2(0.02f, 0f)));
        var view = Terrain();
        var cs = Colouring("1", setup: true);
        Frames(30);
        Assert.Equal(0.02f, cs.sliderOffsetX.value, 4);
        Assert.Equal(new Vector2(0.02f, 0f), Mat(view).GetTextureOffset("_Splat0"));
    }

    [Fact]
    public void ShapeColouringShowsARandomShapeAndStepsOnReturnAndTablet()
    {
        var view = Terrain();
        var shapes = new Texture[] { new Texture2D(2, 2), new Texture2D(2, 2), new Texture2D(2, 2) };
        Colouring("3", shapes);
        Engine.Frame();
        int i = Array.IndexOf(shapes, Mat(view).GetTexture("_GridTex"));
        Assert.True(i >= 0);
        Press(KeyCode.Return);
        Assert.Same(shapes[(i + 1) % 3], Mat(view).GetTexture("_GridTex"));
        Tablet("#game:nextshape");
        Assert.Same(shapes[(i + 2) % 3], Mat(view).GetTexture("_GridTex"));
    }

    [Fact]
    public void SandboxHotkeysToggleStepThemesReshuffleChestsDriftColoursAndLeave()
    {
        Engine.SceneNames.Add("Menu");
        Store("SANDBOX_CHESTFINDER", ("spawnRegion", new Rect(-10, -10, 20, 20)));
        var view = Terrain();
        var depthTex = Mat(view).mainTexture;
        ColouringElement Theme(bool on)
        {
            var go = new GameObject("Theme");
            go.SetActive(false);
            var t = go.AddComponent<ColouringElement>();
            t.material = new Material(Shader.Find("Chuvi/Terrain"));
            go.SetActive(on);
            return t;
        }
        var themes = new[] { Theme(true), Theme(false) };
        Assert.True(false, Mat(view).name + "/" + themes[0].material.name + "/" + themes[0].isActiveAndEnabled + "/" + ReferenceEquals(themes[0].material.mainTexture, depthTex) + "/" + (themes[0].material.mainTexture == null));
        Assert.Same(themes[0].material, Mat(view));
        var chest = Add<Transform>("Chest", true).gameObject;
        var coin = Add<Transform>("Coin", true).gameObject;
        var sc = Add<SandboxContentController>();
        sc.Colouring = themes.Select(t => t.gameObject).ToArray();
        sc.threasures = new[] { chest, coin };
        sc.volcano = Add<Volcano>();
        sc.volcano.kinectDataDepth = view;
        sc.vegetation = Add<Vegetation>();
        sc.vegetation.gameObject.SetActive(false);
        sc.sandboxDepthColors = sc.sandboxStaticDepthColors = Add<MeshRenderer>();
        sc.sandboxDepthColors.sharedMaterial = new Material(Shader.Find("Chuvi/Sandbox"));
        sc.sandboxDepthColors.sharedMaterial.SetColor("_ColorTop", Color.red);
        var finder = Add<FinderGame>();
        Set(finder, "threasures", new[] { chest });

        Frames(2);
        Assert.Equal(Color.red, XMLSettings.GetValue<Color>("SANDBOX_COLORS", "_ColorTop"));
        Assert.NotEqual(Color.red, sc.sandboxDepthColors.sharedMaterial.GetColor("_ColorTop"));
        var chests = sc.transform.GetChild(0);
        Assert.Equal(4, chests.childCount);
        Assert.All(chests.Cast<Transform>(), c => Assert.True(Mathf.Abs(c.localPosition.x) <= 10 && Mathf.Abs(c.localPosition.z) <= 10));
        var first = chests.GetChild(0);
        var found = finder.transform.GetChild(0).GetChild(0);

        Press(KeyCode.V);
        Press(KeyCode.T);
        Press(KeyCode.Return);
        Assert.False(sc.volcano.gameObject.activeSelf);
        Assert.True(sc.vegetation.gameObject.activeSelf);
        Assert.True(themes[1].gameObject.activeSelf);
        Assert.Same(themes[1].material, Mat(view));
        Assert.Same(depthTex, themes[1].material.mainTexture);
        Assert.True(first == null);
        Assert.Equal(4, chests.childCount);
        Assert.True(found == null);

        found = finder.transform.GetChild(0).GetChild(0);
        Tablet("upd");
        Assert.True(found == null);
        Assert.Equal(2, finder.transform.GetChild(0).childCount);

        Press(KeyCode.Escape);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    static void WriteSand(ushort depth)
    {
        using (var bw = new BinaryWriter(new FileStream("depthData.bin", FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite)))
        {
            bw.Write(512 * 424);
            for (int i = 0; i < 512 * 424; i++)
                bw.Write(depth);
        }
    }

    static void RealFrames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame(0.1f);
            Thread.Sleep(2);
        }
    }

    [Fact]
    public void PlantsAndAnimalsGrowOnSandInTheBandFollowItAndShrinkWhenItIsRaised()
    {
        WriteSand(1400);
        Store("KINECTDATA", ("ReadFromFile", true), ("MinDepth", 120f), ("MaxDepth", 160f), ("speedSmoothPhys", 1f));
        Store("Volcano", ("roi", new Rect(0, 0, 512, 424)));
        Store("Vegetation", ("minDepth", 15f), ("maxDepth", 25f));
        Engine.SetScreen(1000, 500);
        var cam = Add<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 25;
        cam.transform.position = new Vector3(0, 100, 0);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1000f, 500f);
        ((RectTransform)canvas.transform).anchoredPosition = new Vector2(500f, 250f);
        var faders = new GameObject("Faders", typeof(RectTransform));
        faders.transform.SetParent(canvas.transform);
        foreach (var n in new[] { "fade_container", "new_l_fade", "new_r_fade", "new_T_fade", "new_B_fade", "Setup" })
            new GameObject(n, typeof(RectTransform)).transform.SetParent(faders.transform);
        foreach (var n in new[] { "Slider_W", "Slider_H", "Slider_X", "Slider_Y" })
            new GameObject(n, typeof(RectTransform), typeof(Slider)).transform.SetParent(faders.transform.Find("Setup"));
        faders.AddComponent<Faders>();
        Terrain();

        TreeGrowth Grower(Component c)
        {
            var g = c.gameObject.AddComponent<TreeGrowth>();
            g.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            g.ground = new LayerMask { value = 1 };
            return g;
        }
        var veg = Add<Vegetation>();
        veg.Step = 500;
        veg.vegetationsPrefab = new[] { Grower(Add<Transform>("Tree", true)).gameObject };
        var animals = Add<AnimalsSpawner>();
        animals.VisibleArea = faders.GetComponent<Faders>();
        animals.minAlpha = 15;
        animals.maxAlpha = 25;
        var stag = Add<AnimalMover>("Stag", true);
        stag.ground = new LayerMask { value = 1 };
        Grower(stag);
        animals.animalPrefs = new[] { stag };

        RealFrames(50);
        var all = veg.GetComponentsInChildren<TreeGrowth>().Concat(animals.GetComponentsInChildren<TreeGrowth>()).ToArray();
        Assert.Equal(5, animals.transform.childCount);
        Assert.True(veg.transform.childCount > 3);
        Assert.All(all, g => Assert.Equal(20f, g.transform.position.y, 2));
        Assert.All(all, g => Assert.True(g.transform.localScale.x > 0.9f));

        WriteSand(1300);
        RealFrames(110);
        Assert.All(all, g => Assert.Equal(30f, g.transform.position.y, 2));
        Assert.All(all, g => Assert.True(g.transform.localScale.x < 0.05f));
    }

    [Fact]
    public void DayAndNightSliderMovesByArrowsAndTablet()
    {
        Store("COLOURING", ("TextureTiling", new Vector2(0.8f, 0.9f)));
        var nd = Add<NightDayController>();
        nd.m_rend = nd.gameObject.AddComponent<MeshRenderer>();
        nd.m_rend.sharedMaterial = new Material(Shader.Find("Chuvi/DayNight"));
        Engine.Frame();
        var mat = nd.m_rend.sharedMaterial;
        Assert.Equal(new Vector2(0.8f, 0.9f), mat.GetTextureScale("_SplatLightD"));
        Tablet("#game:setnd|0.2");
        Engine.Frame();
        Assert.Equal(0.2f, mat.GetFloat("_NightDaySlider"));
        Engine.SetKey(KeyCode.RightArrow, true);
        Frames(10, 0.1f);
        Engine.SetKey(KeyCode.RightArrow, false);
        Engine.Frame();
        Assert.Equal(0.3f, mat.GetFloat("_NightDaySlider"), 4);
    }
}
