/*
 * Replays depth files with rectangular blobs at 1300 mm on sand at 1600 mm, so that each blob
 * becomes a hand, and checks what each game does with the hands. A game component sits on a 1024 x
 * 848 canvas, with its kinectData field set by reflection; HandA waits for the hand_ objects and
 * checks blob A's position, size, turn and trigger. Prefabs are made through Engine.MakePrefab,
 * and Touch stands in for the engine's trigger contact after asserting that the colliders overlap.
 * Most tests end with Gone, which waits for the hand to be removed once the replay reaches bare
 * sand.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using XMLSystem.Settings;
using Xunit;

// Issue 11: hand games on replayed depth (hands from DepthSourceViewNature.GetHand2).
public class HandGamesTests : EngineTest
{
    // Blobs in texture pixels; GetHand2 gives blob A this rect (turned -90 degrees) on the 1024x848 canvas.
    static readonly Rectangle A = new(100, 100, 40, 60), B = new(300, 250, 40, 60);
    /// <summary>
    /// Tests also place bugs and flowers at PosA so that they overlap hand A; the checks allow 0.5
    /// units of error.
    /// </summary>
    static readonly Vector2 PosA = new(-323.6f, -203.4f), SizeA = new(158.8f, 115.9f);

    // Replays the frames (blobs at 1300 mm on sand at 1600 mm), then five frames of bare sand, looping.
    static DepthSourceViewNature View(params Rectangle[][] frames)
    {
        XMLSettings.SetValue("KINECTDATA", "ReadFromFile", true);
        XMLSettings.SetValue("KINECTDATA", "MinDepth", 120f);
        XMLSettings.SetValue("KINECTDATA", "MaxDepth", 160f);
        XMLSettings.SetValue("KINECTDATA", "speedSmoothTexture", 1f);
        XMLSettings.Save();
        // Sand at 1600 mm is the far edge of the 1200..1600 mm band, and the blobs at 1300 mm lie
        // inside it.
        WriteDepth(frames.Length + 5, (f, x, y) => (ushort)(f < frames.Length && frames[f].Any(b => b.Contains(x, y)) ? 1300 : 1600));
        var go = new GameObject("KinectView");
        // Inactive until the manager and preview are set, so the view wakes with them.
        go.SetActive(false);
        go.AddComponent<MeshFilter>();
        var view = go.AddComponent<DepthSourceViewNature>();
        view.DepthSourceManager = new GameObject("DepthSourceManager").AddComponent<DepthSourceManager>();
        view.debugPreview = new GameObject("DebugPreview").AddComponent<UnityEngine.UI.RawImage>();
        go.SetActive(true);
        // Waits for the first replayed frame: Update then never uploads a blank texture.
        var raw = typeof(DepthSourceViewNature).GetField("rawTextureData", BindingFlags.NonPublic | BindingFlags.Instance);
        // Reads the private rawTextureData field by name; the test takes its first byte turning
        // nonzero as the sign that the first replayed frame has arrived.
        Until(() => ((byte[])raw.GetValue(view))[0] > 0);
        return view;
    }

    static RectTransform Canvas<T>(DepthSourceViewNature view, out T game) where T : Component
    {
        var rt = (RectTransform)new GameObject("Canvas", typeof(RectTransform)).transform;
        // Twice the 512 x 424 sensor frame on each axis.
        rt.sizeDelta = new(1024, 848);
        game = rt.gameObject.AddComponent<T>();
        // kinectData must be a public instance field of T; otherwise GetField returns null and
        // SetValue then throws.
        typeof(T).GetField("kinectData").SetValue(game, view);
        return rt;
    }

    // A canvas object (a prefab if no parent) with a box collider, the parts and T.
    static T Child<T>(Transform parent, Vector2 pos = default, params Type[] more) where T : Component
    {
        // Every such object gets a RectTransform and a BoxCollider2D, so Touch and the games
        // always find a collider on it.
        var go = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(BoxCollider2D));
        if (parent == null)
            Engine.MakePrefab(go);
        go.transform.SetParent(parent);
        ((RectTransform)go.transform).anchoredPosition = pos;
        foreach (var t in more)
            go.AddComponent(t);
        // Returns the part already there when T is RectTransform, BoxCollider2D or one of more;
        // otherwise adds T.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static T Prefab<T>() where T : Component => Child<T>(null);

    static Flower FlowerPrefab()
    {
        var flower = Prefab<Flower>();
        flower.tag = "Flower";
        // Growing and Hiding are child clips; Hiding starts off, and a touch is expected to switch
        // it on.
        flower.Growing = Child<AnimatedElementEx>(flower.transform);
        flower.Hiding = Child<AnimatedElementEx>(flower.transform);
        flower.Hiding.gameObject.SetActive(false);
        return flower;
    }

    /// <summary>
    /// Runs up to 300 frames of dt, with 2 ms sleeps for the worker thread, then asserts, unlike
    /// FramesUntil; 300 frames of 0.02 s are 6 s of engine time.
    /// </summary>
    static void Until(Func<bool> done, float dt = 0.02f)
    {
        for (int i = 0; i < 300 && !done(); i++)
        {
            Engine.Frame(dt);
            Thread.Sleep(2);
        }
        Assert.True(done());
    }

    // Waits for count hands on the canvas and checks blob A's collider, less the offset.
    static BoxCollider2D HandA(Transform canvas, int count = 1, float offset = 0)
    {
        // Only direct children of the canvas whose names start with hand_ count as hands.
        Func<Transform[]> hands = () => canvas.Cast<Transform>().Where(t => t.name.StartsWith("hand_")).ToArray();
        Until(() => hands().Length == count);
        // Blob A lies left of blob B in the texture, so the leftmost hand is checked against A's
        // numbers.
        var hand = hands().OrderBy(t => t.position.x).First().GetComponent<BoxCollider2D>();
        Assert.True((PosA - ((RectTransform)hand.transform).anchoredPosition).magnitude < 0.5f);
        // offset is taken off both the width and the height of the expected size.
        Assert.True((SizeA - Vector2.one * offset - hand.size).magnitude < 0.5f);
        // 270 degrees is the -90 degree turn of the rect.
        Assert.Equal(270f, hand.transform.localEulerAngles.z, 2);
        Assert.True(hand.isTrigger);
        return hand;
    }

    // On the sand frames the hand goes once it has been missing over 0.5 s.
    static void Gone(Component hand) => Until(() => hand == null, 0.2f);

    // The engine's part: a trigger contact while the colliders overlap.
    static void Touch(Collider2D other, Component target)
    {
        // A negative distance means the colliders overlap, so a contact is sent only where the
        // engine would make one.
        Assert.True(other.Distance(target.GetComponent<Collider2D>()).distance < 0);
        target.SendMessage("OnTriggerEnter2D", other);
    }

    /// <summary>
    /// GetComponentsInChildren leaves out inactive objects.
    /// </summary>
    static int Count<T>(Transform canvas) where T : Component => canvas.GetComponentsInChildren<T>().Length;

    [Fact]
    public void BugsSpawnWalkAndExplodeOnTheHandsTrigger()
    {
        // Both blobs are in one frame, so two hands appear together.
        var canvas = Canvas(View([A, B]), out BugzGame game);
        var bug = Prefab<Bug>();
        bug.tag = "Bug";
        bug.explosionPref = Prefab<ParticleSystem>().gameObject;
        game.bugPref = [bug];
        // Bugs enter from a respawner at (400, 0).
        game.respawners = [Child<Respawner>(canvas, new(400, 0))];

        var hand = HandA(canvas, 2);
        Frames(4);
        Assert.Equal(2, game.hands.Count);
        var bugs = canvas.GetComponentsInChildren<Bug>();
        // Four frames after the hands appear, five bugs are on the canvas.
        Assert.Equal(5, bugs.Length);
        var rt = (RectTransform)bugs[0].transform;
        var start = rt.anchoredPosition;
        Engine.Frame();
        Assert.NotEqual(start, rt.anchoredPosition);

        // Moved onto hand A so that Touch sees an overlap; one frame later, the bug is gone and
        // its explosion is the only particle system.
        rt.anchoredPosition = PosA;
        Touch(hand, bugs[0]);
        Engine.Frame();
        Assert.True(bugs[0] == null);
        Assert.Equal(1, Count<ParticleSystem>(canvas));
        Engine.Frame();
        // The next frame brings the count back to five.
        Assert.Equal(5, Count<Bug>(canvas));

        var box = Prefab<Box>();
        box.heartsPref = Prefab<Animator>().gameObject;
        // A copy inside the canvas, so its hearts land where Count looks.
        box = UnityEngine.Object.Instantiate(box, canvas);
        var player = Child<BoxCollider2D>(canvas);
        player.tag = "Player";
        // A collider tagged Player touching the box destroys it and leaves one hearts Animator.
        Touch(player, box);
        Engine.Frame();
        Assert.True(box == null);
        Assert.Equal(1, Count<Animator>(canvas));
        Gone(hand);
    }

    [Fact]
    public void ShuttleFollowsTheNearestHandAndMeteorsFlyLeftToTheirEnd()
    {
        // Blob A moves 4 px right in the third frame (the game may first see the second).
        var canvas = Canvas(View([A, B], [A, B], [new(104, 100, 40, 60), B]), out KozmoGame game);
        game.meteoritPref = Prefab<Meteorit>();
        game.respawners = Child<Respawner>(canvas, new(600, 0));
        var shuttle = Child<KozmoShuttle>(canvas, new(200, -100));
        shuttle.IsPlayer = true;
        shuttle.track = game;

        var hand = HandA(canvas, 2);
        float x = hand.transform.position.x;
        Until(() => hand.transform.position.x != x);
        // The hand moves right with the blob's 4 px shift.
        Assert.True(hand.transform.position.x > x);
        // Hand B at (150, 166) is the nearer: the shuttle eases up to it, along y only.
        Assert.InRange(shuttle.transform.position.y, -99.9f, 166f);
        // Only y changes: the shuttle stays at x 200.
        Assert.Equal(200f, shuttle.transform.position.x);

        Until(() => Count<Meteorit>(canvas) > 0);
        var meteor = canvas.GetComponentInChildren<Meteorit>();
        // Meteors fly left to x -2000.
        Assert.Equal(-2000, meteor.toPoint.x);
        // Setting its end to where it already stands makes it arrive, and it is destroyed on the
        // next frame.
        meteor.SetToPoint(((RectTransform)meteor.transform).anchoredPosition);
        Engine.Frame();
        Assert.True(meteor == null);
        Gone(hand);
    }

    [Fact]
    public void CarsFollowTheHandOthersExplodeOnThePlayerAndTheRoadScrolls()
    {
        var view = View([A]);
        // One view feeds two canvases: RoadTrack drives the car and DownloadVehicleGame the
        // vehicle.
        var canvas = Canvas(view, out RoadTrack track);
        var car = Child<Car>(canvas, new(300, 300));
        car.IsPlayer = true;
        car.track = track;
        car.tag = "Player";
        var other = Child<Car>(canvas);
        other.explosionPref = Prefab<ParticleSystem>().gameObject;
        var road = canvas.gameObject.AddComponent<Road>();
        road.roadMat = new Material(Shader.Find("Unlit/Texture"));
        road.lineRoad = Child<RectTransform>(canvas);
        var vehicles = Canvas(view, out DownloadVehicleGame download);
        var vehicle = Child<Vehicle>(vehicles, new(300, 300));
        vehicle.IsPlayer = true;
        vehicle.track = download;

        var hand = HandA(canvas);
        HandA(vehicles);
        // A null entry in the hand lists sorts after the hands.
        track.hands.Add(null);
        download.hands.Add(null);
        float carY = car.transform.position.y, vehicleY = vehicle.transform.position.y;
        // Three frames move both toward hand A's y of -203.4 without reaching it, and leave x at
        // 300.
        Frames(3);
        foreach (var c in new Component[] { car, vehicle })
            Assert.True(c.transform.position.x == 300 && c.transform.position.y < 299.9f && c.transform.position.y > PosA.y);
        Assert.True(car.transform.position.y < carY && vehicle.transform.position.y < vehicleY);
        track.hands.Remove(null);
        download.hands.Remove(null);
        // Another car put on the player car explodes on contact, leaving one particle system.
        other.transform.position = car.transform.position;
        Touch(car.GetComponent<Collider2D>(), other);
        Engine.Frame();
        Assert.True(other == null);
        Assert.Equal(1, Count<ParticleSystem>(canvas));

        road.speed = 0.25f;
        // Speed 0.25 over a 2 s frame moves the texture offset by 0.5, wrapped into 0..1, and the
        // line follows at -100 times the offset.
        Frames(1, 2f);
        float offset = road.roadMat.mainTextureOffset.x;
        Frames(1, 2f);
        Assert.Equal(Mathf.Repeat(offset + 0.5f, 1f), road.roadMat.mainTextureOffset.x, 4);
        Assert.Equal(-100 * road.roadMat.mainTextureOffset.x, road.lineRoad.anchoredPosition.x, 3);
        Gone(hand);

        // The blob moves 6 px (14 units): the hand follows it, not at 4 units per second.
        hand = HandA(canvas);
        // Rewrites the file while it plays: five frames with the blob 6 px to the right, then
        // sand.
        WriteDepth(6, (f, x, y) => (ushort)(f < 5 && new Rectangle(106, 100, 40, 60).Contains(x, y) ? 1300 : 1600));
        // 300 frames of 0.005 s make 1.5 s, in which 4 units per second would give only 6 units,
        // so passing 10 shows that the hand follows the blob.
        Until(() => hand.transform.position.x > PosA.x + 10, 0.005f);
    }

    [Fact]
    public void PianoKeyUnderAHandPlaysItsNote()
    {
        var canvas = Canvas(View([A]), out PianoGame piano);
        var key = Child<NoteButton>(canvas, new(-300, 0), typeof(AudioSource));
        // A key 60 wide spanning the canvas's full 848 height, centred at x -300, so it covers
        // -330..-270, where hand A lies.
        key.GetComponent<BoxCollider2D>().size = new(60, 848);
        key.track = piano;

        // In this game, the hand's collider is 10 smaller in width and height.
        var hand = HandA(canvas, 1, 10);
        Touch(hand, key);
        // Touching the key plays its AudioSource at once, without a frame passing.
        Assert.True(key.GetComponent<AudioSource>().isPlaying);
        Gone(hand);
    }

    [Fact]
    public void TouchedFlowerHidesSlotsRefillOnePerFrameAndLayersKeepHeightOrder()
    {
        // View saves these along with its own settings.
        XMLSettings.SetValue("FLOWERSGARDEN", "countVisibleFlowers", 3);
        XMLSettings.SetValue("HARVESTINGGAME", "countVisibleFlowers", 4);
        var view = View([A]);
        var canvas = Canvas(view, out FlowersGarden garden);
        garden.flowerPref = FlowerPrefab();
        var harvest = Canvas(view, out HarvestingGame game);
        game.flowerPref = [FlowerPrefab(), FlowerPrefab()];
        var garden3 = Canvas(view, out FlowersGarden3 g3);
        g3.flowerPref = FlowerPrefab();
        void Layered(Transform c, int count)
        {
            // Flowers in sibling order must run from the highest y to the lowest.
            var ys = c.Cast<Transform>().Where(t => t.GetComponent<Flower>()).Select(t => t.position.y).ToArray();
            Assert.Equal(count, ys.Length);
            Assert.Equal(ys.OrderByDescending(y => y), ys);
        }

        var hand = HandA(canvas);
        Layered(harvest, 4);
        // Four harvest flowers come from the setting; the third garden keeps ten.
        Layered(garden3, 10);
        var flowers = canvas.GetComponentsInChildren<Flower>();
        ((RectTransform)flowers[0].transform).anchoredPosition = PosA;
        // The growth clip ends, the hand touches the flower, then the hiding clips end.
        flowers[0].Growing.gameObject.SetActive(false);
        Touch(hand, flowers[0]);
        // The touch switches the hiding clip on.
        Assert.True(flowers[0].Hiding.gameObject.activeSelf);
        // Two garden flowers and one from each other game end. One frame refills one garden slot,
        // 3 - 2 + 1 = 2, while the other canvases are full again and still ordered; the next frame
        // brings the garden back to 3.
        flowers[0].SelfDestroy();
        flowers[1].SelfDestroy();
        harvest.GetChild(0).GetComponent<Flower>().SelfDestroy();
        garden3.GetChild(0).GetComponent<Flower>().SelfDestroy();
        Engine.Frame();
        Assert.Equal(2, Count<Flower>(canvas));
        Layered(harvest, 4);
        Layered(garden3, 10);
        Engine.Frame();
        Assert.Equal(3, Count<Flower>(canvas));
        Gone(hand);
    }

    [Fact]
    public void HandsBecomeCubesOnTheFieldThatPushTheBall()
    {
        // View saves this too; the ball's push is expected to equal it.
        XMLSettings.SetValue("FOOTBALL", "impulseForce", 2f);
        var view = View([A]);
        // A 3D field, not a canvas: hands become cubes in field.hands.
        var field = new GameObject("Field").AddComponent<FootballGame>();
        field.kinectData = view;
        var ball = new GameObject("Ball", typeof(Rigidbody), typeof(Foot_Ball));
        field.ball = ball.transform;

        // A fixed step ahead of the first texture upload sees it blank: a field-wide hand for 0.5 s.
        Until(() => field.hands.Count == 1 && field.hands[0].hand.localScale.x < 5);
        var cube = field.hands[0].hand;
        // Blob A as a cube on the field, turned 90 degrees about Y.
        Assert.True((cube.localPosition - new Vector3(-3.16f, 0, -2.398f)).magnitude < 0.01f);
        Assert.True((cube.localScale - new Vector3(1.551f, 1, 1.366f)).magnitude < 0.01f);
        Assert.Equal(90f, cube.localEulerAngles.y, 2);
        // A hand cube hit with a right-pointing normal, then a Border wall hit with an up normal;
        // the velocity ends as the impulse of 2 along X only.
        foreach (var (go, normal) in new[] { (cube.gameObject, Vector3.right), (new GameObject("Wall") { tag = "Border" }, Vector3.up) })
            ball.SendMessage("OnCollisionEnter", new Collision { gameObject = go, contacts = [new ContactPoint { normal = normal }] });
        Assert.Equal(new Vector3(2, 0, 0), ball.GetComponent<Rigidbody>().velocity);

        // R puts the ball at a fixed position.
        Engine.SetKey(KeyCode.R, true);
        Engine.Frame();
        Assert.Equal(new Vector3(525.5f, 312.4115f, -0.7666274f), ball.transform.position);
        Gone(cube);
    }
}
