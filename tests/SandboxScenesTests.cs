/*
 * Drives the sandbox scenes through the test engine. Each test builds only the GameObjects a scene
 * needs, stores settings, sends key presses or tablet commands, advances frames, and then checks
 * materials, transforms and settings. The static helpers share this flow: Add creates an object
 * that can be a prefab or start inactive, and Terrain wires up a depth view. Store writes a
 * settings group and saves it. Press holds a key for one frame, and Tablet sends UDP command
 * strings. Each test stores its settings before it builds the components that read them.
 */
using System;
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
    /// <summary>
    /// The view is built inactive and turned on only after the mesh filter, renderer, collider and
    /// manager are attached. Unity defers Awake and OnEnable of a component added to an inactive
    /// object until activation, so the view starts with all its parts present.
    /// </summary>
    static DepthSourceViewNature Terrain()
    {
        var view = Add<DepthSourceViewNature>("KinectView", active: false);
        view.gameObject.AddComponent<MeshFilter>();
        Rend(view);
        view.gameObject.AddComponent<MeshCollider>();
        view.DepthSourceManager = Add<DepthSourceManager>();
        view.gameObject.SetActive(true);
        return view;
    }

    /// <summary>
    /// Every helper material uses the Standard shader. The tests then read and write named
    /// properties on it, such as _Splat0 or _ColorTop.
    /// </summary>
    static Material NewMat() => new Material(Shader.Find("Standard"));

    static MeshRenderer Rend(Component on = null)
    {
        // With no component given, the renderer goes on a fresh GameObject. The check uses Unity's
        // object truthiness, so a destroyed component also counts as absent.
        var r = (on ? on.gameObject : new GameObject()).AddComponent<MeshRenderer>();
        r.sharedMaterial = NewMat();
        return r;
    }

    /// <summary>
    /// This reads sharedMaterial, so asserts see whatever material the component under test
    /// assigned, without the read creating a per-renderer copy as the material property would.
    /// </summary>
    static Material Mat(Component c) => c.GetComponent<Renderer>().sharedMaterial;

    static T Add<T>(string name = null, bool prefab = false, bool active = true) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        if (prefab)
            Engine.MakePrefab(go);
        // Activation is set before AddComponent. With active false, the new component's Awake
        // waits until the caller activates the object.
        go.SetActive(active);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Each call creates a new UDPController and passes every command to its UDPCommand in the
    /// given order.
    /// </summary>
    static void Tablet(params string[] commands) => Array.ForEach(commands, Add<UDPController>().UDPCommand);

    /// <summary>
    /// The key is down for exactly one engine frame. The release is not followed by a frame, so the
    /// next Frame or Press sees the key up.
    /// </summary>
    static void Press(KeyCode key)
    {
        Engine.SetKey(key, true);
        Engine.Frame();
        Engine.SetKey(key, false);
    }

    /// <summary>
    /// Every pair is set in the one group, then a single Save writes them to the settings file so
    /// that code reading the file also sees them.
    /// </summary>
    static void Store(string group, params (string key, object value)[] items)
    {
        foreach (var (key, value) in items)
            XMLSettings.SetValue(group, key, value);
        XMLSettings.Save();
    }

    // The setup sliders already show the stored tiling 0.8 x 0.9.
    static ColouringSetupSystem Colouring(string arg, Texture[] shapes = null)
    {
        // A shape list selects shape colouring and no list selects setup mode; the tuple always
        // sets the two flags opposite.
        var cs = Add<ColouringSetupSystem>();
        (cs.shapes, cs.IsShapeColoring, cs.IsSetupMode) = (shapes, shapes != null, shapes == null);
        Slider S(UnityEngine.Events.UnityAction<float> f, float v)
        {
            // Min -1 allows negative offsets. The value is set before the listener is attached, so
            // building a slider does not call into the colouring system.
            var s = Add<Slider>();
            (s.minValue, s.value) = (-1, v);
            s.onValueChanged.AddListener(f);
            return s;
        }
        (cs.sliderTileX, cs.sliderTileY, cs.sliderOffsetX, cs.sliderOffsetY) = (S(cs.TilingX, 0.8f), S(cs.TilingY, 0.9f), S(cs.OffsetX, 0), S(cs.OffsetY, 0));
        // The scene argument reaches the system through SceneArguments: ArgumentsLoad is the
        // listener run when the string passed to SetArguments is applied.
        cs.gameObject.AddComponent<SceneArguments>().OnApplyArgs.AddListener(cs.ArgumentsLoad);
        SceneArguments.SetArguments(arg);
        return cs;
    }

    [Fact]
    public void ArgumentPutsThePlaceholderColouringOnTheDepthViewWithStoredTilingAndSetupKeepsIt()
    {
        // Colouring 2 replaces the view's material with a named instance, keeps the depth view's
        // main texture, and applies the stored tiling and offset to the splat layers.
        Store("COLOURING", ("TextureTiling", new Vector2(0.8f, 0.9f)), ("TextureOffset", new Vector2(0.12f, 0.05f)));
        var view = Terrain();
        var depthTex = Mat(view).mainTexture;
        var cs = Colouring("2");
        Engine.Frame();
        Assert.Equal("Splatmap(Colouring 2) (Instance)", Mat(view).name);
        Assert.Same(depthTex, Mat(view).mainTexture);
        Assert.Equal(new Vector2(0.8f, 0.9f), Mat(view).GetTextureScale("_Splat2"));
        Assert.Equal(new Vector2(0.12f, 0.05f), Mat(view).GetTextureOffset("_Splat1"));

        // After 30 frames the setup slider for offset X reads 0.02, while the material offset is
        // still the stored 0.12.
        Frames(30);
        Assert.Equal(0.02f, cs.sliderOffsetX.value, 4);
        Assert.Equal(new Vector2(0.12f, 0.05f), Mat(view).GetTextureOffset("_Splat0"));
        // Lowering tiling X from 0.8 to 0.6 moves offset X from 0.12 to 0.22, half of the 0.2
        // change. The new tiling is also written back to COLOURING.
        cs.sliderTileX.value = 0.6f;
        Assert.Equal(new Vector2(0.22f, 0.05f), Mat(view).GetTextureOffset("_Splat0"));
        Assert.Equal(new Vector2(0.6f, 0.9f), XMLSettings.GetValue<Vector2>("COLOURING", "TextureTiling"));
    }

    [Fact]
    public void ShapeColouringShowsARandomShapeAndStepsOnReturnAndTablet()
    {
        var view = Terrain();
        var shapes = new Texture[] { new Texture2D(2, 2), new Texture2D(2, 2), new Texture2D(2, 2) };
        Colouring("3", shapes);
        Engine.Frame();
        // The first shape is random, so its index is read back from the _GridTex texture instead
        // of being assumed.
        int i = Array.IndexOf(shapes, Mat(view).GetTexture("_GridTex"));
        Assert.True(i >= 0);
        // Return and the tablet's nextshape each advance one shape, so the view ends on (i + 2) %
        // 3, e.g. starting at 2 it shows 1.
        Press(KeyCode.Return);
        Tablet("#game:nextshape");
        Assert.Same(shapes[(i + 2) % 3], Mat(view).GetTexture("_GridTex"));
    }

    [Fact]
    public void SandboxHotkeysAndTreasure()
    {
        // Menu must be a known scene name for the Escape at the end to switch to it.
        Engine.SceneNames.Add("Menu");
        var view = Terrain();
        // Two colour themes are created with only the first active; after the V and Return presses
        // the view must carry the second theme's material.
        var themes = new[] { Add<ColouringElement>(active: false), Add<ColouringElement>(active: false) };
        foreach (var t in themes)
            t.material = NewMat();
        themes[0].gameObject.SetActive(true);
        var chest = Add<Transform>("Chest", true).gameObject;
        var sc = Add<SandboxContentController>();
        // The controller sits at x 100, so the ±40 check on chest local positions tests placement
        // relative to it, not to the world origin.
        sc.transform.position = new Vector3(100, 0, 0);
        sc.Colouring = themes.Select(t => t.gameObject).ToArray();
        sc.threasures = new[] { chest, Add<Transform>("Coin", true).gameObject };
        sc.volcano = Add<Volcano>();
        sc.volcano.kinectDataDepth = view;
        sc.sandboxDepthColors = Rend();
        // The material starts red while blue is stored, so the first asserts can see the colour
        // moving toward the stored one without reaching it.
        sc.sandboxDepthColors.sharedMaterial.SetColor("_ColorTop", Color.red);
        Store("SANDBOX_COLORS", ("_ColorTop", Color.blue));
        var finder = Add<FinderGame>();
        // FinderGame's chest list is private, so reflection hands it just the chest prefab.
        typeof(FinderGame).GetField("threasures", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(finder, new[] { chest });

        Frames(2);
        // The stored colour, drifting 2.5% a frame.
        Assert.True(Mat(sc.sandboxDepthColors).GetColor("_ColorTop").b > 0.9f);
        Assert.NotEqual(Color.blue, Mat(sc.sandboxDepthColors).GetColor("_ColorTop"));
        var chests = sc.transform.GetChild(0);
        // Every chest under the controller's first child must lie within 40 units of it on x and
        // z.
        void InRegion() => Assert.All(chests.Cast<Transform>(), c => Assert.True(Math.Abs(c.localPosition.x) <= 40 && Math.Abs(c.localPosition.z) <= 40));
        InRegion();
        // The first chest is kept to show the keys replace the chests. A destroyed Transform
        // compares equal to null in Unity, and four new ones must then stand in the region.
        var first = chests.GetChild(0);
        Press(KeyCode.V);
        Press(KeyCode.Return);
        Assert.False(sc.volcano.gameObject.activeSelf);
        Assert.Same(themes[1].material, Mat(view));
        Assert.True(first == null);
        Assert.Equal(4, chests.childCount);
        InRegion();

        var found = finder.transform.GetChild(0).GetChild(0);
        // After upd, the first object under the finder's container is gone and two remain.
        Tablet("upd");
        Assert.True(found == null);
        Assert.Equal(2, finder.transform.GetChild(0).childCount);
        Press(KeyCode.Escape);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// The growth curve runs linearly from 0 to 1. Mask value 1 selects layer 0 only, the Default
    /// layer on which the test objects are created.
    /// </summary>
    static TreeGrowth Grower(Component c)
    {
        var g = c.gameObject.AddComponent<TreeGrowth>();
        g.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        g.ground = new LayerMask { value = 1 };
        return g;
    }

    [Fact]
    public void PlantsAndAnimalsGrowInTheBandFollowTheSandAndShrinkWhenItIsRaised()
    {
        // The 1400 replay puts the sand at height 20, inside the 15..25 vegetation and animal
        // bands set below. The later 1300 replay gives 160 - 130 = 30, above them.
        WriteDepth(1, (f, x, y) => 1400);
        Store("KINECTDATA", ("ReadFromFile", true), ("MinDepth", 120f), ("MaxDepth", 160f), ("speedSmoothPhys", 1f));
        Store("Volcano", ("roi", new Rect(0, 0, 512, 424)));
        Store("Vegetation", ("minDepth", 15f), ("maxDepth", 25f));
        // The 2:1 screen turns orthographic size 25 into half-extents of 50 on x and 25 on z, and
        // the canvas matches the screen size.
        Engine.SetScreen(1000, 500);
        Terrain();
        // A top-down camera sees x -50..50, z -25..25 of the sand (height 160 - 140 = 20).
        var cam = Add<Camera>();
        (cam.orthographic, cam.orthographicSize) = (true, 25);
        cam.transform.position = new Vector3(0, 100, 0);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        var canvas = (RectTransform)new GameObject("Canvas", typeof(RectTransform)).transform;
        (canvas.sizeDelta, canvas.anchoredPosition) = (new Vector2(1000f, 500f), new Vector2(500f, 250f));
        var faders = new GameObject("Faders", typeof(RectTransform)).transform;
        faders.SetParent(canvas, false);
        // Setup precedes the sliders in the list, so faders.Find("Setup") already finds it when
        // the four sliders are parented under it; the other objects go directly under Faders.
        foreach (var n in "fade_container new_l_fade new_r_fade new_T_fade new_B_fade Setup Slider_W Slider_H Slider_X Slider_Y".Split(' '))
        {
            bool slider = n.StartsWith("Slider");
            new GameObject(n, slider ? new[] { typeof(RectTransform), typeof(Slider) } : new[] { typeof(RectTransform) }).transform.SetParent(slider ? faders.Find("Setup") : faders, false);
        }
        var veg = Add<Vegetation>();
        veg.Step = 500;
        veg.vegetationsPrefab = new[] { Grower(Add<Transform>("Tree", true)).gameObject };
        var animals = Add<AnimalsSpawner>();
        animals.VisibleArea = faders.gameObject.AddComponent<Faders>();
        (animals.minAlpha, animals.maxAlpha) = (15, 25);
        // The stag gets a TreeGrowth through Grower and shares its ground mask, which is why
        // animals' growers are gathered with the plants' below.
        var stag = Add<AnimalMover>("Stag", true);
        (stag.ground, animals.animalPrefs) = (Grower(stag).ground, new[] { stag });
        // Each frame advances 0.1 s of game time and is followed by a 2 ms real pause, so Run(50)
        // covers 5 s and Run(150) covers 15 s.
        void Run(int n)
        {
            for (int i = 0; i < n; i++, Thread.Sleep(2))
                Engine.Frame(0.1f);
        }

        Run(50);
        var all = veg.GetComponentsInChildren<TreeGrowth>().Concat(animals.GetComponentsInChildren<TreeGrowth>()).ToArray();
        Assert.Equal(5, animals.transform.childCount);
        Assert.True(all.Length > 8);
        // Five animals and more than eight plants sit on the sand at y 20, grown to nearly full
        // scale.
        Assert.All(all, g => Assert.True(Math.Abs(g.transform.position.y - 20) < 0.01 && g.transform.localScale.x > 0.9f));
        // Raising the sand to height 30 puts it above both bands: after 15 s every grower has
        // followed it up and shrunk below 0.05.
        WriteDepth(1, (f, x, y) => 1300);
        Run(150);
        Assert.All(all, g => Assert.True(Math.Abs(g.transform.position.y - 30) < 0.01 && g.transform.localScale.x < 0.05f));
    }

    [Fact]
    public void DayAndNightTabletMovesTheSlider()
    {
        // The stored tiling reaches the night-day material's _SplatLightD on the first frame.
        Store("COLOURING", ("TextureTiling", new Vector2(0.8f, 0.9f)));
        var nd = Add<NightDayController>();
        nd.m_rend = Rend(nd);
        Engine.Frame();
        Assert.Equal(new Vector2(0.8f, 0.9f), Mat(nd).GetTextureScale("_SplatLightD"));
        // The tablet's setnd value 0.2 appears as _NightDaySlider after one more frame.
        Tablet("#game:setnd|0.2");
        Engine.Frame();
        Assert.Equal(0.2f, Mat(nd).GetFloat("_NightDaySlider"));
    }

    [Fact]
    public void SeasonsFollowTheCurvesAndSnowPastSixTenths()
    {
        var year = Add<TimeOfYearController>();
        (year.snowPref, year.snowParent) = (Add<ParticleSystem>("Snow", true), Add<Transform>("Sky"));
        // The gradient goes from green to red and is read through a linear autumn curve.
        // lerpCurve's tangents of 1 make it the straight line y = x between its keys.
        year.autumnColor.colorKeys = new[] { new GradientColorKey(Color.green, 0), new GradientColorKey(Color.red, 1) };
        year.autumnCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        year.lerpCurve = new AnimationCurve(new Keyframe(0, 0) { outTangent = 1 }, new Keyframe(1, 1) { inTangent = 1 });
        var tree = Rend();
        year.autumnRenderers = new[] { new TimeOfYearController.AutumnObject { autumnRenderer = tree, PropertyName = "_Color" } };
        var ground = Add<LerpTextureScript>();
        ground.tex1 = ground.tex2 = new Texture2D(4, 4);
        ground.applyToMR = Rend(ground);
        year.snowObjects = new[] { ground };
        Engine.Frame();
        // With the pause on, the 0.7 sent by mnt is the ground's lerp after two frames. Since 0.7
        // is past the 0.6 named in the test, one snow system is spawned under Sky.
        Tablet("pause|true", "mnt|0.7");
        Frames(2);
        Assert.Equal(0.7f, ground.lerp, 4);
        // The tree's _Color is the gradient at autumnCurve(0.7), here 70% of the way from green to
        // red.
        Assert.Equal(year.autumnColor.Evaluate(year.autumnCurve.Evaluate(0.7f)), Mat(tree).GetColor("_Color"));
        // The ground material's main texture is replaced by a RenderTexture.
        Assert.IsType<RenderTexture>(Mat(ground).mainTexture);
        var snow = year.snowParent.GetComponentInChildren<ParticleSystem>();
        Assert.Equal(1, year.snowParent.childCount);

        // Unpaused, with spch 2 and mnt 1.9, one second (10 frames of 0.1 s) brings the lerp to 0
        // and stops the snow. Five more seconds remove the snow object from Sky.
        Tablet("pause|false", "spch|2", "mnt|1.9");
        Frames(10, 0.1f);
        Assert.Equal(0f, ground.lerp, 2);
        Assert.False(snow.isPlaying);
        Frames(50, 0.1f);
        Assert.Equal(0, year.snowParent.childCount);
    }

    [Fact]
    public void IceAgeFrostCreepsOverTheBandsAtTheTabletSpeed()
    {
        var r = Rend();
        // Five green bands get borders 0.1, 0.3, 0.5, 0.7 and 0.9, from 0.2 i - 0.1.
        for (int i = 1; i <= 5; i++)
        {
            r.sharedMaterial.SetColor("_Color" + i, Color.green);
            r.sharedMaterial.SetFloat("_ColorBorder" + i, 0.2f * i - 0.1f);
        }
        r.gameObject.AddComponent<IceAgeController>().frostColor = Color.white;
        // At frost speed 0.5, 20 frames frost only band 1, and 60 more bring band 5 to the plain
        // frost colour.
        Tablet("#game:frostspeed|0.5");
        Frames(20);
        Assert.NotEqual(Color.green, Mat(r).GetColor("_Color1"));
        Assert.Equal(Color.green, Mat(r).GetColor("_Color2"));
        Frames(60);
        Assert.Equal(Color.white, Mat(r).GetColor("_Color5"));
    }

    [Fact]
    public void FishSwimInGroupsTowardSharedTargetsThatChange()
    {
        Add<FishInWaterController>().fishPrefab = Add<Animator>("Fish", true).gameObject.AddComponent<FishInWater>();
        Engine.Frame();
        var fish = GameObject.FindObjectsOfType<FishInWater>();
        var before = fish.Select(f => f.toPoint).ToArray();
        var start = fish[0].transform.localPosition;
        // One frame spawns 12 fish sharing 3 distinct targets.
        Assert.Equal(12, fish.Length);
        Assert.Equal(3, before.Distinct().Count());
        // 40 s of game time (400 frames of 0.1 s) lets the targets change and the first fish move.
        Frames(400, 0.1f);
        Assert.NotEqual(before, fish.Select(f => f.toPoint));
        // Fish are grouped by fours in FindObjectsOfType order: fish i shares the target of fish i
        // / 4 * 4, e.g. fish 6 with fish 4.
        Assert.All(fish, f => Assert.Equal(fish[Array.IndexOf(fish, f) / 4 * 4].toPoint, f.toPoint));
        Assert.NotEqual(start, fish[0].transform.localPosition);
    }

    /// <summary>
    /// Counts CrowIsClose messages; SendMessage reaches the method even though it is private.
    /// </summary>
    class Bird : MonoBehaviour
    {
        public int calls;
        void CrowIsClose() => calls++;
    }

    [Fact]
    public void LavaStagCrowAndStar()
    {
        var lava = Add<LavaRandomRotation>();
        var stag = Add<Animator>();
        var area = (RectTransform)new GameObject("Stars", typeof(RectTransform)).transform;
        area.sizeDelta = new Vector2(200, 100);
        // The star starts at x 900, far outside the 200 x 100 area, with speed 10000 and a nonzero
        // velocity.
        var star = new GameObject("Star", typeof(RectTransform), typeof(Rigidbody2D)).AddComponent<Star>();
        star.transform.SetParent(area, false);
        (star.transform.localPosition, star.speed) = (new Vector3(900, 0, 0), 10000);
        star.GetComponent<Rigidbody2D>().velocity = Vector2.one;
        Engine.Frame();
        // The lava's yaw must be a whole number of degrees.
        Assert.Equal(Math.Round(lava.transform.localEulerAngles.y), lava.transform.localEulerAngles.y, 3);
        // One frame zeroes the body's velocity, and within five frames the star is back inside the
        // ±100, ±50 half-extents.
        Assert.Equal(Vector2.zero, star.GetComponent<Rigidbody2D>().velocity);
        Frames(5);
        Assert.True(Mathf.Abs(star.transform.localPosition.x) <= 100 && Mathf.Abs(star.transform.localPosition.y) <= 50);

        var birds = new[] { Add<Bird>(), Add<Bird>() };
        // Each crow sensor gets an enter message with one bird's collider. Only the bird tagged
        // lb_bird hears CrowIsClose, which gives counts 1 and 0.
        birds[0].tag = "lb_bird";
        foreach (var b in birds)
            Add<lb_CrowProximity>().SendMessage("OnTriggerEnter", b.gameObject.AddComponent<BoxCollider>());
        Assert.Equal(new[] { 1, 0 }, birds.Select(b => b.calls));

        // The run behaviour leaves the stag at the origin in the Walk state. After 250 frames, an
        // update in the Run state moves it to z 0.5.
        var run = new StagAnimationRun();
        run.OnStateUpdate(stag, new AnimatorStateInfo("metarig|Walk"), 0);
        Assert.Equal(Vector3.zero, stag.transform.position);
        Frames(250);
        run.OnStateUpdate(stag, new AnimatorStateInfo("metarig|Run"), 0);
        Assert.Equal(0.5f, stag.transform.position.z, 4);
    }
}
