/*
 * Keeps up to MaxCountTanks movable objects alive and gives them goals: random points in the
 * visible area, or a fixed target. Started loads the count, turns on physics in the depth view and
 * allocates the slots. Once the game has started, Update runs a tick every 1 to 3 s that fills
 * empty slots and picks new goals. Without a target, objects move on the ground plane using x and
 * z.
 */
using UnityEngine;

public class SpawnerController : SpawnerBehaviour
{
    public string MaxCountObjectName = "MaxCountTanks";
    public MovableObject dragonPref;
    public Transform target;
    public int MaxCountTanks = 10;
    protected MovableObject[] dragons;
    private bool isInit;
    private float t;
    private float timeWait;
    // Use this for initialization
    protected override void Started()
    {
        LoadSettings();
        kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();
        kinectDataDepth.UsePhisycs = true;
        dragons = new MovableObject[MaxCountTanks];
        isInit = true;
    }

    protected virtual void LoadSettings()
    {
        // The count comes from the GAMES section, under the key held in MaxCountObjectName, and
        // only when no target is set.
        if (target == null)
        {
            MaxCountTanks = XMLSystem.Settings.XMLSettings.GetValueWithAdd("GAMES", MaxCountObjectName, MaxCountTanks);
        }
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        if (!isInit || !GameController.IsStarted)
        {
            return;
        }
        // timeWait and t start at 0, so the first tick runs as soon as Time.time passes 0; each
        // tick then draws a new wait.
        if (Time.time - t > timeWait)
        {
            timeWait = Random.Range(1f, 3f);
            t = Time.time;
            for (int i = 0; i < dragons.Length; i++)
            {
                var newGoal = Random.value > 0.5f;
                if (dragons[i] == null)
                {
                    dragons[i] = CreateSpawnerObject();
                    if (target == null)
                    {
                        newGoal = true;
                    }
                    else
                    {
                        dragons[i].toPos3 = target.position;
                        // With a target, this return ends the whole tick after one spawn, so
                        // objects appear one per tick.
                        return;
                    }
                }
                if (!newGoal)
                {
                    // An object that keeps its goal gets a new one only once it is within 1 unit
                    // of it. Without a target that is measured in the x/z plane against toPos;
                    // with one, in x/y against toPos3.
                    if (!(target == null ? Vector2.Distance(new Vector2(dragons[i].transform.position.x, dragons[i].transform.position.z), dragons[i].toPos) < 1 : Vector2.Distance((Vector2)dragons[i].transform.position, dragons[i].toPos3) < 1))
                    {
                        continue;
                    }
                }
                if (target == null)
                {
                    dragons[i].toPos = RandomPointInVisibleAreaScreenRect();
                }
                else
                {
                    dragons[i].toPos3 = target.position;
                }
            }
        }
    }
    protected virtual MovableObject CreateSpawnerObject()
    {
        Vector3 pos = target == null ? (Vector3)RandomPointInVisibleAreaScreenRect() : RandomPointInSpawnerPoints();
        if (target == null)
        {
            // The screen point's y becomes the depth z, which puts the object on the ground at y
            // 0.
            pos.z = pos.y;
            pos.y = 0;
        }
        return Instantiate(dragonPref, pos, Quaternion.Euler(0, Random.Range(0, 360), 0), transform);
    }
}
