/*
 * Plays the terrain games on replayed depth data. Sand writes a flat replay, stores the depth and
 * fader settings, and builds the camera, depth view and faders. Game, Spawner and Creature fill a
 * GameController, spawners and creature prefabs by reflection, and Until and Wait advance frames
 * against a game-time deadline. Tests raise the sand under a creature by rewriting the replay with
 * Depth while it plays, then wait for the game to react. Sand must run before Spawner, because
 * spawners take the static fader area it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using XMLSystem.Settings;
using Xunit;
using Object = UnityEngine.Object;

// Issue 10: the terrain games on replayed depth: flat sand at height 5, bumps of height 13 under creatures.
public class TerrainGamesTests : EngineTest
{
    /// <summary>
    /// Replay frame size. Depth maps pixel (x, y) to ground x = (511 - x) / 4 - 64 and z = 53 - y /
    /// 4, so a bump at the origin raises pixels near (255, 212): (511 - 255) / 4 - 64 = 0 and 53 -
    /// 212 / 4 = 0.
    /// </summary>
    const int W = 512, H = 424;
    /// <summary>
    /// Value 1 is the bit for layer 0, where every test object is created.
    /// </summary>
    static readonly LayerMask Ground = new LayerMask { value = 1 };
    /// <summary>
    /// Set by each Sand call and read by Spawner and the tests that resize it, so it is state
    /// shared between the helpers.
    /// </summary>
    static Faders area;

    // The replay file, rewritten in place while it plays: 1550 mm, 1470 mm within 5 units of a bump.
    static void Depth(params Vector3[] bumps) =>
        WriteDepth(1, (f, x, y) => (ushort)(bumps.Any(b => new Vector2(b.x - (W - 1 - x) / 4f + 64, b.z - 53 + y / 4f).magnitude < 5) ? 1470 : 1550));

    // Replayed sand (band 120..160) under a top-down camera, 10 px a unit on the 1920x1080 screen; the
    // faders' visible area spans x -57.6..57.6, z -48.6..48.6.
    static void Sand()
    {
        // The flat replay is written before the view that reads it is built.
        Depth();
        XMLSettings.SetValue("KINECTDATA", "ReadFromFile", true);
        XMLSettings.SetValue("KINECTDATA", "MinDepth", 120f);
        XMLSettings.SetValue("KINECTDATA", "MaxDepth", 160f);
        XMLSettings.SetValue("KINECTDATA", "speedSmoothPhys", 1f);
        XMLSettings.SetValue("Volcano", "roi", new Rect(0, 0, W, H));
        XMLSettings.SetValue("FADER", "slider_W", 0.6f);
        XMLSettings.SetValue("FADER", "slider_H", 0.9f);
        XMLSettings.Save();
        // Orthographic size 54 on a 1080-high screen gives 10 px a unit and a half-width of 96.
        // The stored slider_W 0.6 and slider_H 0.9 then give 0.6 × 96 = 57.6 and 0.9 × 54 = 48.6.
        var cam = new GameObject("Main Camera").AddComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 54;
        cam.transform.position = new Vector3(0, 100, 0);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        var manager = new GameObject("DepthSourceManager").AddComponent<DepthSourceManager>();
        var view = new GameObject("KinectView", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
        // The view is built inactive so DepthSourceViewNature's Awake, which Unity defers to
        // activation, already sees its manager.
        view.SetActive(false);
        view.AddComponent<DepthSourceViewNature>().DepthSourceManager = manager;
        view.SetActive(true);
        var canvas = (RectTransform)new GameObject("Canvas", typeof(RectTransform)).transform;
        canvas.sizeDelta = new Vector2(1920, 1080);
        canvas.position = new Vector3(960, 540, 0);
        var go = new GameObject("Faders", typeof(RectTransform));
        go.transform.SetParent(canvas, false);
        foreach (var n in new[] { "fade_container", "new_l_fade", "new_r_fade", "new_T_fade", "new_B_fade", "Setup" })
            new GameObject(n, typeof(RectTransform)).transform.SetParent(go.transform, false);
        foreach (var n in new[] { "Slider_W", "Slider_H", "Slider_X", "Slider_Y" })
            new GameObject(n, typeof(RectTransform), typeof(Slider)).transform.SetParent(go.transform.Find("Setup"));
        area = go.AddComponent<Faders>();
    }

    // The game controller with its plates, texts and images; colour field c holds Color(c, 0, 0).
    static GameController Game(GameController.Game mode)
    {
        var gc = new GameObject("GameController").AddComponent<GameController>();
        gc.game = mode;
        // Every public GameObject, Text, Image or Color field is filled. A Color field's name must
        // be a ColorBall member or Enum.Parse throws, and its red channel becomes that member's
        // value, which tests cast back to an int to tell the colour shown.
        foreach (var f in typeof(GameController).GetFields())
            if (f.FieldType == typeof(GameObject))
                f.SetValue(gc, new GameObject(f.Name));
            else if (f.FieldType == typeof(Text) || f.FieldType == typeof(Image))
                f.SetValue(gc, new GameObject(f.Name).AddComponent(f.FieldType));
            else if (f.FieldType == typeof(Color))
                f.SetValue(gc, new Color((int)Enum.Parse<GameController.ColorBall>(f.Name), 0, 0, 1));
        return gc;
    }

    static T Spawner<T>() where T : SpawnerBehaviour
    {
        // The area comes from the latest Sand call, so Sand must come first.
        var s = new GameObject(typeof(T).Name).AddComponent<T>();
        s.VisibleArea = area;
        return s;
    }

    // A prefab with T: ground on layer 0, a sound, no renderers, an explosion (a ParticleSystem) if it has one.
    static T Creature<T>() where T : Component
    {
        var c = Engine.MakePrefab(new GameObject(typeof(T).Name, typeof(Animator), typeof(AudioSource))).AddComponent<T>();
        // LayerMask fields get Ground, AudioClip arrays get one clip, MeshRenderer arrays get
        // none, and explosionPref gets a fresh particle prefab. Other fields keep their defaults.
        foreach (var f in typeof(T).GetFields())
            if (f.FieldType == typeof(LayerMask))
                f.SetValue(c, Ground);
            else if (f.FieldType == typeof(AudioClip[]))
                f.SetValue(c, new[] { new AudioClip() });
            else if (f.FieldType == typeof(MeshRenderer[]))
                f.SetValue(c, new MeshRenderer[0]);
            else if (f.Name == "explosionPref")
                f.SetValue(c, Explosion);
        return c;
    }

    // Frames (with a pause for the replay thread) until done, within the game time given.
    static void Until(Func<bool> done, float seconds = 20)
    {
        // done is tested before each frame, so nothing runs if it already holds. Each frame is
        // followed by a 1 ms real sleep, and the assert fails the test once game time passes the
        // deadline.
        for (float end = Time.time + seconds; !done(); Thread.Sleep(1))
        {
            Assert.True(Time.time < end, "timed out");
            Engine.Frame();
        }
    }

    static void Wait(float seconds)
    {
        float end = Time.time + seconds;
        // The extra second of timeout keeps the deadline from firing just as the wait ends.
        Until(() => Time.time >= end, seconds + 1);
    }

    /// <summary>
    /// Each read builds a new ParticleSystem prefab.
    /// </summary>
    static GameObject Explosion => Creature<ParticleSystem>().gameObject;

    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    static int Count<T>() where T : Object => Object.FindObjectsOfType<T>().Length;

    // dz: the area moved that far up the screen (+z), e.g. by a stored FADER Center of (0, 10 * dz).
    static bool Edge(Vector3 p, float dz = 0) => Math.Abs(p.x) > 57.6f - 115.2f / 7 || Math.Abs(p.z - dz) > 48.6f - 97.2f / 6;

    [Fact]
    public void BallsGameNamesTheBorderColourEndsOnTimeAndEnterRestarts()
    {
        // Russian colour names indexed by ColorBall value, matching the red channel Game gives
        // each colour field.
        var names = "красные оранжевые желтые зеленые светло-синие синие фиолетовые".Split(' ');
        var gc = Game(GameController.Game.Balls);
        var udp = new GameObject("UDP").AddComponent<UDPController>();
        Engine.Frame();
        // The asserts expect this UDP setup to end the game between 2 and 2.1 s, with the border
        // colour changing several times.
        udp.UDPCommand("start");
        udp.UDPCommand("gmtm|2");
        udp.UDPCommand("#game:ballbordertime|0.1");
        gc.StartGame();
        var colours = new HashSet<float>();
        while (GameController.IsStarted)
        {
            // The colour shown before a frame must be named, padded by spaces, in the score text
            // after it while the game runs.
            float shown = gc.borderImg.color.r;
            Engine.Frame();
            if (GameController.IsStarted)
                Assert.Contains(" " + names[(int)shown] + " ", gc.scoreText.text);
            colours.Add(gc.borderImg.color.r);
        }
        Assert.InRange(Time.time, 2f, 2.1f);
        Assert.True(colours.Count > 3);
        Assert.Equal("Поздравляем!\n\nВаш счет: 0", gc.ResultText.text);

        // Enter after the result closes the result plate and shows the start counter.
        Engine.SetKey(KeyCode.Return, true);
        Engine.Frame();
        Assert.False(gc.ResultPlate.activeSelf);
        Assert.True(gc.StartGameCounter.activeSelf);
    }

    [Fact]
    public void SpawnPointsLieInTheStripsCornersOrWholeArea()
    {
        // Center (0, 100) px moves the area 10 units up in z, the dz of 10 passed to Edge.
        XMLSettings.SetValue("FADER", "Center", new Vector2(0, 100));
        Sand();
        var spawners = Enumerable.Range(0, 3).Select(t => Spawner<SpawnerBalls>()).ToArray();
        spawners[1].type = SpawnerBehaviour.SpawnerType.AllCorners;
        spawners[2].type = SpawnerBehaviour.SpawnerType.FullScreen;
        // Only the full-screen spawner updates always; the tests show the default spawner keeping
        // its first points.
        spawners[2].updateFrequency = SpawnerBehaviour.UpdateFrequency.Alvays;
        var field = typeof(SpawnerBehaviour).GetField("spawnPoints", BindingFlags.NonPublic | BindingFlags.Instance);
        Func<int, int[]> points = i => (int[])field.GetValue(spawners[i]);
        Wait(1.1f);

        var grid = Find<DepthSourceViewNature>().GridPoints;
        Func<int, float> x = i => Math.Abs(grid[i].x), z = i => Math.Abs(grid[i].z - 10);
        // Candidates are every tenth grid point inside the area. Edge picks the outer strips,
        // beyond 57.6 - 115.2 / 7 ≈ 41.14 on x or 48.6 - 97.2 / 6 = 32.4 on z. AllCorners needs
        // both limits at once, and FullScreen takes all candidates.
        var all = Enumerable.Range(0, grid.Length).Where(i => i % 10 == 0 && x(i) < 57.6f && z(i) < 48.6f).ToArray();
        Assert.Equal(all.Where(i => Edge(grid[i], 10)), points(0));
        Assert.Equal(all.Where(i => x(i) > 41.1f && z(i) > 32.4f), points(1));
        Assert.Equal(all, points(2));
        // A hundred random points must fall inside the shifted area, with the second component
        // checked against z around 10.
        Assert.All(Enumerable.Range(0, 100).Select(i => spawners[0].RandomPointInVisibleAreaScreenRect()), p => Assert.True(Math.Abs(p.x) < 57.6f && Math.Abs(p.y - 10) < 48.6f));

        // After the container is halved, the default spawner's strips stay as first computed. The
        // always-updating spawner shrinks to x < 28.8 and z < 24.3, half of 57.6 and 48.6.
        area.Container.sizeDelta /= 2;
        Wait(1.1f);
        Assert.Equal(all.Where(i => Edge(grid[i], 10)), points(0));
        Assert.Equal(all.Where(i => x(i) < 28.8f && z(i) < 24.3f), points(2));
    }

    [Fact]
    public void DragonAndCyclopsKilledBySandShowInTheScore()
    {
        // The limit is one of each, and the second spawner reads its limit from MaxCountTrolls.
        XMLSettings.SetValue("GAMES", "MaxCountTanks", 1);
        XMLSettings.SetValue("GAMES", "MaxCountTrolls", 1);
        Sand();
        var gc = Game(GameController.Game.Dragons);
        Spawner<SpawnerController>().dragonPref = Creature<Dragon>();
        var trolls = Spawner<SpawnerController>();
        trolls.MaxCountObjectName = "MaxCountTrolls";
        trolls.dragonPref = Creature<Troll>();
        gc.Restart();
        gc.StartGame();
        // Both creatures spawn, and after 0.2 s more there is still a single dragon.
        Until(() => Find<Dragon>() && Find<Troll>());
        Wait(0.2f);
        var dragon = Find<Dragon>();
        var troll = Find<Troll>();
        Assert.Equal(1, Count<Dragon>());

        // Bumps under both creatures give one kill each, shown as 1:1. After 3.1 s more both
        // objects are destroyed.
        Depth(dragon.transform.position, troll.transform.position);
        Until(() => gc.scoreText.text == "1:1");
        Wait(3.1f);
        Assert.True(dragon == null && troll == null);
    }

    [Fact]
    public void TowerDefenceTankFiresUntilTheTowerFallsAndItsDeathRaisesDamage()
    {
        Sand();
        var gc = Game(GameController.Game.TowerDefence);
        var castle = new GameObject("Castle", typeof(BoxCollider)) { tag = "Player" };
        castle.AddComponent<TD_Castle>().ground = Ground;
        var bullets = new GameObject("BulletSpawner").AddComponent<BulletSpawner>();
        bullets.bulletPref = Creature<Bullet>().gameObject;
        bullets.explosionPref = Explosion;
        var spawner = Spawner<SpawnerController>();
        spawner.target = castle.transform;
        spawner.MaxCountTanks = 1;
        var prefab = Creature<TD_Tank>();
        prefab.speed = 10;
        spawner.dragonPref = prefab;
        // StartDamage is static, so it is reset to 1 here for the 1.5 after the tank's death to be
        // exact.
        TD_Tank.SetStartDamage(1);
        gc.Restart();
        gc.SetTowerHealth(0.01f);
        gc.StartGame();

        Until(() => Find<Bullet>());
        var tank = Find<TD_Tank>();
        // The tank fires from within 40 units, and the castle stands on the flat sand at height 5.
        Assert.True(Vector3.Distance(tank.transform.position, castle.transform.position) < 40);
        Assert.Equal(5f, castle.transform.position.y, 2);
        var bullet = Find<Bullet>();
        Until(() => bullet == null);
        // The bullet's end leaves one explosion particle system and a tower damage fill of 0.01.
        Assert.Equal(1, Count<ParticleSystem>());
        Assert.Equal(0.01f, gc.towerDamageProgress.fillAmount);

        Until(() => Find<Bullet>());
        // A bullet hitting the castle's collider ends the game as a loss.
        Find<Bullet>().SendMessage("OnTriggerEnter", castle.GetComponent<BoxCollider>());
        Frames(2);
        Assert.Equal("Вы проиграли!", gc.ResultText.text);

        // Sand raised under the tank kills it and lifts StartDamage from 1 to 1.5.
        Depth(tank.transform.position);
        Until(() => tank == null);
        Assert.Equal(1.5f, TD_Tank.StartDamage);
    }

    [Fact]
    public void BallsLeaveAfter20sAndAPoppedOneScoresOnlyInTheAnnouncedColour()
    {
        XMLSettings.SetValue("GAMES", "MaxCountBalls", 2);
        Sand();
        var gc = Game(GameController.Game.Balls);
        // With a border change time of 100, the colour read from borderImg below stays the
        // announced one for the rest of the test.
        gc.SetBorderChangeColorTime(100);
        var prefab = Creature<Ball>();
        Spawner<SpawnerBalls>().ballPrefs = new MovableObject[] { prefab };
        gc.Restart();
        gc.StartGame();
        Until(() => Count<Ball>() == 2);
        var balls = Object.FindObjectsOfType<Ball>();
        // Both balls appear at y 0.
        Assert.All(balls, b => Assert.Equal(0f, b.transform.position.y));
        float born = Time.time;
        // Left alone, both balls leave 20 s (±0.1) after appearing and score nothing.
        Until(() => balls.All(b => b == null), 21);
        Assert.InRange(Time.time - born, 19.9f, 20.1f);
        Assert.EndsWith("Счет:0", gc.scoreText.text);

        Until(() => Count<Ball>() == 2);
        Wait(0.2f);
        balls = Object.FindObjectsOfType<Ball>();
        var announced = (GameController.ColorBall)(int)gc.borderImg.color.r;
        // Ball 1 and the prefab get the next colour, wrapping over 7 (e.g. 6 gives 0), while ball
        // 0 carries the announced one. Popping both must score just 1.
        prefab.color = balls[1].color = (GameController.ColorBall)(((int)announced + 1) % 7);
        balls[0].color = announced;
        Depth(balls[0].transform.position, balls[1].transform.position);
        Until(() => balls.All(b => b == null));
        Frames(1);
        Assert.EndsWith("Счет:1", gc.scoreText.text);
    }

    [Fact]
    public void ButterflyHillTrollsLeaveHolesOnTheSandAndBurstIntoButterflies()
    {
        Sand();
        var gc = Game(GameController.Game.Butterfly);
        var hill = Spawner<ButterflyHillSpawner>();
        hill.ground = Ground;
        hill.holesParent = new GameObject("Holes").transform;
        hill.holePref = Engine.MakePrefab(new GameObject("Hole"));
        var troll = Creature<Troll>();
        troll.butterflyExplosionPref = Explosion;
        hill.dragonPref = troll;
        var udp = new GameObject("UDP").AddComponent<UDPController>();
        // After 1.5 s the UDP commands set spawn points, monster count and monster speed to 1, and
        // one hole exists under Holes.
        Wait(1.5f);
        udp.UDPCommand("#game:btfhllmonstspawnpts|1");
        udp.UDPCommand("#game:btfhllmonstcount|1");
        udp.UDPCommand("#game:btfhllmonstspeed|1");
        var hole = hill.holesParent.GetChild(0);
        Assert.Equal(1, hill.holesParent.childCount);
        gc.Restart();
        gc.StartGame();

        Until(() => Find<Troll>());
        var monster = Find<Troll>();
        // The troll comes out at its hole's x, with speed 2 after a speed setting of 1.
        Assert.Equal(hole.position.x, monster.transform.position.x);
        Assert.Equal(2f, monster.speed);
        Wait(2);
        // After 2 s the hole sits near y 6 above the flat sand, with a single troll.
        Assert.Equal(6f, hole.position.y, 1);
        Assert.Equal(1, Count<Troll>());

        // Bumps under the hole and the troll cause the butterfly burst as the only particle
        // system. The troll is gone after 1.1 s and the hole has followed the sand up to 13.5..14.
        Depth(hole.position, monster.transform.position);
        Until(() => Count<ParticleSystem>() == 1);
        Wait(1.1f);
        Assert.True(monster == null);
        Assert.InRange(hole.position.y, 13.5f, 14f);
    }

    [Fact]
    public void TanksAppearOnEdgePointsAndExplodeOnRisingSand()
    {
        // TanksController reads its limit under TANKSGAME, and the area is shifted 10 up in z as
        // in the spawn test.
        XMLSettings.SetValue("TANKSGAME", "MaxCountTanks", 1);
        XMLSettings.SetValue("FADER", "Center", new Vector2(0, 100));
        Sand();
        var controller = new GameObject("TanksController").AddComponent<TanksController>();
        controller.VisibleArea = area;
        controller.tankPref = Creature<Tank>();
        Until(() => Find<Tank>());
        var tank = Find<Tank>();
        Assert.True(Edge(tank.transform.position, 10));
        var grid = Find<DepthSourceViewNature>().GridPoints;
        var points = (int[])typeof(TanksController).GetField("spawnPoints", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
        // Its spawn points are exactly the edge-strip points among every tenth grid point inside
        // the shifted area.
        Assert.Equal(Enumerable.Range(0, grid.Length).Where(i => i % 10 == 0 && Math.Abs(grid[i].x) < 57.6f && Math.Abs(grid[i].z - 10) < 48.6f && Edge(grid[i], 10)), points);
        Wait(1.2f);
        // After 1.2 s the tank rests on the sand at height 5.
        Assert.Equal(5f, tank.transform.position.y, 2);

        // A bump under the tank destroys it and leaves one explosion.
        Depth(tank.transform.position);
        Until(() => tank == null);
        Assert.Equal(1, Count<ParticleSystem>());
    }
}
